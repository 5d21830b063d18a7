using System.Text.Json;
using RalnoNia.SDL3;
using Torridor.Client.AppLifetime;
using Torridor.Client.Desktop;
using static SDL.SDL3;
using static SDL3.SDL;

namespace Torridor.Tests;

/// <summary>The desktop window's saved place, over SDL's offscreen video driver (one SDL user at a time) and a device store
/// on disk.</summary>
[Collection("SDL")]
public sealed class DesktopTests
{
    /// <summary>A saved window place comes back only while a display still shows its title bar; else, or when
    /// unreadable, a fresh place on the display is chosen.</summary>
    [Fact]
    public void ASavedWindowPlaceComesBackOnlyWhileADisplayStillShowsItsTitleBar()
    {
        SDL_SetHint(SDL_HINT_VIDEO_DRIVER, "offscreen");
        using var host = new PgSdlHost();
        var store = new FileDeviceStore(TestModel.Folder());
        Assert.True(GetDisplayUsableBounds(GetPrimaryDisplay(), out var display));

        var onScreen = new WindowBounds(display.X + 40, display.Y + 30, 300, 200, false);
        store.Write("window", JsonSerializer.Serialize(onScreen));
        Assert.Equal(onScreen, new WindowPlacement(store).Initial());

        // Only 20 units overlap the display: too little to grab, so a fresh place on it is chosen.
        store.Write("window", JsonSerializer.Serialize(onScreen with { X = display.X + display.W - 20 }));
        var fallback = new WindowPlacement(store).Initial();
        Assert.True(fallback.X >= display.X && fallback.X + fallback.Width <= display.X + display.W, fallback.ToString());

        store.Write("window", "not json");
        Assert.Equal(fallback, new WindowPlacement(store).Initial());
    }
}
