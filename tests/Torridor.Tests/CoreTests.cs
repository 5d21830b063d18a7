using Torridor.BaseModel;
using Torridor.BaseModel.Entities;
using Torridor.Core;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;

namespace Torridor.Tests;

/// <summary>A project's database as the server creates and opens it, with the base model.</summary>
public sealed class CoreTests
{
    /// <summary>The base model as a project's database loads it.</summary>
    internal static ModelCollection BaseModel() =>
        ModelCollection.Create([BaseModelPlugin.ReadModelDocument()], BaseModelPlugin.ModelAssembly);

    /// <summary>A database of an older data version is migrated to the current one when it is opened.</summary>
    [Fact]
    public void AnOlderDatabaseIsMigratedToTheCurrentVersionWhenOpened()
    {
        string folder = TestModel.Folder();
        Guid settingId, ruleId;
        using (var environment = BaseModelDatabase.CreateDatabase([], folder, modelCollection: BaseModel()))
        using (var session = new DbSession(environment))
        {
            var setting = new Setting(session) { Key = "BaseModel.Pins.List", JsonData = "[\"BaseModel.Name\"]" };
            settingId = setting.ObjId;
            var rule = new ObjectRule(session) { Predicate = "this[$(BaseModel.User)]" };
            ruleId = rule.ObjId;
            // As a version 32 database would hold it: names with dots.
            session.Commit(dataVersion: 32);
        }

        using (var environment = BaseModelDatabase.CreateDatabase([], folder, overrideExisting: false, modelCollection: BaseModel()))
        using (var session = new DbSession(environment))
        {
            Assert.Equal(DataMigrations.FirstVersion + DataMigrations.All.Length, environment.DataVersion);
            var setting = session.GetObjFromGuid<Setting>(settingId)!.Value;
            Assert.Equal(("BaseModel::Pins.List", "[\"BaseModel::Name\"]"), (setting.Key, setting.JsonData));
            Assert.Equal("this[$(BaseModel::User)]", session.GetObjFromGuid<ObjectRule>(ruleId)!.Value.Predicate);
        }
    }
}
