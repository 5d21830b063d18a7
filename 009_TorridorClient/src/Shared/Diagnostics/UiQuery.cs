/*
 * Copies the live layout tree into a tree of managed UiNode objects, recording each node's
 * rectangles, size properties, name, text, tag and interactable pointer, and offers text search
 * and an indented text dump over that copy. Build recurses from the layout root through each
 * node's first child and next sibling, so the copy keeps child order and depth. Each Find or Dump
 * call on a Gui takes a fresh snapshot.
 */
using Torridor.Ui;
using RalnoNia;

namespace Torridor.Client.Shared.Diagnostics;

public static unsafe partial class UiQuery {
    public static UiNode Snapshot(Gui gui) {
        // With no layout root, an empty UiNode stands in for the whole tree.
        if (gui.InternalData.LayoutSystem.RootNode == null) return new UiNode();
        return Build(gui, gui.InternalData.LayoutSystem.RootNode, null, 0);
    }

    public static List<UiNode> Find(Gui gui, string text)
        => Snapshot(gui).Descendants()
            .Where(x => x.Text != null && x.Text.Contains(text, StringComparison.OrdinalIgnoreCase))
            .ToList();

    public static string Dump(UiNode node, int maxDepth = int.MaxValue) {
        var builder = new System.Text.StringBuilder();
        Write(builder, node, 0, maxDepth);
        return builder.ToString();
    }

    public static string Dump(Gui gui, int maxDepth = int.MaxValue) => Dump(Snapshot(gui), maxDepth);

    private static void Write(System.Text.StringBuilder builder, UiNode node, int depth, int maxDepth) {
        // maxDepth is inclusive: 0 writes only the given node, 1 adds its children, and each level
        // is indented two more spaces.
        if (depth > maxDepth) return;
        builder.Append(' ', depth * 2).AppendLine(node.ToString());
        foreach (var child in node.Children) Write(builder, child, depth + 1, maxDepth);
    }

    private static UiNode Build(Gui gui, LayoutNodeData* data, UiNode parent, int depth) {
        var node = new UiNode {
            Parent = parent,
            Depth = depth,
            Rect = data->Rect,
            ScreenRect = ScreenRectOf(gui, data),
            ContentRect = data->ContentRect,
            Width = data->X.Properties.Size.ToString(),
            Height = data->Y.Properties.Size.ToString(),
            Text = ReadText(data),
            Name = data->Name == default ? null : data->Name.ToString(),
            Tag = ReadTag(data),
            Interactable = (nint)data->InteractableElement.DataPtr,
        };
        var child = data->ComputedHierarchy.FirstChild;
        while (child != null) {
            node.Children.Add(Build(gui, child, node, depth + 1));
            child = child->ComputedHierarchy.NextSibling;
        }
        return node;
    }

    internal static PgRect ScreenRectOf(Gui gui, LayoutNodeData* data) {
        var state = data->StateAtCreation;
        // A state index at or below zero, or past the recorded snapshots, has no transform to
        // apply, so the untransformed layout rect is returned.
        if (state <= 0 || state >= gui.State.Snapshots.Count) return data->Rect;
        var transform = new GuiStateReference(state).GetTransform(gui).Transform;
        return PgRect.Transform(ref data->Rect, ref transform);
    }

    private static string ReadTag(LayoutNodeData* data) {
        var interactable = data->InteractableElement;
        // Returns null when the node has no interactable or its Id is the default.
        return interactable.DataPtr == null || interactable.Id == default ? null : interactable.Id.ToString();
    }
}
