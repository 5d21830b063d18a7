using Torridor.BaseModel.Entities;
using Torridor.Data.Localization;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel;

/// <summary>
/// Checks a <see cref="Setting"/> against the settings its model declares: a shared setting holding a single user's choice is a mistake, and
/// the data of a declared setting must read.
/// </summary>
internal sealed class SettingValidator : IValidator<Setting>
{
    public void Validate(Setting obj, ValidationContext context)
    {
        var dbSession = obj.DbSession;
        var key = obj.Key;
        // An undeclared key stops here; scope and data cannot be checked without a declaration.
        var declaration = dbSession.ModelCollection.SettingOf(key);
        if (declaration is null)
        {
            context.Report(Severity.Error, BaseModelText.SettingNotDeclared(key), Setting.Fields.Key);
            return;
        }

        // A setting is personal exactly when it has a user linked.
        var isPersonal = dbSession.GetSingleAsoValue(obj.ObjId, Setting.Fields.User).HasValue;
        // Every scope other than shared requires a user, so a missing user is reported for those.
        if (declaration.Scope == SettingScope.Shared && isPersonal)
        {
            context.Report(Severity.Error, BaseModelText.SettingIsShared(key), Setting.Fields.User);
        }
        else if (declaration.Scope != SettingScope.Shared && !isPersonal)
        {
            context.Report(Severity.Error, BaseModelText.SettingIsPersonal(key), Setting.Fields.User);
        }

        // Data without a declared reader is not checked; Read gives a problem text or null.
        if (declaration.Data?.Read(obj.JsonData) is { } problem)
        {
            context.Report(Severity.Error, BaseModelText.SettingValueDoesNotRead(key, problem), Setting.Fields.JsonData);
        }
    }
}
