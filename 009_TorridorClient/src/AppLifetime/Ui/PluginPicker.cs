/*
 * Builds a two-pane picker over an array of plugin rows and tracks a selection array that runs
 * parallel to it, the focused row and a search query. The static factories build the rows, either
 * from catalog listings in a metadata session or from installed plugins, and put BaseModel first
 * when the model collection has it. On each Draw call the rows are filtered by the query, and the
 * focused row is shown in the detail pane. Checkboxes appear only in selectable mode. Toggling a
 * row also selects its dependencies, and a row cannot be cleared while another selected row
 * depends on it; SelectedKeys then reports only the newly chosen rows.
 */
using RalnoNia;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.DirectoryModel;
using Torridor.DirectoryModel.Entities;
using Torridor.Ui;
using Torridor.Ui.Controls;
using static RalnoNia.Constraints;
using static RalnoNia.Measures;

namespace Torridor.Client.AppLifetime.Ui
{
    /// <summary>
    /// Two-pane plugin picker: a searchable checkbox list on the left, one plugin's details on the right.
    /// </summary>
    internal sealed class PluginPicker
    {
        /// <summary>
        /// Rows in display order. Option.Dependencies holds indices into this same array, so the
        /// order must not change after construction.
        /// </summary>
        private readonly Option[] _plugins;
        /// <summary>
        /// Runs parallel to _plugins by index. Built-in and installed rows start selected, and
        /// Toggle never clears them.
        /// </summary>
        private readonly bool[] _selected;
        private readonly bool _selectable;

        /// <summary>
        /// Index into _plugins of the row shown in the detail pane. It starts at the first row and
        /// changes only when a row body is clicked.
        /// </summary>
        private int _focused;
        /// <summary>
        /// Filter text from the search box; while it is empty, every row is listed.
        /// </summary>
        private string _query = "";

        public PluginPicker(Option[] plugins, bool selectable)
        {
            _plugins = plugins;
            _selectable = selectable;
            // Seeding built-in and installed rows as selected makes them count in IsRequired, so a
            // new plugin that an installed row depends on also shows as required and locked.
            _selected = plugins.Select(plugin => plugin.BuiltIn || plugin.Installed).ToArray();
        }

        /// <summary>
        /// Built-in and installed rows are left out even though they are selected. The result is
        /// only the plugins to add, including any pulled in as dependencies.
        /// </summary>
        public string[] SelectedKeys() =>
            _plugins
                .Where((plugin, i) => _selected[i] && !plugin.BuiltIn && !plugin.Installed)
                .Select(plugin => plugin.Key)
                .ToArray();

        /// <summary>
        /// The search input runs before the list loop and its result is stored in _query at once,
        /// so the list drawn in the same call already uses the new filter text.
        /// </summary>
        public void Draw(Gui gui)
        {
            using (gui.Node(Expand).FlowX().Enter())
            {
                using (gui.Node(Expand).Enter())
                {
                    var pane = gui.CurrentNode.Rect;
                    // A one-pixel column at the list pane's right edge separates it from the
                    // detail pane.
                    Drawing.DrawRect(gui, pane.X + pane.Width - 1, pane.Y, 1, pane.Height, Colors.Divider);

                    // Only selectable mode has a search box; without one, _query stays empty and
                    // every row is listed.
                    if (_selectable)
                    {
                        using (gui.Node().Width(Expand).PaddingX(16).PaddingTop(14).PaddingBottom(10).Enter())
                            _query = GuiControls.TextInput(
                                gui,
                                _query,
                                new GuiControls.TextInputOptions
                                {
                                    Icon = Icons.Search,
                                    Placeholder = UiText.SearchPluginsPlaceholder,
                                    Width = Expand,
                                });
                    }

                    using (GuiControls.EnterScrollView(gui, gui.Node(Expand).PaddingX(8).PaddingY(8).Gap(2)))
                    {
                        for (var i = 0; i < _plugins.Length; i++)
                        {
                            if (!Matches(_plugins[i]))
                                continue;
                            // Scopes the row's controls by its index in _plugins rather than by
                            // its visible position, which shifts as the filter hides rows.
                            gui.SetDataScope((TagId)i);
                            DrawRow(gui, i);
                            // Draws a divider after the last built-in row. The test looks at the
                            // next row in the array, not the next visible one, so it is turned off
                            // while a query is active, when that neighbour may be filtered out.
                            if (
                                _plugins[i].BuiltIn
                                && i + 1 < _plugins.Length
                                && !_plugins[i + 1].BuiltIn
                                && _query.Length == 0
                            )
                            {
                                using (
                                    gui.Node().Width(Expand).Height((Size)1).PaddingX(10).MarginTop(2).MarginBottom(4).Enter()
                                )
                                {
                                    var divider = gui.CurrentNode.ComputeInnerRect();
                                    Drawing.DrawRect(gui, divider.X, divider.Y, divider.Width, 1, Colors.Divider);
                                }
                            }
                        }
                    }
                }

                // The detail pane is fixed so it cannot resettle as the checklist narrows and widens under the filter.
                using (gui.Node().Width((Size)290).Height(Expand).Enter())
                {
                    Drawing.DrawBackgroundRect(gui, Colors.SurfaceSubtle);
                    // DrawDetail indexes _plugins with _focused, which would fail on an empty
                    // array.
                    if (_plugins.Length > 0)
                        DrawDetail(gui);
                }
            }
        }

