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

public sealed class BaseModelTests
{
    [Fact]
    public void The_base_model_loads_from_its_document_and_knows_the_generated_entities_ids()
    {
        var model = CoreTests.BaseModel();
        foreach (var type in BaseModelPlugin.Assembly.GetTypes().Where(x => x.Namespace == "Torridor.BaseModel.Entities" && x.GetNestedType("Fields") is not null))
        {
            Assert.True(model.TryGetById((Guid)type.GetProperty("TypId")!.GetValue(null)!, out EntityDefinition _), type.Name);
            foreach (var field in type.GetNestedType("Fields")!.GetFields())
                Assert.True(model.TryGetById((Guid)field.GetValue(null)!, out IModelItem _), $"{type.Name}.{field.Name}");
        }
    }

    [Fact]
    public void A_predicate_parses_binds_and_completes_against_the_base_model_and_a_broken_one_says_where()
    {
        var model = CoreTests.BaseModel();
        var user = model.GetById<EntityDefinition>(User.TypId);
        var program = PathLangBinder.Bind(model, [(user, "this->Roles[$.Name = \"Owner\"]"), (user, "this->Nope")]);
        Assert.Empty(program.Predicates[0].Diagnostics);
        var problem = Assert.Single(program.Predicates[1].Diagnostics);
        Assert.Equal((1, 7), (problem.Line, problem.Column));
        Assert.Contains(PathLangCompletion.Complete(user, "this->Ro", 8).Items, item => item.Text == "Roles");
    }

    [Fact]
    public void Access_rules_give_a_roles_user_what_the_rules_say()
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

    [Fact]
    public void The_validation_pass_reports_a_missing_mandatory_reference()
    {
        using var environment = BaseModelDatabase.CreateDatabase([], "", inMemory: true, modelCollection: CoreTests.BaseModel());
        using var session = new DbSession(environment);
        var mandatory = session.ModelCollection.EntityDefinitions.SelectMany(x => x.GetAllReferenceFields())
            .First(x => x.RefType == RefType.SingleMandatory && !x.OwningEntity.IsAbstract);
        Guid objId = session.CreateObj(mandatory.OwningEntity.Id);
        Assert.Contains(ValidationPass.ValidateChangesInSession(session),
            error => error.ObjId == objId && error.ValidationMessage.FieldGuid == mandatory.Id);
    }

    [Fact]
    public void The_directory_models_project_hooks_run_on_save_and_validation()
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

    private static ModelData DirectoryModel()
    {
        using var reader = new StreamReader(typeof(Project).Assembly.GetManifestResourceStream("directoryModel.json")!);
        return ModelJson.DeserializeModel(reader.ReadToEnd()).Model!;
    }
}
