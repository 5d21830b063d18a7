/*
 * Registers the base model's built-in save action and its validators with the shared configure
 * context when the plugin is configured.
 */
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Widgets;
using Torridor.Data;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.PluginInterfaces;

namespace Torridor.BaseModel;

/// <summary>
/// The base model's own hooks: the save action and validators of its built-in entities.
/// </summary>
internal sealed class BuiltInHooks : ISharedPlugin
{
    public void Configure(SharedConfigureContext ctx)
    {
        // Registers one save action for navigation targets. Seven validators follow, covering
        // navigation targets, settings, object layouts, dashboards, and object, create and field
        // rules.
        ctx.RegisterSaveAction(new NavigationTargetSaveAction());
        ctx.RegisterValidator(new NavigationTargetValidator());
        ctx.RegisterValidator(new SettingValidator());
        ctx.RegisterValidator(new ObjectLayoutValidator());
        ctx.RegisterValidator(new DashboardValidator());
        ctx.RegisterValidator(new ObjectRuleValidator());
        ctx.RegisterValidator(new CreateRuleValidator());
        ctx.RegisterValidator(new FieldRuleValidator());
    }
}
