using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.PathLayer;
using Torridor.Core;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Data.PluginInterfaces;
using Torridor.Data;
using Project = Torridor.DirectoryModel.Entities.Project;

namespace Torridor.Tests;

/// <summary>The base and directory models' rules over a project's database: predicates, access, validation and
/// hooks.</summary>
public sealed class BaseModelTests
{
    /// <summary>A predicate parses, binds and completes against the base model; a broken one says where it breaks.</summary>
    [Fact]
    public void APredicateParsesBindsAndCompletesAgainstTheBaseModelAndABrokenOneSaysWhere()
    {
        var model = CoreTests.BaseModel();
        var user = model.GetById<EntityDefinition>(User.TypId);
        var program = PathLangBinder.Bind(model, [(user, "this->Roles[$.Name = \"Owner\"]"), (user, "this->Nope")]);
        Assert.Empty(program.Predicates[0].Diagnostics);
        var problem = Assert.Single(program.Predicates[1].Diagnostics);
        Assert.Equal((1, 7), (problem.Line, problem.Column));
        Assert.Contains(PathLangCompletion.Complete(user, "this->Ro", 8).Items, item => item.Text == "Roles");
    }

    /// <summary>The access rules give a role's user what they say: the Owner reads a member fully and a stranger not at
    /// all, and may edit the model, which a member may not.</summary>
    [Fact]
    public void AccessRulesGiveARolesUserWhatTheRulesSay()
    {
        using var environment = BaseModelDatabase.CreateDatabase([], "", inMemory: true, modelCollection: CoreTests.BaseModel());
        using var session = new DbSession(environment);
        var member = BaseModelDatabase.CreateUser(session, Guid.NewGuid());
        var owner = BaseModelDatabase.CreateUser(session, Guid.NewGuid());
        owner.Roles.Add(session.GetObjFromGuid<Role>(BuiltInRoles.Owner)!.Value);
        var stranger = new User(session);
        session.Commit();

        using var committed = new DbSession(environment, readOnly: true);
        Assert.Equal(AccessLevel.Full, committed.GetAccess(owner.ObjId, member).Level);
        Assert.Equal(AccessLevel.None, committed.GetAccess(owner.ObjId, stranger).Level);
        Assert.True(committed.AccessOf(owner.ObjId).CanRun(BaseModelCommands.EditModel.Key, default));
        Assert.False(committed.AccessOf(member.ObjId).CanRun(BaseModelCommands.EditModel.Key, default));
    }

    /// <summary>The validation pass reports a mandatory reference left empty.</summary>
    [Fact]
    public void TheValidationPassReportsAMissingMandatoryReference()
    {
        using var environment = BaseModelDatabase.CreateDatabase([], "", inMemory: true, modelCollection: CoreTests.BaseModel());
        using var session = new DbSession(environment);
        var mandatory = session.ModelCollection.EntityDefinitions.SelectMany(x => x.GetAllReferenceFields())
            .First(x => x.RefType == RefType.SingleMandatory && !x.OwningEntity.IsAbstract);
        Guid objId = session.CreateObj(mandatory.OwningEntity.Id);
        Assert.Contains(ValidationPass.ValidateChangesInSession(session),
            error => error.ObjId == objId && error.ValidationMessage.FieldGuid == mandatory.Id);
    }

    /// <summary>The base model as Export model writes it names its reference kinds as the model does.</summary>
    [Fact]
    public void TheExportedBaseModelNamesItsReferenceKindsAsTheModelDoes()
    {
        string json = ModelJson.SerializeModel(BaseModelPlugin.ReadModelDocument());
        var kinds = System.Text.RegularExpressions.Regex.Matches(json, "\"RefType\": \"(\\w+)\"").Select(x => x.Groups[1].Value);
        Assert.Equal(["Multiple", "SingleMandatory", "SingleOptional"], kinds.Distinct().Order());
    }

    /// <summary>The directory model's project hooks run on a save and in validation.</summary>
    [Fact]
    public void TheDirectoryModelsProjectHooksRunOnSaveAndValidation()
    {
        var model = ModelCollection.Create([BaseModelPlugin.ReadModelDocument(), DirectoryModel()],
            new AssemblyModelCodeResolver([BaseModelPlugin.ModelAssembly, Torridor.DirectoryModel.DirectoryModelPlugin.ModelAssembly]));
        using var environment = BaseModelDatabase.CreateDatabase([], "", inMemory: true, modelCollection: model);
        using var session = new DbSession(environment);
        var hooks = new PluginRegistry();
        hooks.Add("Directory", [Torridor.DirectoryModel.DirectoryModelPlugin.ModelAssembly]);
        Guid project = session.CreateObj(Project.TypId);
        var created = session.GetObjFromGuid<Project>(project)!.Value;
        created.Name = "Garden Shed";

        Assert.NotNull(hooks.OnSave(session, project, isNew: true));
        var findings = new List<ValidationMessage>();
        hooks.Validate(session, project, findings);
        Assert.Contains(findings, x => x.FieldGuid == Project.Fields.Members && x.Severity == Severity.Warning);
    }

    /// <summary>The directory model as its assembly ships it.</summary>
    internal static ModelData DirectoryModel()
    {
        using var reader = new StreamReader(typeof(Project).Assembly.GetManifestResourceStream("directoryModel.json")!);
        return ModelJson.DeserializeModel(reader.ReadToEnd()).Model!;
    }
}
