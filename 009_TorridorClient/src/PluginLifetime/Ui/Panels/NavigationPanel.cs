/*
 * Draws a navigation panel with two ordered trees: a per-user favorites tree that writes through
 * the project session and its autosaver, and a project-wide tree that reads the committed session
 * until a member opens a scoped edit. DrawGui builds each tree's ObjectSet lazily, refreshes it
 * against the right session on every draw, and hands rows, drag and drop, and menus to two
 * ObjectOutline instances whose callbacks are wired once in the constructor. The shared tree's
 * edit state rests on _draft and _saving: EnterEditMode creates the draft, SaveEdit marks a save
 * in flight, and LeaveEditMode or Dispose release the draft only when no save is pending. Button
 * actions that change edit state are queued with RunAfterFrame, while picks and adds run as async
 * jobs through ClientData.Run.
 */
using System;
using System.Threading.Tasks;
using RalnoNia;
using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.Client.ProjectLifetime;
using Torridor.Client.ProjectLifetime.Ui;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;
using Torridor.Ui.ObjectViews;

namespace Torridor.Client.PluginLifetime.Ui.Panels;

/// <summary>
/// The navigation panel. It carries two trees, each a full tree editor
/// (<see cref="ObjectTreeEditor"/>). The favorites tree is yours alone and
/// changes save straight away; the shared tree belongs to the model
/// itself, so editing it is a scoped edit that sits pending until you hit
/// Done. A tab can be dropped onto the favorites tree at any time, and
/// onto the shared tree while it is open for edit.
/// </summary>
internal class NavigationPanel : IPanel, IDisposable
{
    /// <summary>The fixed route every window's navigation panel shares.</summary>
    public static readonly string Uri = RouteLinks.Link(new NavigationRoute());

    /// <summary>
    /// Supplies the session, autosaver, workspace, sync and managed GUI that every callback below
    /// reads at call time.
    /// </summary>
    private readonly ProjectScope _projectScope;

    /// <summary>
    /// Outline for the current user's favorites; its editor saves each change through the
    /// autosaver.
    /// </summary>
    private readonly ObjectOutline _favorites = new() { FitContent = true };
    /// <summary>
    /// Built lazily in DrawGui and rebuilt whenever the current user differs from _favoritesOwner.
    /// </summary>
    private ObjectSet? _favoritesSet;
    /// <summary>
    /// The user the favorites set was built for, compared on every draw to detect a user switch.
    /// </summary>
    private Guid _favoritesOwner;

    /// <summary>
    /// Outline for the project-wide tree; it is made editable only while a draft exists.
    /// </summary>
    private readonly ObjectOutline _shared = new() { FitContent = true };
    /// <summary>
    /// Built once on first draw and never rebuilt, since its source owner is the fixed project
    /// root.
    /// </summary>
    private ObjectSet? _sharedSet;

    /// <summary>
    /// The scoped edit session over the shared tree; non-null means edit mode. The panel owns it
    /// and disposes it in LeaveEditMode or Dispose.
    /// </summary>
    private DbSession? _draft;
    /// <summary>
    /// True from SaveEdit until the save callback runs; while set, Cancel, a second Done, and
    /// Dispose all leave the draft alone.
    /// </summary>
    private bool _saving;
    /// <summary>
    /// Set by Dispose so that a save finishing later closes the edit even if it failed.
    /// </summary>
    private bool _disposed;