        /// <summary>
        /// All three tests are case-insensitive substring checks. For example, the query "ent"
        /// matches a plugin whose entities include "Event" even when its name lacks it.
        /// </summary>
        private bool Matches(Option plugin)
        {
            if (_query.Length == 0)
                return true;
            return plugin.Name.Contains(_query, StringComparison.OrdinalIgnoreCase)
                || plugin.Entities.Any(x => x.Contains(_query, StringComparison.OrdinalIgnoreCase))
                || plugin.FieldTypes.Any(x => x.Contains(_query, StringComparison.OrdinalIgnoreCase));
        }

        private void DrawRow(Gui gui, int index)
        {
            var plugin = _plugins[index];
            // A row is required when it is a new choice that some selected row lists as a
            // dependency. Built-in and installed rows never get this flag, since they are locked
            // anyway.
            var required = !plugin.BuiltIn && !plugin.Installed && _selected[index] && IsRequired(index);
            var locked = plugin.BuiltIn || plugin.Installed || required;

            using (gui.Node().Width(Expand).Height((Size)52).FlowX().Enter())
            {
                if (index == _focused)
                    gui.DrawSdBackgroundRect(6).SolidColor(Colors.AccentSubtle);

                if (_selectable)
                {
                    using (gui.Node().Width((Size)36).Height(Expand).ContentAlign(0.5f).Enter())
                    {
                        var toggle = gui.CurrentNode.GetInteractable();
                        if (!locked && toggle.OnHover())
                            gui.SetCursor(PgCursor.PointingHand);
                        // A change reported by the checkbox, or a click anywhere in its 36-wide
                        // cell, toggles the row. Because of the ||, both happening together still
                        // toggle only once. Locked rows ignore cell clicks, and Toggle checks its
                        // own rules again.
                        if (GuiControls.Checkbox(gui, _selected[index], locked).Changed || (!locked && toggle.OnClick()))
                            Toggle(index);
                    }
                }

                using (
                    gui.Node(Expand).PaddingLeft(_selectable ? 2 : 10).PaddingRight(10).FlowX().Gap(12).ContentAlignY(0.5f).Enter()
                )
                {
                    var body = gui.CurrentNode.GetInteractable();
                    if (body.OnHover())
                        gui.SetCursor(PgCursor.PointingHand);
                    // Clicking the body only moves the focus and never changes the selection.
                    if (body.OnClick())
                        _focused = index;

                    ProjectIcon.Draw(gui, plugin.Initials, plugin.Hue, 28);
                    DrawTitle(gui, plugin.Name, plugin.Version, plugin.Description);

                    // While a selected row depends on this one, the Required badge replaces the
                    // row's own badge, such as Installed or a version note.
                    var badge = required ? UiText.Required : plugin.Badge;
                    if (badge is not null)
                        using (gui.Node().PaddingX(6).PaddingY(2).Enter())
                        {
                            gui.DrawSdBackgroundRect(3).SolidColor(Colors.AccentSubtle);
                            gui.SetTextFont(Fonts.FontMedium);
                            gui.SetTextSize(11);
                            gui.SetTextColor(Colors.AccentText);
                            gui.DrawText(badge);
                        }
                }
            }
        }

