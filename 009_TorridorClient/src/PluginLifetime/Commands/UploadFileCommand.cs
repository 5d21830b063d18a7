/*
 * Lets the user pick a file on this device and uploads its bytes to the host. It then creates a
 * File object that holds the file's name and the returned blob handle. Finally it links that
 * object to the owner through the given reference field.
 */
using System.Threading.Tasks;
using Torridor.BaseModel.Entities;
using Torridor.BaseModel.Values;
using Torridor.Data;
using Torridor.Data.Model;
using Torridor.Ui.Host;
using Torridor.Ui;
using File = Torridor.BaseModel.Entities.File;

namespace Torridor.Client.PluginLifetime.Commands;

/// <summary>
/// <para>Adds a file to an owner's set of them, from one picked on this device.</para>
/// </summary>
internal class UploadFileCommand : IListCommand<File>
{
    public string IconName => "Upload";

    public string GetTitle() => UiText.UploadFile;

    public Availability IsAvailable(RootEntity owner, ReferenceField field)
        => Availability.Visible;

    public async Task Execute(RootEntity owner, ReferenceField field,
        CommandContext context)
    {
        // A null result ends the command before any upload or object is created.
        var file = await ClientData.Files.Open(null);
        if (file is null)
            return;

        BlobHandle blob;
        // The step spans only the upload and ends when the block exits, even if the upload throws.
        using (ClientData.Step(UiText.UploadingFile(file.Value.Name)))
            blob = await ClientData.Host.UploadFile(file.Value.Bytes, file.Value.Name);

        // The object is created only after the upload returns, so a failed upload leaves no File
        // behind.
        var added = new File(owner.DbSession);
        added.Name = file.Value.Name;
        added.Content = blob;
        // Passing both the field and its other side links the owner and the new file in both
        // directions.
        owner.DbSession.LinkAso(owner.ObjId, field.Id, added.ObjId, field.OtherId);
    }
}
