/*
 * A window's position, size and maximized flag, compared by value and stored as JSON.
 */
namespace Torridor.Client.Desktop;

internal readonly record struct WindowBounds(int X, int Y, int Width, int Height, bool Maximized);