    public NavigationPanel(ProjectScope projectScope)
    {
        _projectScope = projectScope;

        // Your favorites and every shared navigation item carry an
        // explicit ordering, so both trees keep the order you dragged
        // them into.
        _favorites.Editor.PositionField = NavigationItem.Fields.Position;
        // Only folders accept rows dropped into them; other rows can be placed beside siblings but
        // not inside.
        _favorites.Editor.CanDropInto = objId =>
            Favorites.IsFolder(projectScope.Session, objId);
        _favorites.Editor.Save = () => projectScope.Autosaver.SaveNow();
        // Opens is the complement of the folder test: folders expand, every other row opens its
        // stored URI.
        _favorites.Opens = objId => !Favorites.IsFolder(projectScope.Session, objId);
        _favorites.Open = OpenFavorite;
        // An empty icon string is reported as null, the same as a missing object.
        _favorites.IconOf = objId =>
        {
            var item = projectScope.Session.GetObjFromGuid<Favorite>(objId);
            return item is { Icon: { Length: > 0 } icon } ? icon : null;
        };
        _favorites.OpenMenu = OpenFavoriteMenu;
        _favorites.Rename = BeginRename;
        // The favorites tree responds to a dragged tab whether or not the shared tree is in edit
        // mode.
        _favorites.Editor.ForeignActive = TabDragged;
        _favorites.Editor.AcceptForeign = AcceptTab;

        // These shared-tree lambdas read SharedSession when called, so the same callbacks follow
        // the draft once editing starts and the committed session once it ends.
        _shared.IsSection = objId =>
            NavigationItems.IsFolder(SharedSession, objId);
        _shared.Editor.PositionField = NavigationItem.Fields.Position;
        _shared.Editor.CanDropInto = objId =>
            NavigationItems.IsFolder(SharedSession, objId);
        // Beyond the folder test, SharedNavigation decides whether a given child may sit under a
        // given parent.
        _shared.Editor.CanPlace = (parent, child) =>
            SharedNavigation.CanPlace(SharedSession, parent, child);
        // The model's tree belongs to no user: edits sit pending on the
        // tree member's own scoped edit, committed by Done, never saved
        // on their own.
        _shared.Editor.Save = () => { };
        _shared.Opens = objId => !NavigationItems.IsFolder(SharedSession, objId);
        _shared.Open = OpenShared;
        _shared.IconOf = objId =>
        {
            var entry = SharedSession.GetObjFromGuid<NavigationEntry>(objId);
            return entry is { Icon: { Length: > 0 } icon } ? icon : null;
        };
        _shared.OpenMenu = OpenSharedMenu;
        // Tab drags are only taken while editing, so outside edit mode the shared tree ignores a
        // dragged tab.
        _shared.Editor.ForeignActive =
            gui => Editing && TabDragged(gui);
        _shared.Editor.AcceptForeign = AcceptSharedTab;
    }

    /// <summary>
    /// The session the model tree shows: the member's edit while editing,
    /// which is also what Add, rename, and move write into — otherwise
    /// the project's own session, reading the committed model.
    /// </summary>
    private DbSession SharedSession => _draft ?? _projectScope.Session;

    /// <summary>
    /// True while the shared tree is open for scoped editing.
    /// </summary>
    private bool Editing => _draft != null;

    /// <summary>
    /// Tests for a payload under the same "torridor-tab" key that AcceptTab and AcceptSharedTab
    /// consume.
    /// </summary>
    private static bool TabDragged(Gui gui)
    {
        return gui.DragAndDrop.HasActivePayload<TabDragPayload>("torridor-tab");
    }

    /// <summary>
    /// Runs every frame: ensures both object sets exist, then draws both trees in one scroll view
    /// and, while editing, the Done and Cancel row below it.
    /// </summary>
    public void DrawGui(Gui gui, bool focused)
    {
        var session = _projectScope.Session;
        var user = CurrentUser.GetCurrentUser(session);

        // A null set or a different current user triggers a rebuild, so switching users swaps in a
        // set over the new user's Favorites association and drops the old one with its expansion
        // state.
        if (_favoritesSet == null || _favoritesOwner != user.ObjId)
        {
            _favoritesOwner = user.ObjId;
            _favoritesSet = new ObjectSet(new()
            {
                Sources = [
                    new AssocSource
                    {
                        OwnerId = user.ObjId,
                        FieldId = User.Fields.Favorites,
                    },
                ],
                TreeId = Favorites.Tree(session.ModelCollection)?.Id ?? Guid.Empty,
                Sorts = [new QuerySort { FieldId = NavigationItem.Fields.Position }],
            })
            {
                Access = new NavigationTreeAccess()
            };
        }

        // Created once; the session passed to Update on each draw decides whether it reads the
        // draft or the committed model.
        _sharedSet ??= new ObjectSet(new()
        {
            Sources = [
                new AssocSource
                {
                    OwnerId = BuiltInObjects.ProjectRoot,
                    FieldId = ProjectRoot.Fields.Navigation,
                },
            ],
            TreeId = SharedNavigation.Tree(session.ModelCollection)?.Id
                     ?? Guid.Empty,
            Sorts = [new QuerySort { FieldId = NavigationItem.Fields.Position }],
        })
        {
            Access = new NavigationTreeAccess()
        };

        using var area = gui.Node(Size.Expand())
            .Name("navigation-panel")
            .PaddingX(8).PaddingBottom(8).Gap(4)
            .Enter();

        // Both trees share one scroll view; the edit actions are drawn after it, outside the
        // scrolled content.
        using (gui.EnterScrollView(
                   gui.Node().Width(Size.Expand()).MaxHeight(Size.Expand())))
        using (gui.Node().Width(Size.Expand()).Gap(2).Enter())
        {
            DrawFavorites(gui, session, user);
            DrawShared(gui);
        }

        if (Editing)
        {
            DrawEditActions(gui);
        }
    }

