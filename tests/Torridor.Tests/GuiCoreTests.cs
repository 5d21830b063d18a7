using System.Numerics;
using RalnoNia;

namespace Torridor.Tests;

/// <summary>RalnoNia's frames in a headless GUI: layout, passes, scopes and the shapes they record.</summary>
public sealed class GuiCoreTests : IDisposable
{
    private readonly Gui gui = Gui.Create();

    public GuiCoreTests()
    {
        gui.Rect = new PgRect(0, 0, 400, 300);
    }

    public void Dispose() => gui.Dispose();

    /// <summary>Nested nodes get the rects their layout rules give: fixed, expanding by weight up to a maximum, clamped,
    /// wrapped, and fitting their content up to the space the others leave.</summary>
    [Fact]
    public void NestedNodesGetTheRectsOfTheLayoutRules()
    {
        LayoutNode fixedChild = default, expandOne = default, expandThree = default, clamped = default, wrapping = default, fitting = default;
        var wrapped = new LayoutNode[3];
        gui.RunFrame(0.016, () =>
        {
            using (gui.Node().Width(Size.Expand()).Height(100).FlowX().Gap(10).Padding(5).ContentAlignY(0f).Enter())
            {
                fixedChild = gui.Node(50, 20);
                expandOne = gui.Node().Width(Size.Expand()).Height(Size.Expand());
                // Weight 3 would take 240 of the 320 free pixels; its max leaves the rest to the other.
                expandThree = gui.Node().Width(Size.Expand(3)).MaxWidth(60).Height(10);
            }
            clamped = gui.Node().Width(500).MaxWidth(Size.Percentage(0.5f)).MinHeight(30);
            wrapping = gui.Node().Width(100).FlowX().Wrap().Gap(10);
            using (wrapping.Enter())
            {
                for (int i = 0; i < 3; i++)
                    wrapped[i] = gui.Node(40, 20);
            }
            fitting = gui.Node().Width(50).MaxHeight(Size.Expand());
            using (fitting.Enter())
                gui.Node(10, 400);
        });

        Assert.Equal(new PgRect(5, 5, 50, 20), fixedChild.Rect);
        Assert.Equal(new PgRect(65, 5, 260, 90), expandOne.Rect);
        Assert.Equal(new PgRect(335, 5, 60, 10), expandThree.Rect);
        Assert.Equal(new PgRect(0, 100, 200, 30), clamped.Rect);
        Assert.Equal(new PgRect(0, 130, 100, 50), wrapping.Rect);
        Assert.Equal(new PgRect(50, 130, 40, 20), wrapped[1].Rect);
        Assert.Equal(new PgRect(0, 160, 40, 20), wrapped[2].Rect);
        Assert.Equal(new PgRect(0, 180, 50, 120), fitting.Rect);
    }

    /// <summary>A frame runs a second pass when its layout asks for one, and a pass requested on every pass stops at
    /// the configured limit.</summary>
    [Fact]
    public void ARequestedPassRunsAgainUpToTheLimit()
    {
        int passes = 0;
        gui.RunFrame(0.016, () => passes++);
        // The first frame lays the root out for the first time, so layout asks for a second pass.
        Assert.Equal(2, passes);

        passes = 0;
        gui.RunFrame(0.016, () => passes++);
        Assert.Equal(1, passes);

        passes = 0;
        gui.RunFrame(0.016, () =>
        {
            passes++;
            gui.RequestPass("test");
        });
        Assert.Equal(gui.Config.MaxPassesPerFrame, passes);
    }

