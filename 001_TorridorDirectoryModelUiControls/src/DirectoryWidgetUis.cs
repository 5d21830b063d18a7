/*
 * Makes the colour field type usable in the directory UI by plugging in a cell renderer and an
 * editor widget.
 */
using Torridor.Data.Model;
using Torridor.Ui;

namespace Torridor.DirectoryModel.Ui.Controls;

internal sealed class DirectoryWidgetUis : IClientPlugin
{
    public void Configure(ClientConfigureContext ctx)
    {
        // This key is what the default WidgetRef below names, so both strings must match.
        ctx.RegisterWidgetUi(new () { Key = "ColorControl", Create = setup => new ColorControl(setup) });
        ctx.RegisterFieldTypeUi(new ()
        {
            FieldTypeKey = "Color",
            Ui = new ColorFieldUi(),
            DefaultWidget = new WidgetRef("ColorControl"),
        });
    }
}