    private void DrawFavorites(Gui gui, DbSession session, User user)
    {
        // Heading row; its plus button opens the add menu at the favorites root, Guid.Empty.
        using (gui.Node().Width(Size.Expand()).Height(28).PaddingLeft(6)
                   .FlowX().Gap(4).ContentAlignY(0.5f).Enter())
        {
            DrawHeading(gui, UiText.Favorites);
            if (gui.IconButton(
                    Icons.Plus,
                    new Tooltip(UiText.AddToFavorites),
                    22))
            {
                OpenAddMenu(gui, Guid.Empty);
            }
        }

        // Refreshed against the project session on every draw, before VisibleCount is read.
        _favoritesSet!.Update(session);

        if (_favoritesSet!.VisibleCount > 0)
        {
            _favorites.Draw(gui, session, _favoritesSet);
        }
        else
        {
            // The empty-state placeholder doubles as a drop target, so the first favorite can be
            // created by dragging a tab onto it.
            using var _ = gui.Node().Width(Size.Expand()).Name("favorites-empty")
                .PaddingX(6).PaddingY(4).Enter();
            if (TabDragged(gui))
            {
                // The placeholder is enabled only while a tab drag is active.
                gui.SetGuiEnabled();
            }
            gui.SetTextSize(12);
            gui.SetTextColor(Colors.TextMuted);
            gui.SetWordWrap(WordWrap.Normal);
            gui.DrawText(UiText.FavoritesEmpty);

            // While a dragged tab hovers the placeholder, a focus outline is drawn and AcceptTab
            // is called; it adds only once its AcceptPayload call succeeds.
            if (gui.CurrentNode.GetInteractable().OnHover() && TabDragged(gui))
            {
                gui.DrawSdRect(gui.CurrentNode.Rect, 4).Stroke(
                    Colors.Focus,
                    width: 2);
                // The user's own id as parent makes AddTab place the entry at the root, and the
                // empty anchor skips any reordering move.
                AcceptTab(
                    gui,
                    new ObjectTreeEditor.ForeignTarget(user.ObjId, Guid.Empty, false));
            }
        }
    }

