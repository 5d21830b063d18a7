using System;
using Torridor.Data.PluginInterfaces;

namespace Torridor.DirectoryModel;

// Declares the color widget for fields of the Color type.
internal sealed class DirectoryWidgetDeclarations : ISharedPlugin
{
    public void Configure(SharedConfigureContext ctx)
    {
        // The Guid identifies the widget; keep it stable so fields set to use it still find it.
        ctx.RegisterWidget(new()
        {
            Key = "ColorControl",
            Name = "Color",
            Id = new Guid("6a257185-fb20-4012-84e8-fc0ea47ad405"),
            Icon = "Color",
            SupportedFieldTypes = ["Color"],
        });
    }
}
