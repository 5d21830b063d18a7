namespace Torridor.Data.Model;

/// <summary>
/// What a widget is in.
/// </summary>
public enum WidgetContext
{
    /// <summary>
    /// None is the default, a widget outside any object or field.
    /// </summary>
    None,
    Object,
    Field,

    // Other names callers give the same values.
    Global = None, Local = Object,
}
