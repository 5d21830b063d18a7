using RalnoNia;

namespace Torridor.Ui.Controls.RowLists;

/// <summary>The entered list of a <see cref="RowList{T}"/>; disposing it ends the list.</summary>
public struct ListScope<T> : IDisposable where T : struct, IEquatable<T>
{
    private readonly RowList<T> _list;
    private EnteredLayoutNodeScope _scope;

    internal ListScope(RowList<T> list, EnteredLayoutNodeScope scope)
    {
        _list = list;
        _scope = scope;
    }

    public void Dispose()
    {
        _list.End();
        _scope.Dispose();
    }
}

/// <summary>An entered row of a <see cref="RowList{T}"/>; disposing it ends the row.</summary>
public struct RowScope<T> : IDisposable where T : struct, IEquatable<T>
{
    private readonly RowList<T> _list;
    private readonly Gui _gui;
    private EnteredLayoutNodeScope _scope;
    private readonly LayoutNode _node;
    private readonly T _key;

    internal RowScope(RowList<T> list, Gui gui, EnteredLayoutNodeScope scope, LayoutNode node, T key)
    {
        _list = list;
        _gui = gui;
        _scope = scope;
        _node = node;
        _key = key;
    }

    public void Dispose()
    {
        _scope.Dispose();
        _list.EndRow(_gui, _node, _key);
    }
}
