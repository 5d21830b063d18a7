/*
 * Builds a demo panel that shows segmented controls, steppers, radio lists and an editable list of
 * button rows, stacked as sections in one scrolling column. DrawGui opens a scroll view and calls
 * DemoLayoutEditorControls, which draws each section inside its own data scope. Selections are
 * kept in gui.Storage through ref locals, so a value written back on one frame is read again on
 * the next. The button rows instead live in the _buttons field, which the row list edits and the
 * two links append to.
 */
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Routes;
using Torridor.Client.ProjectLifetime;
using Torridor.Data.PluginInterfaces;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Controls.RowLists;
using static Torridor.Ui.Controls.GuiControls;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

internal partial class DemoPanel(ProjectScope projectScope) : IPanel
{
    /// <summary>
    /// Computed once when the panel is built and returned unchanged by GetUri.
    /// </summary>
    private readonly string _link = RouteLinks.Link(new DemoRoute());

    /// <summary>
    /// Dropdown entries for each button row; a button's Action is an index into this array, so
    /// Action 4 selects SearchObjects.
    /// </summary>
    private readonly DropDownItem[] Actions =
    [
        new(UiText.CreateIssue),
        new(UiText.CreateEpic),
        new(UiText.ImportJsonDump),
        new(UiText.GenerateTestData),
        new(UiText.SearchObjects),
    ];

    private readonly DropDownItem[] Sources =
    [
        new(UiText.ThisProduct, Icons.Default),
        new(UiText.ItsSupplier, Icons.Home),
    ];

    private readonly DropDownItem[] Views =
    [
        new(BaseModelText.Grid, Icons.ViewGrid, Detail: UiText.Table),
        new(UiText.List, Icons.ViewList),
        new(BaseModelText.Kanban, Icons.ViewKanban),
        new(UiText.Gallery, Icons.ViewGallery),
    ];

    /// <summary>
    /// Seed rows for the Buttons section; this list persists across frames and is the only state
    /// that section keeps outside gui.Storage.
    /// </summary>
    private readonly List<DemoButton> _buttons =
    [
        new DemoButton
        {
            Label = UiText.NewIssue,
            Action = 0,
        },
        new DemoButton
        {
            Label = UiText.NewEpic,
            Action = 1,
        },
        new DemoButton
        {
            Label = UiText.ImportJsonDump,
            Action = 2,
        },
        new DemoButton
        {
            Label = UiText.GenerateTestData,
            Action = 3,
        },
    ];

    public void DrawGui(Gui gui, bool focused)
    {
        var scroll = gui.EnterScrollView(gui.Node(Size.Expand()), new ScrollViewArgs
        {
            VerticalBarVisibility = ScrollBarVisibility.Auto,
        });
        // The scroll view is disposed in finally, so it is left even if drawing a section throws.
        try
        {
            DemoLayoutEditorControls(gui);
        }
        finally
        {
            scroll.Dispose();
        }
    }