    private void DrawShared(Gui gui)
    {
        // The draft while editing, otherwise the committed session.
        var session = SharedSession;
        // Access is read from the project session, not the draft, so the edit button reflects
        // committed permissions.
        var root = _projectScope.Session.ReportedAccess(BuiltInObjects.ProjectRoot);
        // ReadWrite or higher on the project root lets a user open the shared tree for edit.
        var ownsModel = root.Level >= AccessLevel.ReadWrite;

        // A user who can't edit a tree sees only the entries they can
        // read, and a tree left with nothing to read reads as one they
        // can't see at all — so the block is only ever drawn when it has
        // content to show, or a member can edit it into existence.
        _sharedSet!.ShowHidden = Editing;
        _sharedSet.Update(session);
        var hasContent = _sharedSet.VisibleCount > 0;

        // Example: a reader without write access and with no visible entries gets no block at all,
        // while a writer still sees the heading and edit button over an empty tree.
        if (!hasContent && !ownsModel && !Editing)
        {
            return;
        }

        using (gui.Node().Width(Size.Expand()).Height(28).MarginTop(10)
                   .PaddingLeft(6).FlowX().Gap(4).ContentAlignY(0.5f)
                   .Enter())
        {
            if (Editing)
            {
                // While editing, the edit-scope banner replaces the Project heading and its edit
                // button.
                gui.DrawEditScope(UiText.EditingForEveryone);
            }
            else
            {
                DrawHeading(gui, UiText.Project);
                // Any writer of the project may edit the model's tree:
                // the edit is single-user and scoped to it.
                if (ownsModel)
                {
                    if (gui.IconButton(
                            Icons.Edit,
                            new Tooltip(UiText.EditSharedNavigation),
                            22))
                    {
                        // Deferred until the frame is done laying the
                        // window out.
                        _projectScope.ManagedGui.RunAfterFrame(EnterEditMode);
                    }
                }
            }
        }

        // Reassigned on every draw so these follow edit mode; a null Rename or AddToSection
        // removes that action from the outline.
        _shared.Editable = Editing;
        _shared.Rename = Editing ? BeginSharedRename : null;
        _shared.AddToSection = Editing ? OpenSharedAddMenu : null;

        // Without visible rows the outline is not drawn; a muted hint shows instead, inviting a
        // section while editing or noting the tree is empty otherwise.
        if (hasContent)
        {
            _shared.Draw(gui, session, _sharedSet!);
        }
        else
        {
            using var _ = gui.Node().Width(Size.Expand())
                .PaddingX(6).PaddingY(4).Enter();
            gui.SetTextSize(12);
            gui.SetTextColor(Colors.TextMuted);
            gui.SetWordWrap(WordWrap.Normal);
            gui.DrawText(Editing
                ? UiText.SharedNavigationAddSection
                : UiText.SharedNavigationEmpty);
        }

        if (Editing)
        {
            DrawSharedAddBar(gui);
        }
    }

    /// <summary>
    /// Add action to the shared tree: it adds a section at the root, and
    /// like the favorites tree, a tab dropped here lands as an entry for
    /// the tab's URI.
    /// </summary>
    private void DrawSharedAddBar(Gui gui)
    {
        using var _ = gui.Node().Width(Size.Expand()).PaddingTop(4)
            .FlowX().Gap(4).Enter();
        // The row is enabled only while a tab drag is active.
        if (TabDragged(gui))
        {
            gui.SetGuiEnabled();
        }
        if (gui.IconButtonText(Icons.Plus, UiText.AddSection))
        {
            AddSharedFolder(gui, Guid.Empty);
        }

        // Same drop pattern as the favorites placeholder; the project root as parent is mapped by
        // AcceptSharedTab to the root, Guid.Empty.
        if (TabDragged(gui) && gui.CurrentNode.GetInteractable().OnHover())
        {
            gui.DrawSdRect(gui.CurrentNode.Rect, 4).Stroke(
                Colors.Focus,
                width: 2);
            AcceptSharedTab(
                gui,
                new ObjectTreeEditor.ForeignTarget(BuiltInObjects.ProjectRoot, Guid.Empty, false));
        }
    }

    /// <summary>
    /// Done and Cancel close the edit; both wait out a save still in
    /// flight.
    /// </summary>
    private void DrawEditActions(Gui gui)
    {
        using var _ = gui.Node().Width(Size.Expand()).FlowX().Gap(6)
            .ContentAlignX(1).Enter();

        // Cancel is disabled while a save runs and, when pressed, is queued until after the frame.
        if (gui.Button(UiText.Cancel, disabled: _saving))
        {
            _projectScope.ManagedGui.RunAfterFrame(LeaveEditMode);
        }

        // Done queues SaveEdit after the frame; SaveEdit also ignores a press while a save is
        // already running.
        if (gui.Button(UiText.Done, true, false, null, _saving))
        {
            _projectScope.ManagedGui.RunAfterFrame(SaveEdit);
        }
    }

    private static void DrawHeading(Gui gui, string text)
    {
        using var _ = gui.Node().Width(Size.Expand()).Enter();
        gui.SetTextFont(Fonts.FontMedium);
        gui.SetTextSize(12);
        gui.SetTextColor(Colors.TextMuted);
        gui.DrawText(text);
    }

    /// <summary>
    /// Opens a scoped edit over the shared tree. Called between frames.
    /// </summary>
    private void EnterEditMode()
    {
        // Returns early so a second queued Edit press cannot replace a draft that is still open.
        if (_draft != null)
        {
            return;
        }

        // Every shared-tree write from here on goes into this session until Done or Cancel.
        _draft = _projectScope.Sync.Edit();
    }