        /// <summary>
        /// Draws the title with a smaller note beside it, such as the version, and the description
        /// below.
        /// </summary>
        private static void DrawTitle(Gui gui, string title, string note, string description)
        {
            using (gui.Node().Width(Expand).Gap(2).Enter())
            {
                // Clips to the title column so that long names, notes and descriptions stay inside
                // it.
                gui.SetClipRect(gui.CurrentNode.Rect);
                using (gui.Node().FlowX().Gap(6).ContentAlignY(1).Enter())
                {
                    gui.SetTextFont(Fonts.FontMedium);
                    gui.DrawText(title);
                    gui.SetTextFont(Fonts.FontRegular);
                    gui.SetTextSize(12);
                    gui.SetTextColor(Colors.TextPlaceholder);
                    gui.DrawText(note);
                }
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextHint);
                gui.SetWordWrap(WordWrap.TextDoesNotFit);
                gui.DrawText(description);
            }
        }

        private void DrawDetail(Gui gui)
        {
            // Needs _focused to be a valid index; Draw calls this only when the array has rows.
            var plugin = _plugins[_focused];
            using (gui.Node(Expand).Padding(20).Gap(16).Enter())
            {
                using (gui.Node().Width(Expand).FlowX().Gap(12).ContentAlignY(0.5f).Enter())
                {
                    ProjectIcon.Draw(gui, plugin.Initials, plugin.Hue, 40);
                    using (gui.Node().Width(Expand).Gap(3).Enter())
                    {
                        gui.SetTextFont(Fonts.FontSemiBold);
                        gui.SetTextSize(15);
                        gui.DrawText(plugin.Name);
                        using (gui.Node().FlowX().Gap(4).Enter())
                        {
                            gui.SetTextSize(12);
                            gui.SetTextColor(Colors.TextHint);
                            gui.DrawText(plugin.Version);
                            // BaseModel's author is empty, so its byline is skipped.
                            if (plugin.Author.Length > 0)
                                gui.DrawText(UiText.ByAuthor(plugin.Author));
                        }
                    }
                }

                using (gui.Node().Width(Expand).Enter())
                {
                    gui.SetWordWrap(WordWrap.Split);
                    gui.SetTextColor(Colors.TextSecondary);
                    gui.DrawText(plugin.Description);
                }

                using (gui.Node().Width(Expand).PaddingTop(14).Gap(12).Enter())
                {
                    var divider = gui.CurrentNode.Rect;
                    Drawing.DrawRect(gui, divider.TopCenter, divider.Width, 1, Colors.DividerStrong);

                    DrawChips(gui, UiText.Entities, plugin.Entities);
                    DrawChips(gui, UiText.FieldTypes, plugin.FieldTypes);
                    // Dependency names are found through indices into _plugins. Rows from
                    // FromInstalled and BaseModel carry no dependencies, so this block shows only
                    // for catalog rows.
                    if (plugin.Dependencies.Length > 0)
                        using (gui.Node().Width(Expand).Gap(4).Enter())
                        {
                            gui.SetTextSize(12);
                            gui.SetTextColor(Colors.TextHint);
                            gui.DrawText(UiText.Needs);
                            gui.SetTextColor(Colors.TextTitle);
                            using (gui.Node().Width(Expand).FlowX().Wrap().Enter())
                            {
                                for (var i = 0; i < plugin.Dependencies.Length; i++)
                                {
                                    if (i > 0)
                                        gui.DrawText(", ");
                                    gui.DrawText(_plugins[plugin.Dependencies[i]].Name);
                                }

                                // Tells the user that choosing this plugin also selects the ones
                                // listed, which is what Select does.
                                if (_selectable)
                                    gui.DrawText(UiText.AddedWithIt);
                            }
                        }
                }
            }
        }