    private void DemoLayoutEditorControls(Gui gui)
    {
        // The using declaration keeps this 400-wide column entered until the method returns, so
        // all four sections are laid out inside it with a gap of 20 between them.
        using var column = gui.Node()
            .Width(400f)
            .Padding(10f)
            .Gap(20f)
            .Enter();

        using (gui.EnterDataScope("segmented"))
        using (gui.Node().Width(Size.Expand()).Gap(8f).Enter())
        {
            DrawSectionTitle(gui, UiText.SegmentedControl);

            // Assigning to these ref locals writes each new selection straight back into
            // gui.Storage.
            ref var idx2 = ref gui.Storage.GetInt(2);
            ref var idx3 = ref gui.Storage.GetInt(1);
            ref var idx = ref gui.Storage.GetInt(0);

            idx = gui.SegmentedControl(["Java", "Kotlin", "Groovy", "JavaScript", "Python"], idx).Value;

            // The result is dropped and 0 is passed on every frame, so this control always shows
            // the first segment.
            gui.SegmentedControl(["Java", "Kotlin", "Groovy", "JavaScript", "Python"], 0, true);

            // This control and the one in the labeled row below both read and write idx2, so
            // picking a segment in either one moves both.
            idx2 = gui.SegmentedControl(["1", "2", "3", "4"], idx2).Value;

            using (gui.Node().Width(280f).Enter())
            using (gui.EnterLabeledRow(UiText.Width))
            {
                var segmented = gui.SegmentedControl(["1", "2", "3", "4"], idx2);
                // Stretches the control to fill the 280-wide labeled row instead of keeping its
                // own width.
                segmented.LayoutNode.Width(Size.Expand());
                idx2 = segmented.Value;
            }

            idx3 = gui.SegmentedControl([BaseModelText.Text, BaseModelText.TextArea], idx3).Value;

            gui.SegmentedControl([BaseModelText.Grid, UiText.List], 0, true);
        }

        using (gui.EnterDataScope("stepper"))
        using (gui.Node().Width(Size.Expand()).Gap(8f).Enter())
        {
            DrawSectionTitle(gui, UiText.Stepper);

            ref var idx = ref gui.Storage.GetInt(2);

            using (gui.EnterLabeledRow(UiText.Height))
            {
                idx = gui.Stepper(idx, 1, 6).Value;
            }

            // Second stepper with manually added width
            using (gui.EnterLabeledRow(UiText.Height))
            {
                // Shares idx with the stepper above, so stepping either one changes both.
                var stepper = gui.Stepper(idx, 1, 6);
                stepper.LayoutNode.Width(Size.Expand());
                idx = stepper.Value;
            }

            // A stepper over the whole int range whose result is discarded, so it stays at 3.
            gui.Stepper(3, int.MinValue, int.MaxValue, true);
        }

        using (gui.EnterDataScope("radio"))
        using (gui.Node().Width(Size.Expand()).Gap(8f).Enter())
        {
            DrawSectionTitle(gui, UiText.ShowsFieldsOf);

            ref var sourceSelected = ref gui.Storage.GetInt(1);
            ref var viewsSelected = ref gui.Storage.GetInt(0);
            
            sourceSelected = gui.RadioList(Sources, sourceSelected).Value;
            viewsSelected = gui.RadioList(Views, viewsSelected).Value;
        }

        using (gui.EnterDataScope("rows"))
        using (gui.Node().Width(Size.Expand()).Gap(6f).Enter())
        {
            DrawSectionTitle(gui, UiText.Buttons);

            // Rows are keyed by each button's Guid, which never changes for that button, so a row
            // keeps its identity when others are removed.
            var rows = gui.GetRowList<Guid>();

            using (var list = rows.Begin(gui, verticalGap:2f))
            {
                foreach (var btn in _buttons)
                {
                    using var row = rows.Row(gui, btn.Id);

                    var labelControl = gui.TextInput(btn.Label,
                        new TextInputOptions
                        {
                            BorderOnlyOnHover = true,
                            Width = Size.Expand(),
                            MinWidth = 0f,
                        });

                    // Copies the text back only when it was edited, leaving an untouched label as
                    // it is.
                    if (labelControl.Changed)
                        btn.Label = labelControl.Value;

                    btn.Action = gui.DropDown(Actions, btn.Action,
                            new DropDownOptions
                            {
                                MinWidth = 170f,
                            }).Value;

                    rows.RemoveButton(gui);
                }
            }

            // Runs only after the loop over _buttons has finished, since changing a List<T> while
            // it is being enumerated throws.
            rows.Apply(_buttons);

            using (gui.Node().FlowX().Gap(16f).PaddingLeft(4f).Enter())
            {
                if (gui.Link(UiText.CreateButton, Icons.Plus))
                {
                    _buttons.Add(new DemoButton
                    {
                        Label = UiText.NewItem,
                        Action = 0,
                    });
                }

                if (gui.Link(UiText.CommandButton, Icons.Plus))
                {
                    // Action 4 is the index of the SearchObjects entry in Actions, matching this
                    // button's label.
                    _buttons.Add(new DemoButton
                    {
                        Label = UiText.SearchObjects,
                        Action = 4,
                    });
                }
            }
        }
    }

    private static void DrawSectionTitle(Gui gui, string title)
    {
        using (gui.Node().Enter())
        {
            gui.SetTextFont(Fonts.FontMedium);
            gui.SetTextSize(13f);
            gui.DrawText(title);
        }
    }

    public string GetTitle() =>
        UiText.ControlsDemo;

    public string GetUri() =>
        _link;

    private sealed class DemoButton
    {
        public required string Label;

        public int Action;

        /// <summary>
        /// Generated once per instance and never reassigned, so it serves as a stable row key
        /// across frames.
        /// </summary>
        public readonly Guid Id = Guid.NewGuid();
    }
}