    /// <summary>
    /// Cancels the shared-tree edit. A save still in flight owns the draft
    /// until it finishes: its success confirms the edit as wanted, while a
    /// failure leaves edit mode open for a retry. The master copy was
    /// never touched, so cancelling mid-save is safe.
    /// </summary>
    private void LeaveEditMode()
    {
        // The running save's callback calls back here once _saving is cleared, so returning now
        // only defers the close.
        if (_saving)
        {
            return;
        }

        _draft?.Dispose();
        _draft = null;
    }

    private void SaveEdit()
    {
        // Captured once so the save works on the draft that existed when Done was pressed.
        var edit = _draft;
        if (edit == null || _saving)
        {
            return;
        }

        // Set before starting so a second Done queued for the same point returns early.
        _saving = true;
        Saver.StartSave(edit, _projectScope, success =>
        {
            // The flag is cleared on either outcome. Success, or a panel disposed meanwhile, closes
            // the edit; otherwise on failure the draft stays open so Done can be pressed again.
            _saving = false;
            // Because _saving was cleared just above, LeaveEditMode now disposes the draft instead
            // of returning early.
            if (success || _disposed)
            {
                LeaveEditMode();
            }
        });
    }

    /// <summary>
    /// Disposing drops the draft; a save still in flight keeps it until its callback has run.
    /// </summary>
    public void Dispose()
    {
        // Abandoning the window while editing discards the draft, exactly
        // like Cancel.
        _disposed = true;
        // A running save keeps the draft; its callback sees _disposed and closes the edit on
        // either outcome.
        if (_saving)
        {
            return;
        }
        _draft?.Dispose();
        _draft = null;
    }

    /// <summary>
    /// Reads SharedSession, so while editing an entry added to the draft can be opened before it is
    /// committed; an entry with an empty URI does nothing.
    /// </summary>
    private void OpenShared(Guid objId, OpenMode mode)
    {
        var entry = SharedSession.GetObjFromGuid<NavigationEntry>(objId);
        if (entry is { Uri: { Length: > 0 } uri })
        {
            _projectScope.Workspace.Open(uri, mode);
        }
    }

    /// <summary>
    /// Builds the shared-tree context menu: readers get only open actions on entries, while editing
    /// adds rename, new folder, add object for folders, and remove.
    /// </summary>
    private void OpenSharedMenu(Gui gui, ObjectSetRow row)
    {
        var target = row.ObjId;
        var isFolder = NavigationItems.IsFolder(SharedSession, target);
        // A folder outside edit mode would yield no items, so no menu is opened.
        if (!Editing && isFolder)
        {
            return;
        }

        gui.OpenContextMenu(menu =>
        {
            if (!isFolder)
            {
                menu.Add(UiText.Open, Icons.Default,
                    () => OpenShared(target, OpenMode.InPlace));
                menu.Add(UiText.OpenInNewTab, Icons.Default,
                    () => OpenShared(target, OpenMode.NewTab));
            }

            if (!Editing)
            {
                return;
            }

            if (!isFolder)
            {
                menu.Separator();
            }

            // Files, folders and sections go in the folder itself; a
            // top-level entry adds at the section's root.
            var folder = isFolder
                ? target
                : row.ParentObjId == BuiltInObjects.ProjectRoot
                    ? Guid.Empty
                    : row.ParentObjId;
            menu.Add(UiText.Rename, Icons.Edit,
                () => BeginSharedRename(gui, target),
                Shortcut.Create(Modifiers.None, Key.F2));
            // New folder target: on a folder it goes inside it; on a top-level entry, whose parent
            // is the project root, folder is Guid.Empty and a section is added at the root; on a
            // nested entry it goes in that entry's parent.
            menu.Add(UiText.NewFolder, Icons.Folder,
                () => AddSharedFolder(gui, folder));
            if (isFolder)
            {
                menu.Add(UiText.AddObjectEllipsis, Icons.Default,
                    () => PickSharedObject(target));
            }
            menu.Separator();
            menu.Add(UiText.Remove, Icons.Cross, () =>
            {
                // _draft is rechecked on click, since the edit may have closed while the menu was
                // open.
                if (_draft is { } edit)
                {
                    SharedNavigation.Remove(edit, target);
                }
            }, color: Colors.ErrorText);
        });
    }

