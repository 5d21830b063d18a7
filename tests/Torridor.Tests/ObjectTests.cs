using RalnoNia;
using System.Reflection;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Routes;
using Torridor.BaseModel.Values;
using Torridor.Client.PluginLifetime.Ui;
using Torridor.Client.PluginLifetime.Ui.Panels;
using Torridor.Client.ProjectLifetime;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data.Querying;
using Torridor.Ui;
using Torridor.Ui.Host;
using Torridor.Ui.ObjectViews;
using File = Torridor.BaseModel.Entities.File;

namespace Torridor.Tests;

/// <summary>A project's objects as the client's screens create, edit, link, list and file them, against the server stand-in.</summary>
public sealed class ObjectTests : ClientHarness
{
    /// <summary>
    /// A kanban view saved with a filter, a sort and its columns' field opens as a board whose columns are the
    /// field's values, each holding the saved objects that match in the sorted order.
    /// </summary>
    [Fact]
    public Task ASavedBoardShowsTheFieldsValuesAsColumnsOfTheMatchingObjectsSorted() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var session = project.Session;
        Guid Saved(string name, View.KindEnum kind, string query = "") => new View(session) { Name = name, Kind = kind, Query = query }.ObjId;
        Saved("Beds", View.KindEnum.List);
        Saved("Sheds", View.KindEnum.Grid);
        Saved("Weeds", View.KindEnum.Grid);
        Saved("Paths", View.KindEnum.Grid);
        // As the board's header saves it: the filter's, the sort's and the columns' query.
        var board = Saved("Garden board", View.KindEnum.Kanban, new ObjectQuery
        {
            Sources = [new TypeSource { TypId = View.TypId }],
            Filter = new FieldCriterion { FieldId = View.Fields.Name, Filter = new StringSearchFilter { Value = "eds" } },
            Sorts = [new QuerySort { FieldId = View.Fields.Name, Descending = true }],
            Groups = [new GroupLevel { FieldId = View.Fields.Kind }],
        }.Encode());
        await Until(() => !project.Sync.HasUnsavedChanges());

