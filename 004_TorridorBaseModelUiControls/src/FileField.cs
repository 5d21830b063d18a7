using RalnoNia;
using Torridor.BaseModel.Values;
using Torridor.Data.DatabaseLayer;
using Torridor.Data.Model;
using Torridor.Ui;
using Torridor.Ui.Controls;
using Torridor.Ui.Host;

namespace Torridor.BaseModel.Ui.Controls;

/// <summary>
/// The file actions of a Blob field: uploading a file the user picks, and the menu of a stored file
/// (download, replace, remove).
/// </summary>
internal static class FileField
{
    /// <summary>Lets the user pick a file, uploads it and stores its handle in the field; a cancelled
    /// pick changes nothing.</summary>
    public static void Upload(DbSession session, Guid objId, Guid fieldId)
    {
        ClientData.Run(UiText.UploadFile, async () =>
        {
            if (await ClientData.Files.Open(null) is not { } file)
                return;
            using (ClientData.Step(UiText.UploadingFile(file.Name)))
            {
                BlobHandle handle = await ClientData.Host.UploadFile(file.Bytes, file.Name);
                session.SetBlobHandleValue(objId, fieldId, handle);
            }
            ClientData.TrySave();
        });
    }

    /// <summary>Opens the menu of the stored file at the mouse; a read-only field offers only the
    /// download.</summary>
    public static void OpenMenu(Gui gui, DbSession session, Guid objId, Guid fieldId, ReadOnlySpan<byte> blob, bool readOnly)
    {
        // The value lives in the frame arena, so the handle is copied out before the menu keeps it.
        BlobHandle handle = BlobHandle.Read(blob);
        gui.OpenContextMenu(menu =>
        {
            menu.Add(UiText.Download, Icons.Download, () => Download(session, objId, fieldId, handle));
            if (readOnly)
                return;
            menu.Add(UiText.ReplaceFile, Icons.Upload, () => Upload(session, objId, fieldId));
            menu.Add(UiText.Remove, Icons.Trash, () =>
            {
                session.SetBlobHandleValue(objId, fieldId, default);
                ClientData.TrySave();
            });
        });
    }

    /// <summary>Saves the file where the user picks, named after the field with its type's
    /// extension.</summary>
    private static void Download(DbSession session, Guid objId, Guid fieldId, BlobHandle handle)
    {
        ClientData.Run(UiText.Download, async () =>
        {
            byte[] bytes = await ClientData.Host.BlobService.GetAsync(new HeldBlob(objId, fieldId, handle.Guid));
            string name = session.ModelCollection.TryGetById(fieldId, out FieldDefinition field) ? field.Label : handle.Guid.ToString();
            if (ClientData.Host.FileTypes.Of(handle.MediaType) is { } type)
                name += "." + type.Extension;
            await ClientData.Files.Save(name, bytes);
        });
    }
}