    /// <summary>
    /// Opens the add menu for a folder of the shared tree: the same
    /// object-plus-folder menu as the favorites tree, just adding into
    /// the model instead.
    /// </summary>
    private void OpenSharedAddMenu(Gui gui, Guid folder)
    {
        gui.OpenContextMenu(menu =>
        {
            menu.Add(UiText.ObjectEllipsis, Icons.Default,
                () => PickSharedObject(folder));
            menu.Add(UiText.Folder, Icons.Folder,
                () => AddSharedFolder(gui, folder));
        });
    }

    /// <summary>
    /// Lets the user pick any object under the root entity definition, then adds an entry named
    /// after it with its object URI into the given folder.
    /// </summary>
    private void PickSharedObject(Guid folder)
    {
        var model = _projectScope.Session.ModelCollection;
        _ = ClientData.Run(UiText.EditSharedNavigation, async () =>
        {
            var entity = await ClientData.Pick(
                model.GetByKey<EntityDefinition>("BaseModel::RootEntity"),
                UiText.PickAnObject);
            // _draft is read after the pick completes, so a pick that outlasts the edit writes
            // nothing.
            if (entity is { } e && _draft is { } edit)
            {
                var added = await SharedNavigation.Add(
                    _projectScope, edit,
                    e.DisplayName,
                    e.GetEntityDefinition().Icon,
                    PanelUri.ObjectUri(e.ObjId), folder);
                // Expanding the target folder makes the new entry visible; a root add needs no
                // expansion.
                if (added is { } && folder != Guid.Empty)
                {
                    _sharedSet?.SetObjectExpanded(folder, true);
                }
            }
        });
    }

    /// <summary>
    /// Guid.Empty as the parent adds a section; any other parent adds a folder inside it. The new
    /// row then enters inline rename.
    /// </summary>
    private void AddSharedFolder(Gui gui, Guid parentFolder)
    {
        _ = ClientData.Run(UiText.NewFolder, async () =>
        {
            // Stops when there is no draft or the add returned nothing.
            if (_draft is not { } edit
                || await (parentFolder == Guid.Empty
                    ? SharedNavigation.AddSection(
                        _projectScope, edit, UiText.NewSection)
                    : SharedNavigation.AddFolder(
                        _projectScope, edit, UiText.NewFolder, parentFolder))
                    is not { } folder)
            {
                return;
            }

            if (parentFolder != Guid.Empty)
            {
                _sharedSet?.SetObjectExpanded(parentFolder, true);
            }
            BeginSharedRename(gui, folder.ObjId);
        });
    }

    private void BeginSharedRename(Gui gui, Guid objId)
    {
        // Rename works only in edit mode and only for rows present in the draft.
        if (_draft is not { } draft
            || draft.GetObjFromGuid<NavigationEntry>(objId) is not { } item)
        {
            return;
        }

        // The name before editing is kept so OnCancel can write it back into the same draft.
        var previous = item.Name;
        _shared.BeginInlineEdit(gui, new InlineEdit
        {
            ObjId = objId,
            FldId = NavigationItem.Fields.Name,
            // Escape has reverted the row by the time this fires.
            OnCancel = () =>
            {
                if (draft.GetObjFromGuid<NavigationEntry>(objId) is { } current)
                {
                    current.Name = previous;
                }
            },
        });
    }