        /// <summary>
        /// Draws a label followed by a wrapping row of boxed chips, one per item.
        /// </summary>
        private static void DrawChips(Gui gui, string label, string[] items)
        {
            using (gui.Node().Width(Expand).Gap(6).Enter())
            {
                gui.SetTextSize(12);
                gui.SetTextColor(Colors.TextHint);
                gui.DrawText(label);
                // An empty list prints a placeholder and returns before the chip container is
                // built.
                if (items.Length == 0)
                {
                    gui.SetTextColor(Colors.TextPlaceholder);
                    gui.DrawText(UiText.None);
                    return;
                }

                gui.SetTextColor(Colors.TextTitle);
                using (gui.Node().Width(Expand).FlowX().Wrap().Gap(4).Enter())
                    foreach (var item in items)
                        using (gui.Node().Height((Size)22).PaddingX(8).ContentAlignY(0.5f).Enter())
                        {
                            gui.DrawSdBackgroundRect(4).SolidColor(Colors.Surface).Stroke(Colors.BorderSubtle, 1);
                            gui.DrawText(item);
                        }
            }
        }

        /// <summary>
        /// Scans every row and returns true when any selected row, built-in and installed ones
        /// included, lists index among its dependencies. The cost grows with rows times
        /// dependencies, and DrawRow runs it for each selected new row it draws.
        /// </summary>
        private bool IsRequired(int index)
        {
            for (var i = 0; i < _plugins.Length; i++)
                if (_selected[i] && Array.IndexOf(_plugins[i].Dependencies, index) >= 0)
                    return true;
            return false;
        }

        /// <summary>
        /// Built-in and installed rows never change. Selecting a row pulls in its dependencies
        /// through Select. Clearing is refused while IsRequired holds, and clearing a row leaves
        /// selected the dependencies it pulled in.
        /// </summary>
        private void Toggle(int index)
        {
            if (_plugins[index].BuiltIn || _plugins[index].Installed)
                return;
            if (!_selected[index])
                Select(index);
            else if (!IsRequired(index))
                _selected[index] = false;
        }

        /// <summary>
        /// Marks the row and then recurses into each of its dependencies. A chain where A needs B
        /// and B needs C selects all three from one click on A.
        /// </summary>
        private void Select(int index)
        {
            _selected[index] = true;
            foreach (var dependency in _plugins[index].Dependencies)
                Select(dependency);
        }

        public static Option[] FromListings(DbSession meta, IReadOnlyCollection<string> installed)
        {
            var listings = Listings(meta);
            var options = new List<Option>();
            var baseModel = BaseModelOption(meta.ModelCollection);
            if (baseModel is not null)
                options.Add(baseModel);
            // When BaseModel is present it takes slot 0, so offset is 1, and a dependency at
            // position 2 of the sorted listings becomes row 3; without BaseModel it becomes row 2.
            // This mapping holds because the listing rows are appended in the same order as the
            // list that IndexOf searches.
            var offset = options.Count;
            options.AddRange(
                listings.Select(listing =>
                {
                    // An empty Model string gives no descriptor and an empty entity list. Entities
                    // here use type names rather than labels, and field types are left empty.
                    var descriptor = listing.Model.Length > 0 ? ModelJson.DeserializeModel(listing.Model).Item1 : null;
                    var key = listing.Key;
                    // A listing that is already installed is marked Installed and given the
                    // Installed badge, so it starts selected and locked.
                    var already = installed.Contains(key);
                    return new Option(
                        key,
                        listing.Name,
                        listing.Version,
                        listing.Author,
                        listing.Description,
                        ProjectSaveAction.Shorthand(listing.Name),
                        HueOf(key),
                        descriptor?.TypeDefinitions.Select(x => x.Name).ToArray() ?? [],
                        [],
                        listing.Dependencies.Select(dependency => offset + listings.IndexOf(dependency)).ToArray(),
                        false,
                        already,
                        already ? UiText.Installed : null
                    );
                })
            );
            return options.ToArray();
        }

