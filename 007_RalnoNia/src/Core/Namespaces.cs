// Namespaces that files import and that hold nothing yet.
namespace RalnoNia.Animation { }
namespace RalnoNia.Text { }

namespace RalnoNia.Internal
{
    /// <summary>
    /// Imported statically by the layout value types; it holds nothing yet.
    /// </summary>
    public static class ContextStack { }
}