    /// <summary>
    /// Takes a dropped tab into the shared tree. It needs an open draft, a consumed payload, a tab
    /// the workspace can find, and a URI the panel routes mark as shared; true means the async add
    /// was started, not that it finished.
    /// </summary>
    private bool AcceptSharedTab(Gui gui, ObjectTreeEditor.ForeignTarget target)
    {
        if (_draft is { } draft
            && gui.DragAndDrop.AcceptPayload<TabDragPayload>(
                "torridor-tab",
                out var payload)
            && _projectScope.Workspace.FindTab(payload.TabId) is { } found)
        {
            var (panel, tab) = found;
            var uri = panel.LiveUri(tab);
            if (PanelUri.IsShared(_projectScope.PluginScope.PanelRoutes, uri))
            {
                _ = ClientData.Run(
                    UiText.EditSharedNavigation,
                    async () =>
                    {
                        // A drop at the project root maps to the root, Guid.Empty; any other
                        // parent is used as the folder.
                        var folder = target.Parent == BuiltInObjects.ProjectRoot
                            ? Guid.Empty
                            : target.Parent;
                        // After the await, a closed or replaced edit (_draft no longer this draft)
                        // skips expanding and moving.
                        if (await SharedNavigation.Add(
                                _projectScope,
                                draft,
                                tab.Title,
                                tab.Icon,
                                uri,
                                folder) is not { } added || _draft != draft)
                        {
                            return;
                        }

                        if (folder != Guid.Empty)
                        {
                            _sharedSet?.SetObjectExpanded(folder, true);
                        }
                        // A drop beside a sibling carries a non-empty anchor: the new entry is
                        // moved next to that anchor, before or after it according to Before,
                        // through the reference linking the parent to it. Without an anchor, Add's
                        // placement stays.
                        if (target.Anchor != Guid.Empty
                            && SharedNavigation.Tree(draft.ModelCollection)
                                   is { } tree
                            && ObjectTreeEditor.ConnectingReference(
                                draft, tree, target.Parent, added.ObjId)
                                   is { } reference)
                        {
                            _shared.Editor.Move(
                                draft,
                                tree,
                                target.Parent,
                                reference,
                                added.ObjId,
                                target.Anchor,
                                target.Before);
                        }
                    });
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Favorites counterpart of AcceptSharedTab: it needs no draft and writes straight into the
    /// project session through AddTab.
    /// </summary>
    private bool AcceptTab(Gui gui, ObjectTreeEditor.ForeignTarget target)
    {
        if (gui.DragAndDrop.AcceptPayload<TabDragPayload>(
                "torridor-tab",
                out var payload)
            && _projectScope.Workspace.FindTab(payload.TabId) is { } found)
        {
            var (panel, tab) = found;
            var uri = panel.LiveUri(tab);
            if (PanelUri.IsShared(_projectScope.PluginScope.PanelRoutes, uri))
            {
                _ = ClientData.Run(
                    UiText.AddToFavorites,
                    () => AddTab(tab.Title, tab.Icon, uri, target));
                return true;
            }
        }

        return false;
    }

    private async Task AddTab(
        string title,
        string icon,
        string uri,
        ObjectTreeEditor.ForeignTarget target)
    {
        var session = _projectScope.Session;

        var me = CurrentUser.GetCurrentUser(session).ObjId;
        // A drop whose parent is the current user, as from the empty placeholder, lands at the
        // favorites root, Guid.Empty.
        var folder = target.Parent == me ? Guid.Empty : target.Parent;
        if (await Favorites.Add(
                _projectScope,
                title,
                icon,
                uri,
                folder) is not { } added)
        {
            return;
        }

        if (folder != Guid.Empty)
        {
            _favoritesSet?.SetObjectExpanded(folder, true);
        }
        if (target.Anchor != Guid.Empty
            && Favorites.Tree(session.ModelCollection) is { } tree
            && ObjectTreeEditor.ConnectingReference(
                session, tree, target.Parent, added.ObjId) is { } reference)
        {
            _favorites.Editor.Move(
                session,
                tree,
                target.Parent,
                reference,
                added.ObjId,
                target.Anchor,
                target.Before);
            // The reordering move is saved right after it is made.
            _projectScope.Autosaver.SaveNow();
        }
    }

    /// <summary>
    /// Opens a favorite's stored URI in the chosen mode; folders and favorites with an empty URI do
    /// nothing.
    /// </summary>
    private void OpenFavorite(Guid objId, OpenMode mode)
    {
        var session = _projectScope.Session;
        var favorite = session.GetObjFromGuid<Favorite>(objId);
        if (favorite is { Uri: { Length: > 0 } uri })
        {
            _projectScope.Workspace.Open(uri, mode);
        }
    }

    /// <summary>
    /// Offers either picking an object or creating a folder inside the given folder, where
    /// Guid.Empty means the root.
    /// </summary>
    private void OpenAddMenu(Gui gui, Guid folder)
    {
        gui.OpenContextMenu(menu =>
        {
            menu.Add(UiText.ObjectEllipsis, Icons.Default,
                () => PickObject(folder));
            menu.Add(UiText.Folder, Icons.Folder,
                () => AddFolder(gui, folder));
        });
    }

    /// <summary>
    /// Adds the picked object as a favorite carrying its display name, its definition's icon and
    /// its object URI, then expands the target folder when it is not the root.
    /// </summary>
    private void PickObject(Guid folder)
    {
        var model = _projectScope.Session.ModelCollection;
        _ = ClientData.Run(UiText.AddToFavorites, async () =>
        {
            var entity = await ClientData.Pick(
                model.GetByKey<EntityDefinition>("BaseModel::RootEntity"),
                UiText.PickAnObject);
            if (entity is { } e)
            {
                var added = await Favorites.Add(
                    _projectScope,
                    e.DisplayName,
                    e.GetEntityDefinition().Icon,
                    PanelUri.ObjectUri(e.ObjId),
                    folder);
                if (added is { } && folder != Guid.Empty)
                {
                    _favoritesSet?.SetObjectExpanded(folder, true);
                }
            }
        });
    }

    /// <summary>
    /// Creates a favorites folder under the given parent, expands that parent if it is not the
    /// root, and starts an inline rename of the new folder.
    /// </summary>
    private void AddFolder(Gui gui, Guid parentFolder)
    {
        _ = ClientData.Run(UiText.NewFolder, async () =>
        {
            if (await Favorites.AddFolder(
                    _projectScope,
                    parentFolder) is not { } folder)
            {
                return;
            }
            if (parentFolder != Guid.Empty)
            {
                _favoritesSet?.SetObjectExpanded(parentFolder, true);
            }
            BeginRename(gui, folder.ObjId);
        });
    }

    /// <summary>
    /// Starts an inline rename of a favorite; OnCancel writes the captured name back through the
    /// project session.
    /// </summary>
    private void BeginRename(Gui gui, Guid objId)
    {
        var session = _projectScope.Session;
        if (session.GetObjFromGuid<Favorite>(objId) is not { } item)
        {
            return;
        }

        var previous = item.Name;
        _favorites.BeginInlineEdit(gui, new InlineEdit
        {
            ObjId = objId,
            FldId = NavigationItem.Fields.Name,
            // Escape has reverted the row by the time this fires.
            OnCancel = () =>
            {
                if (_projectScope.Session.GetObjFromGuid<Favorite>(objId) is { } current)
                {
                    current.Name = previous;
                }
            },
        });
    }

    /// <summary>
    /// Unlike the shared menu, this one always opens: entries get open actions, and every row gets
    /// rename, new folder and remove.
    /// </summary>
    private void OpenFavoriteMenu(Gui gui, ObjectSetRow row)
    {
        var session = _projectScope.Session;
        var target = row.ObjId;
        var isFolder = Favorites.IsFolder(session, target);

        gui.OpenContextMenu(menu =>
        {
            if (!isFolder)
            {
                menu.Add(UiText.Open, Icons.Default,
                    () => OpenFavorite(target, OpenMode.InPlace));
                menu.Add(UiText.OpenInNewTab, Icons.Default,
                    () => OpenFavorite(target, OpenMode.NewTab));
                menu.Separator();
            }
            menu.Add(UiText.Rename, Icons.Edit,
                () => BeginRename(gui, target),
                Shortcut.Create(Modifiers.None, Key.F2));
            // On a folder the new folder goes inside it; on an entry it goes under that row's
            // parent.
            menu.Add(UiText.NewFolder, Icons.Folder,
                () => AddFolder(gui, isFolder ? target : row.ParentObjId));
            if (isFolder)
            {
                menu.Add(UiText.AddObjectEllipsis, Icons.Default,
                    () => PickObject(target));
            }
            menu.Separator();
            // Removal goes through Favorites.Remove with the project scope.
            menu.Add(UiText.RemoveFromFavorites, Icons.Cross, () =>
                Favorites.Remove(_projectScope, target),
                color: Colors.ErrorText);
        });
    }

    /// <summary>
    /// Title, fixed route and icon identify this panel to the host.
    /// </summary>
    public string GetTitle()
    {
        return UiText.Navigation;
    }

    public string GetUri()
    {
        return Uri;
    }

    public string GetIcon()
    {
        return Icons.Bookmark;
    }
}