        /// <summary>
        /// Rows for every installed plugin, with BaseModel in front. A row carries a note when the catalog lists a
        /// different version of the plugin.
        /// </summary>
        public static Option[] FromInstalled(
            IEnumerable<Torridor.BaseModel.Entities.Plugin> installed,
            ModelCollection model,
            DbSession? meta
        )
        {
            // Without a session no listings are read, so no row gets a version note.
            var listings = meta is null ? [] : Listings(meta);
            var options = new List<Option>();
            var baseModel = BaseModelOption(model);
            if (baseModel is not null)
                options.Add(baseModel);
            // Installed plugins are ordered by name ignoring case. Their dependencies are left
            // empty, so these rows have no links between them.
            foreach (var plugin in installed.OrderBy(x => x.Name, StringComparer.OrdinalIgnoreCase))
            {
                var key = plugin.Key;
                // A plugin that the model collection cannot resolve still gets a row, with empty
                // entity and field-type lists.
                var descriptor = model.TryGetModel(key, out var resolved) ? resolved : null;
                // A version note appears only when a listing with a non-empty ObjId matches the
                // key and its version differs from the installed one, whether higher or lower.
                var listing = listings.FirstOrDefault(x => x.Key == key);
                options.Add(
                    new Option(
                        key,
                        plugin.Name,
                        plugin.Version,
                        plugin.Author,
                        plugin.Description,
                        ProjectSaveAction.Shorthand(plugin.Name),
                        HueOf(key),
                        descriptor
                            ?.TypeDefinitions.Where(x => !x.IsAbstract && !x.IsLink)
                            .Select(x => x.Label)
                            .ToArray() ?? [],
                        descriptor?.CustomFieldTypes.Select(x => x.Label).ToArray() ?? [],
                        [],
                        false,
                        true,
                        listing.ObjId != Guid.Empty && listing.Version != plugin.Version
                            ? UiText.VersionAvailable(listing.Version)
                            : null
                    )
                );
            }
            return options.ToArray();
        }

        /// <summary>
        /// Collects every object of the listing type from the session and sorts them by name
        /// ignoring case. FromListings relies on this order both for row order and for dependency
        /// indices.
        /// </summary>
        private static List<PluginListing> Listings(DbSession meta)
        {
            var found = new List<PluginListing>();
            foreach (var (objId, typId) in meta.EnumerateObjs())
                if (typId == PluginListing.TypId)
                    found.Add(new PluginListing { DbSession = meta, ObjId = objId });
            found.Sort((a, b) => StringComparer.OrdinalIgnoreCase.Compare(a.Name, b.Name));
            return found;
        }

        /// <summary>
        /// BaseModel, the model the program itself is built from: always in use, never offered.
        /// </summary>
        private static Option? BaseModelOption(ModelCollection model)
        {
            // Returns null when the collection has no BaseModel, and both factories then start
            // with the first plugin row.
            if (!model.TryGetModel("BaseModel", out var baseModel))
                return null;
            // Abstract and link types are left out of the entity list, in the same way as in
            // FromInstalled.
            return new(
                baseModel.Key,
                UiText.BaseModelName,
                UiText.BuiltIn,
                "",
                UiText.BaseModelDescription,
                "BM",
                TagHue.Plum,
                baseModel
                    .TypeDefinitions.Where(entity => !entity.IsAbstract && !entity.IsLink)
                    .Select(x => x.Label)
                    .ToArray(),
                baseModel.CustomFieldTypes.Select(x => x.Label).ToArray(),
                [],
                true,
                false,
                null
            );
        }

        /// <summary>
        /// Sums the key's character codes and takes the remainder by 6, so a given key always gets
        /// the same hue. For example, "ab" gives 97 + 98 = 195, and 195 % 6 = 3.
        /// </summary>
        private static TagHue HueOf(string key) => (TagHue)(key.Sum(c => (int)c) % 6);

        /// <summary>
        /// One row of the picker.
        /// </summary>
        internal sealed record Option(
            string Key,
            string Name,
            string Version,
            string Author,
            string Description,
            string Initials,
            TagHue Hue,
            string[] Entities,
            string[] FieldTypes,
            int[] Dependencies, // indicies into the Options array.
            bool BuiltIn,
            bool Installed,
            string? Badge
        );
    }
}