        var panel = Assert.IsType<KanbanPanel>(PanelUri.PanelFromUri(RouteLinks.Link(new ViewRoute(board)), project));
        var set = (ObjectSet)Member(panel, "_set");
        await Listed(set, session);
        Assert.Equal(["List: Beds", "Grid: Weeds, Sheds", "Kanban: ", "Gallery: "], set.Groups.Select((group, i) =>
            $"{set.GroupLabel(session, i, out _)}: {string.Join(", ", set.Ids[group.Start..(group.Start + group.Count)].Select(id => session.GetStringFldValue(id, View.Fields.Name)))}"));
    });

    /// <summary>
    /// Rename on a search result's menu edits its name in place; Escape puts the old name back and saves nothing, and a
    /// name typed and kept with Enter is saved.
    /// </summary>
    [Fact]
    public Task EscapeInAnInlineRenameKeepsTheOldName() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var tag = new Tag(project.Session) { Name = "Tools" }.ObjId;
        await Until(() => !project.Sync.HasUnsavedChanges());
        string Name() => project.Session.GetObjFromGuid<Tag>(tag)!.Value.Name;

        await Press(Key.LeftCtrl, Key.F);
        await Type("Tools");
        await Until(() => Find("row").Count == 1);
        await Click(Find("row")[0], MouseButtons.Right);
        await Click(UiText.Rename);
        await Type(" old");
        Assert.Equal("Tools old", Name());
        await Press(Key.Escape);
        await Frame();
        Assert.Equal("Tools", Name());
        Assert.False(project.Sync.HasUnsavedChanges());

        await Click(Find("row")[0], MouseButtons.Right);
        await Click(UiText.Rename);
        await Type(" and pots");
        await Press(Key.Enter);
        await Until(() => !project.Sync.HasUnsavedChanges());
        Assert.Equal("Tools and pots", Name());
    });

    /// <summary>
    /// A role created by the New entry of a rule's list and named in its inline edit, then linked by the reference
    /// picker to another rule in place of the first, reaches another device as it was edited.
    /// </summary>
    [Fact]
    public Task AnObjectCreatedFromAListNamedAndRelinkedInThePickerReachesAnotherDevice() => OnMainThread(async () =>
    {
        var (mine, theirs) = await OpenOnTwoDevices();
        var session = mine.Session;
        var registry = mine.PluginScope.CommandRegistry;
        var sheds = new ObjectRule(session) { Name = "Sheds", TargetType = Tag.TypId.ToString() };
        var beds = new ObjectRule(session) { Name = "Beds", TargetType = Tag.TypId.ToString() }.ObjId;
        Assert.True(session.ModelCollection.TryGetById(ObjectRule.Fields.Roles, out ReferenceField roles));
        Assert.True(session.ModelCollection.TryGetById(Role.Fields.ObjectRules, out ReferenceField rules));

        InlineEdit? edit = null;
        registry.GetListContextCommands(new CommandContext { OnInlineEdit = started => edit = started }, sheds, roles)
            .Single(entry => entry.Title == UiText.NewEntity(roles.OtherEntity.Label)).Execute();
        // Typed into the inline edit, as its editor writes the field.
        session.SetStringFldValue(edit!.ObjId, edit.FldId, "Gardeners");
        var role = session.GetObjFromGuid<RootEntity>(edit.ObjId)!.Value;
        await Until(() => !mine.Sync.HasUnsavedChanges());

        registry.GetListContextCommands(CommandContext.Default, role, rules)
            .Single(entry => entry.Title == UiText.AddEntityEllipsis(rules.OtherEntity.Label)).Execute();
        await Until(() => mine.PluginScope.Popups.HasOpen);
        var picker = ((List<PanelPopup>)Member(mine.PluginScope.Popups, "_popups"))
            .Select(popup => popup.Panel).OfType<ReferencePickerPanel>().Single();
        // Sheds unticked and Beds ticked, then Save.
        var picked = ((ObjectList)Member(picker, "_list")).Selection.Selected;
        Assert.Equal([sheds.ObjId], picked);
        picked.Remove(sheds.ObjId);
        picked.Add(beds);
        picker.GetType().GetMethod("Save", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(picker, null);
        await Until(() => !mine.PluginScope.Popups.HasOpen && !mine.Sync.HasUnsavedChanges());

        // The role comes in a save of its own before the picker's.
        await Until(() => theirs.Session.LookupObj<Role>(edit.ObjId).Presence == ObjPresence.Present
            && theirs.Session.GetAsoValues(edit.ObjId, Role.Fields.ObjectRules).SequenceEqual([beds]));
        var theirRole = theirs.Session.GetObjFromGuid<Role>(edit.ObjId)!.Value;
        Assert.Equal("Gardeners", theirRole.Name);
        Assert.Equal([beds], theirs.Session.GetAsoValues(edit.ObjId, Role.Fields.ObjectRules));
    });

    /// <summary>
    /// An entity with a field added in the model graph and saved becomes a type of the project's model, whose object
    /// with the field set is saved, so the server lists it by the field's value.
    /// </summary>
    [Fact]
    public Task AnEntityAddedInTheModelGraphIsSavedAndAnObjectOfItIsSaved() => OnMainThread(async () =>
    {
        var project = await NewProject(await SignIn());
        var draft = project.ModelDraft;
        var plant = draft.CreateEntity("Plant");
        var height = draft.CreateField(project.PluginScope.DraftCollection.Collection.GetById<EntityDefinition>(plant), "Height",
            project.PluginScope.DraftCollection.FieldTypes().Single(type => type.FullKey == "BaseModel::String"));
        draft.Save();
        await Until(() => project.IsLoaded && project.Session.ModelCollection.TryGetById(height, out FieldDefinition _));

        var session = project.Session;
        var obj = session.CreateObj(plant);
        session.SetStringFldValue(obj, height, "Two metres");
        await Until(() => !project.Sync.HasUnsavedChanges());
        var set = new ObjectSet(new ObjectQuery
        {
            Sources = [new TypeSource { TypId = plant }],
            Filter = new FieldCriterion { FieldId = height, Filter = new StringSearchFilter { Type = StringMatchType.Exact, Value = "Two metres" } },
        });
        await Listed(set, session);
        Assert.Equal([obj], set.Ids);
    });

    /// <summary>A file uploaded through one device's host into a File's content downloads on another device.</summary>
    [Fact]
    public Task AFileUploadedOnOneDeviceDownloadsOnAnother() => OnMainThread(async () =>
    {
        var (mine, theirs) = await OpenOnTwoDevices();
        byte[] bytes = "Sow in spring"u8.ToArray();
        var file = new File(mine.Session) { Name = "Seeds.txt", Content = await ClientData.Host.UploadFile(bytes, "Seeds.txt") }.ObjId;
        await Until(() => !mine.Sync.HasUnsavedChanges());

        await Until(() => theirs.Session.LookupObj<File>(file).Presence == ObjPresence.Present);
        var content = theirs.Session.GetBlobHandleValue(file, File.Fields.Content);
        Assert.Equal(bytes, await theirs.Files!.GetAsync(new HeldBlob(file, File.Fields.Content, content.Guid)));
    });

    /// <summary>Until the set lists the server's answer to its query, as a view's frames update it.</summary>
    private static Task Listed(ObjectSet set, DbSession session) => Until(() =>
    {
        set.Update(session);
        return !set.IsLoading;
    });

    /// <summary>A screen's private state, which its input would set.</summary>
    private static object Member(object owner, string name) =>
        owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(owner)!;
}