    /// <summary>State and node scopes restore what they changed, and storage is kept per data scope across frames.</summary>
    [Fact]
    public void ScopesRestoreWhatTheyChanged()
    {
        PgColor outside = default, insideNode = default;
        int zOutside = -1, zAfter = -1;
        float firstFrame = -1, secondFrame = -1;
        for (int frame = 0; frame < 2; frame++)
        {
            gui.RunFrame(0.016, () =>
            {
                gui.SetTextColor(PgColor.Black);
                using (gui.EnterStateScope())
                {
                    gui.SetTextColor(PgColor.White);
                    gui.SetZIndex(5);
                    gui.SetTranslation(new Vector2(10, 0));
                    Assert.Equal(new Vector2(-10, 0), gui.Input.MousePosition);
                }
                outside = gui.State.TextColor;
                zOutside = gui.State.ZIndex;
                using (gui.Node().Enter())
                {
                    gui.SetTextColor(PgColor.TransparentWhite);
                    insideNode = gui.State.TextColor;
                }
                zAfter = gui.State.ZIndex;

                // Storage is kept per data scope: the same call in another scope gets its own slot.
                using (gui.EnterDataScope("a"))
                {
                    ref float value = ref gui.Storage.GetFloat(1f);
                    if (gui.State.IsFirstPassThisFrame())
                    {
                        if (frame == 0) firstFrame = value; else secondFrame = value;
                        value += 1f;
                    }
                }
                using (gui.EnterDataScope("b"))
                    Assert.Equal(7f, gui.Storage.GetFloat(7f));
            });
        }
        Assert.Equal(PgColor.Black, outside);
        Assert.Equal(PgColor.TransparentWhite, insideNode);
        Assert.Equal(0, zOutside);
        Assert.Equal(0, zAfter);
        Assert.Equal(new Vector2(0, 0), gui.Input.MousePosition);
        Assert.Equal(1f, firstFrame);
        Assert.Equal(2f, secondFrame);
    }

    /// <summary>A shape is recorded with its level, clip and effects, and its signed distance traces its rounded
    /// outline.</summary>
    [Fact]
    public unsafe void ShapesAreRecordedWithTheirStateAndEffects()
    {
        gui.RunFrame(0.016, () =>
        {
            using (gui.EnterStateScope())
            {
                gui.SetZIndex(3);
                gui.SetClipRect(new PgRect(0, 0, 50, 50));
                var effects = gui.BuildEffect().Stroke(PgColor.Black, 2);
                var shape = gui.DrawSdRect(new PgRect(10, 10, 20, 20), 4).SolidColor(PgColor.White);
                gui.DrawRect(new PgRect(0, 0, 5, 5), PgColor.Black);
                shape.AddEffect(effects);
            }
        });

        var commands = gui.CurrentUiMesh.Commands;
        Assert.Equal(2, commands.Count);
        DrawCommand shapeCommand = commands[0];
        Assert.Equal(3, shapeCommand.ZIndex);
        Assert.Equal(new PgRect(0, 0, 50, 50), shapeCommand.ClipRect);
        var effectList = gui.CurrentUiMesh.UiMeshDataPtr->Effects;
        DrawEffect fill = effectList[shapeCommand.FirstEffect];
        Assert.Equal(DrawEffectKind.SolidColor, fill.Kind);
        Assert.Equal(DrawEffectKind.Stroke, effectList[fill.Next].Kind);
        Assert.Equal(shapeCommand.LastEffect, fill.Next);
        // Rounded corners: the rect's corner point lies outside, its edge midpoint on the outline.
        Assert.True(shapeCommand.Shape->ComputeSd(new Vector2(10, 10)) > 1f);
        Assert.Equal(0f, shapeCommand.Shape->ComputeSd(new Vector2(10, 0)), 3);
        Assert.Equal(-10f, shapeCommand.Shape->ComputeSd(Vector2.Zero), 3);
    }

    /// <summary>A clip shape under a perspective transform clips where its points land on the screen.</summary>
    [Fact]
    public unsafe void AClipShapeUnderAPerspectiveTransformClipsWhereItsPointsLand()
    {
        gui.RunFrame(0.016, () =>
        {
            // A projective matrix whose w divides back to the identity, as a perspective camera
            // framing the screen gives.
            gui.SetTransform(Matrix4x4.Identity * 2f);
            gui.SetClipShape(new Vector2(50, 50), SdShape.RectangleRounded(new Vector2(100, 100), 10));
            gui.DrawRect(new PgRect(40, 40, 20, 20), PgColor.Black);
        });

        var command = gui.CurrentUiMesh.Commands.Last;
        Assert.Equal(-50f, command.ClipShape->ComputeSd(new Vector2(50, 50)), 3);
        Assert.Equal(10f, command.ClipShape->ComputeSd(new Vector2(110, 50)), 3);
    }
}
