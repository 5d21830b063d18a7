#pragma warning disable CS0108, CS0162, CS0219, CS0618, CS1591

namespace MessagePack.Generated;

using global::System.Buffers;
using global::MessagePack;
using global::SerializerFoundation;

/// <summary>
/// Tells the shared factory which types this module can supply formatters for. The work happens in
/// Register, which runs once at module load and needs no explicit call.
/// </summary>
internal static class GeneratedMessagePackRegistration
{
    /// <summary>
    /// The ModuleInitializer attribute makes the runtime call Register before other code in this
    /// module runs. Registration therefore happens before any serializer in the module can ask for
    /// one of these types.
    /// </summary>
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Register()
    {
        // The twenty-two core types each get their own formatter class from CreateFormatter. Every
        // type listed in this method has a matching branch there. Adding a type takes both a
        // registration here and a branch there, or the factory returns null for it.
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.BlobResponse>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.CommandOnObj>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.CommandRunResult>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.CompiledPlugin>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.CompiledPluginSet>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.CreateProjectResult>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.CreateUserResult>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.CreatedUser>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.LiveQuery>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.LiveQueryResult>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.MembershipResult>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.ModelDocuments>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.ModelExportResult>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.ModelSaveResult>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.NetworkObjContainer>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.OpenProjectResult>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.OpenRequest>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.Person>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.PersonResult>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.PluginFile>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.PluginTextFile>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.Register<global::Torridor.Core.SaveResult>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);

        // These fifteen entries use RegisterHarvested rather than Register. They cover the arrays,
        // nullables, enums and the dictionary that appear as member types of the core types, and
        // CreateFormatter serves all of them with library formatters.
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::System.Collections.Generic.Dictionary<global::System.Guid, global::Torridor.Data.DatabaseLayer.FieldLevel[]>>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::System.Guid[]>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Core.CommandOutcome>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Core.CompiledPlugin[]>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::System.Nullable<global::Torridor.Core.CreatedUser>>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Core.LiveQueryResult[]>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Core.LiveQuery[]>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::System.Nullable<global::Torridor.Core.Person>>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Core.PluginTextFile[]>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Data.DatabaseLayer.AccessLevel>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Data.DatabaseLayer.AccessLevel[]>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Data.DatabaseLayer.FieldLevel[]>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::System.Nullable<global::Torridor.Data.Localization.Text>>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<global::Torridor.Data.ValidationError[]>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
        global::MessagePack.SourceGeneratedFormatterFactory.Instance.RegisterHarvested<string[]>(global::MessagePack.Generated.GeneratedMessagePackFormatterFactory.Instance);
    }
}

/// <summary>
/// Builds formatters on request for the types registered above. It keeps no state, so one shared
/// instance serves every registration.
/// </summary>
internal sealed class GeneratedMessagePackFormatterFactory : global::MessagePack.MessagePackFormatterFactory
{
    /// <summary>
    /// The constructor is private so Instance is the only instance, and that instance is the one
    /// passed to every registration.
    /// </summary>
    private GeneratedMessagePackFormatterFactory()
    {
    }

    /// <summary>
    /// A single object shared by all the Register and RegisterHarvested calls above.
    /// </summary>
    public static readonly GeneratedMessagePackFormatterFactory Instance = new GeneratedMessagePackFormatterFactory();

    /// <summary>
    /// Compares the requested type against each known type in turn and returns a new formatter
    /// built for the caller's buffer types. No instance is cached, so two calls for the same type
    /// give two separate objects. For example, a request for CompiledPlugin[] skips the core-type
    /// branches and returns an ArrayFormatter over CompiledPlugin.
    /// </summary>
    public override object? CreateFormatter<TWriteBuffer, TReadBuffer>(global::System.Type type)
    {
        if (type == typeof(global::Torridor.Core.BlobResponse))
        {
            return new global::MessagePack.Generated.Torridor_Core_BlobResponseFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.CommandOnObj))
        {
            return new global::MessagePack.Generated.Torridor_Core_CommandOnObjFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.CommandRunResult))
        {
            return new global::MessagePack.Generated.Torridor_Core_CommandRunResultFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.CompiledPlugin))
        {
            return new global::MessagePack.Generated.Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.CompiledPluginSet))
        {
            return new global::MessagePack.Generated.Torridor_Core_CompiledPluginSetFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.CreateProjectResult))
        {
            return new global::MessagePack.Generated.Torridor_Core_CreateProjectResultFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.CreateUserResult))
        {
            return new global::MessagePack.Generated.Torridor_Core_CreateUserResultFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.CreatedUser))
        {
            return new global::MessagePack.Generated.Torridor_Core_CreatedUserFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.LiveQuery))
        {
            return new global::MessagePack.Generated.Torridor_Core_LiveQueryFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.LiveQueryResult))
        {
            return new global::MessagePack.Generated.Torridor_Core_LiveQueryResultFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.MembershipResult))
        {
            return new global::MessagePack.Generated.Torridor_Core_MembershipResultFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.ModelDocuments))
        {
            return new global::MessagePack.Generated.Torridor_Core_ModelDocumentsFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.ModelExportResult))
        {
            return new global::MessagePack.Generated.Torridor_Core_ModelExportResultFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.ModelSaveResult))
        {
            return new global::MessagePack.Generated.Torridor_Core_ModelSaveResultFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.NetworkObjContainer))
        {
            return new global::MessagePack.Generated.Torridor_Core_NetworkObjContainerFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.OpenProjectResult))
        {
            return new global::MessagePack.Generated.Torridor_Core_OpenProjectResultFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.OpenRequest))
        {
            return new global::MessagePack.Generated.Torridor_Core_OpenRequestFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.Person))
        {
            return new global::MessagePack.Generated.Torridor_Core_PersonFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.PersonResult))
        {
            return new global::MessagePack.Generated.Torridor_Core_PersonResultFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.PluginFile))
        {
            return new global::MessagePack.Generated.Torridor_Core_PluginFileFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.PluginTextFile))
        {
            return new global::MessagePack.Generated.Torridor_Core_PluginTextFileFormatter<TWriteBuffer, TReadBuffer>();
        }
        if (type == typeof(global::Torridor.Core.SaveResult))
        {
            return new global::MessagePack.Generated.Torridor_Core_SaveResultFormatter<TWriteBuffer, TReadBuffer>();
        }

        // The dictionary maps Guid keys to FieldLevel arrays. The value side is handled through
        // the FieldLevel[] entry further down.
        if (type == typeof(global::System.Collections.Generic.Dictionary<global::System.Guid, global::Torridor.Data.DatabaseLayer.FieldLevel[]>))
        {
            return new global::MessagePack.Formatters.DictionaryFormatter<TWriteBuffer, TReadBuffer, global::System.Guid, global::Torridor.Data.DatabaseLayer.FieldLevel[]>(null);
        }
        if (type == typeof(global::System.Guid[]))
        {
            return new global::MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        }
        // CommandOutcome goes through the Int32-width enum formatter. AccessLevel below uses
        // byte-width formatters for both the single value and the array.
        if (type == typeof(global::Torridor.Core.CommandOutcome))
        {
            return new global::MessagePack.Formatters.EnumInt32Formatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CommandOutcome>();
        }
        if (type == typeof(global::Torridor.Core.CompiledPlugin[]))
        {
            return new global::MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CompiledPlugin>();
        }
        // Nullable wrappers of CreatedUser, Person and Text each get a NullableFormatter over the
        // inner type. The wrapped types must be value types, because System.Nullable requires it.
        if (type == typeof(global::System.Nullable<global::Torridor.Core.CreatedUser>))
        {
            return new global::MessagePack.Formatters.NullableFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CreatedUser>();
        }
        if (type == typeof(global::Torridor.Core.LiveQueryResult[]))
        {
            return new global::MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.LiveQueryResult>();
        }
        if (type == typeof(global::Torridor.Core.LiveQuery[]))
        {
            return new global::MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.LiveQuery>();
        }
        if (type == typeof(global::System.Nullable<global::Torridor.Core.Person>))
        {
            return new global::MessagePack.Formatters.NullableFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.Person>();
        }
        if (type == typeof(global::Torridor.Core.PluginTextFile[]))
        {
            return new global::MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.PluginTextFile>();
        }
        if (type == typeof(global::Torridor.Data.DatabaseLayer.AccessLevel))
        {
            return new global::MessagePack.Formatters.EnumByteFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.AccessLevel>();
        }
        if (type == typeof(global::Torridor.Data.DatabaseLayer.AccessLevel[]))
        {
            // AccessLevel arrays use the enum-specific array formatter with byte as its second
            // type argument, not the general ArrayFormatter used for the other arrays.
            return new global::MessagePack.Formatters.EnumArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.AccessLevel, byte>();
        }
        if (type == typeof(global::Torridor.Data.DatabaseLayer.FieldLevel[]))
        {
            return new global::MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.FieldLevel>();
        }
        if (type == typeof(global::System.Nullable<global::Torridor.Data.Localization.Text>))
        {
            return new global::MessagePack.Formatters.NullableFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Localization.Text>();
        }
        if (type == typeof(global::Torridor.Data.ValidationError[]))
        {
            return new global::MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.ValidationError>();
        }
        if (type == typeof(string[]))
        {
            return new global::MessagePack.Formatters.ArrayFormatter<TWriteBuffer, TReadBuffer, string>();
        }
        // Any type not matched above falls through to null.
        return null;
    }

    /// <summary>
    /// This overload takes runtime Type values for the buffers and the value, and returns null for
    /// every input. Only the generic overload above ever yields a formatter from this factory.
    /// </summary>
    public override object? CreateFormatter(global::System.Type writeBufferType, global::System.Type readBufferType, global::System.Type valueType)
    {
        return null;
    }
}

/// <summary>
/// Writes a CompiledPlugin as a seven-slot MessagePack array and reads it back by slot index. The
/// slots are Key, Imports, SharedImage, ClientImage, ServerImage, TextFiles and GuideFiles, in that
/// order. Serialize and Deserialize must agree on this order, and payloads written earlier only
/// stay readable if it is kept.
/// </summary>
internal sealed class Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CompiledPlugin> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
{

    /// <summary>
    /// The member formatters are left unset until Initialize runs. Calling Serialize or Deserialize
    /// before that dereferences null fields.
    /// </summary>
    private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Key;
    private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, string[]> f_Imports;
    /// <summary>
    /// The three image members share the byte[] type but each gets its own field. Each field is
    /// filled by a separate resolver call, so each member can be swapped independently.
    /// </summary>
    private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]> f_SharedImage;
    private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]> f_ClientImage;
    private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]> f_ServerImage;
    private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.PluginTextFile[]> f_TextFiles;
    private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.PluginTextFile[]> f_GuideFiles;

    /// <summary>
    /// Copied from the resolver at Initialize. When true, a null member throws during both writing
    /// and reading; when false, nulls pass through to the member formatters.
    /// </summary>
    private bool validateNull;

    /// <summary>
    /// Must run once before use. It asks the resolver for the formatter of each member's type, one
    /// call per member.
    /// </summary>
    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Key = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Imports = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string[]>();
        f_SharedImage = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]>();
        f_ClientImage = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]>();
        f_ServerImage = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]>();
        f_TextFiles = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.PluginTextFile[]>();
        f_GuideFiles = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.PluginTextFile[]>();
        // The flag is read once here, so a later change on the resolver does not reach a formatter
        // that is already initialized.
        this.validateNull = resolver.ValidateNullableAnnotations;
    }

    /// <summary>
    /// Writes the seven-element header first, then each member in slot order. The array length is
    /// fixed even when some members are null.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.CompiledPlugin value)
    {
        // Enter here is paired with the Exit at the end of the method. Nested member formatters
        // receive the same state by ref.
        state.Enter();
        // Reserves at least one byte in the buffer and writes the fixarray header for seven
        // elements into it. The buffer then advances by the byte count the primitive returns.
        buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 7));
    var v_Key = value.Key;
        // The null check happens before the member is written. If it throws, the header and any
        // earlier members are already in the buffer.
        if (v_Key == null && this.validateNull)
        {
            Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("Key");
        }
        // When the resolved Key formatter is the library's StringFormatter, the string is written
        // straight to the buffer. A custom string formatter from the resolver is still honoured
        // through the else branch.
        if (f_Key is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
        {
            buffer.WriteString(v_Key);
        }
        else
        {
            f_Key.Serialize(ref buffer, ref state, v_Key);
        }
        // Each remaining member follows the same three steps: read the property, check it against
        // validateNull, then hand it to its own formatter.
        var v_Imports = value.Imports;
        if (v_Imports == null && this.validateNull)
        {
            Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("Imports");
        }
        f_Imports.Serialize(ref buffer, ref state, v_Imports);

        var v_SharedImage = value.SharedImage;
        if (v_SharedImage == null && this.validateNull)
        {
            Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("SharedImage");
        }
        f_SharedImage.Serialize(ref buffer, ref state, v_SharedImage);

        var v_ClientImage = value.ClientImage;
        if (v_ClientImage == null && this.validateNull)
        {
            Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("ClientImage");
        }
        f_ClientImage.Serialize(ref buffer, ref state, v_ClientImage);

        var v_ServerImage = value.ServerImage;
        if (v_ServerImage == null && this.validateNull)
        {
            Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("ServerImage");
        }
        f_ServerImage.Serialize(ref buffer, ref state, v_ServerImage);

        var v_TextFiles = value.TextFiles;
        if (v_TextFiles == null && this.validateNull)
        {
            Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("TextFiles");
        }
        f_TextFiles.Serialize(ref buffer, ref state, v_TextFiles);

        var v_GuideFiles = value.GuideFiles;
        if (v_GuideFiles == null && this.validateNull)
        {
            Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("GuideFiles");
        }
        f_GuideFiles.Serialize(ref buffer, ref state, v_GuideFiles);

        state.Exit();
    }

    /// <summary>
    /// Reads an array of any length and assigns slots by position. With a nine-element payload,
    /// slots 7 and 8 are skipped. With a three-element payload, only Key, Imports and SharedImage
    /// are set, and the other four members keep whatever value held on entry.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.CompiledPlugin value)
    {
        // A nil in place of the whole object is rejected. It cannot stand for a missing
        // CompiledPlugin.
        if (buffer.TryReadNil())
        {
            throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.CompiledPlugin'.");
        }
        // Works on a local copy that starts from the incoming value. The caller's variable is
        // assigned only after every slot has been read, so an exception partway leaves it
        // untouched for a value type.
        var output = value;
        state.Enter();
        // The header count decides how many loop passes run. It is not checked against seven.
        int readSize = buffer.ReadArrayHeader(ref state);
        for (int i = 0; i < readSize; i++)
        {
            // Slot index i selects the member to fill. Each case consumes exactly one element from
            // the buffer, which keeps later slots aligned.
            switch (i)
            {
                    case 0:
                        {
                            string element;
                            // This mirrors the write-side fast path: with the library
                            // StringFormatter the string is read directly, otherwise the resolved
                            // formatter fills it.
                            if (f_Key is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
                            {
                                element = buffer.ReadString();
                                if (this.validateNull && element == null)
                                {
                                    Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("Key");
                                }
                                output.Key = element;
                            }
                            else
                            {
                                // The current member value is passed by ref, so the member
                                // formatter can read or replace it. The result is checked for null
                                // and then stored back.
                                var before = output.Key;
                                f_Key.Deserialize(ref buffer, ref state, ref before);
                                if (this.validateNull && before == null)
                                {
                                    Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("Key");
                                }
                                output.Key = before;
                            }

                        }
                        break;
                    case 1:
                        {
                            var before = output.Imports;
                            f_Imports.Deserialize(ref buffer, ref state, ref before);
                            if (this.validateNull && before == null)
                            {
                                Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("Imports");
                            }
                            output.Imports = before;

                        }
                        break;
                    case 2:
                        {
                            var before = output.SharedImage;
                            f_SharedImage.Deserialize(ref buffer, ref state, ref before);
                            if (this.validateNull && before == null)
                            {
                                Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("SharedImage");
                            }
                            output.SharedImage = before;

                        }
                        break;
                    case 3:
                        {
                            var before = output.ClientImage;
                            f_ClientImage.Deserialize(ref buffer, ref state, ref before);
                            if (this.validateNull && before == null)
                            {
                                Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("ClientImage");
                            }
                            output.ClientImage = before;

                        }
                        break;
                    case 4:
                        {
                            var before = output.ServerImage;
                            f_ServerImage.Deserialize(ref buffer, ref state, ref before);
                            if (this.validateNull && before == null)
                            {
                                Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("ServerImage");
                            }
                            output.ServerImage = before;

                        }
                        break;
                    case 5:
                        {
                            var before = output.TextFiles;
                            f_TextFiles.Deserialize(ref buffer, ref state, ref before);
                            if (this.validateNull && before == null)
                            {
                                Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("TextFiles");
                            }
                            output.TextFiles = before;

                        }
                        break;
                    case 6:
                        {
                            var before = output.GuideFiles;
                            f_GuideFiles.Deserialize(ref buffer, ref state, ref before);
                            if (this.validateNull && before == null)
                            {
                                Torridor_Core_CompiledPluginFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("GuideFiles");
                            }
                            output.GuideFiles = before;

                        }
                        break;
                // Slots past index 6 are consumed without being stored. This keeps the buffer
                // positioned correctly for whatever follows the array.
                default:
                    buffer.Skip();
                    break;
            }

        }

        // Exit balances the Enter above before the copy is written back to the caller.
        state.Exit();
        value = output;
    }

    /// <summary>
    /// Raised on read when validation is on and a member came back null. It is kept in a separate
    /// non-inlined method, so the message concatenation and the throw stay outside Deserialize's
    /// body.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ThrowNullValueForNonNullableMember(string member) => throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Core.CompiledPlugin' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");

    /// <summary>
    /// The write-side counterpart, raised before a null member is written when validation is on.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ThrowNullValueForNonNullableMemberOnSerialize(string member) => throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Core.CompiledPlugin' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
}

/// <summary>
/// Writes a CompiledPluginSet as a one-slot array holding its Plugins array, and reads it back by
/// position. It follows the same Initialize-then-use rule and validateNull handling as the
/// CompiledPlugin formatter.
/// </summary>
internal sealed class Torridor_Core_CompiledPluginSetFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CompiledPluginSet> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct
{

    /// <summary>
    /// Resolved as the CompiledPlugin[] formatter. The factory above supplies an ArrayFormatter for
    /// it, which presumably delegates each element to CompiledPlugin's own formatter.
    /// </summary>
    private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CompiledPlugin[]> f_Plugins;

    private bool validateNull;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Plugins = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Core.CompiledPlugin[]>();
        this.validateNull = resolver.ValidateNullableAnnotations;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Core.CompiledPluginSet value)
    {
        state.Enter();
        // The header always declares exactly one element, even when Plugins is null and validation
        // is off.
        buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 1));
    var v_Plugins = value.Plugins;
        if (v_Plugins == null && this.validateNull)
        {
            Torridor_Core_CompiledPluginSetFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMemberOnSerialize("Plugins");
        }
        // Null Plugins reaches the array formatter unchanged only when validateNull is false.
        // Otherwise the check above has already thrown.
        f_Plugins.Serialize(ref buffer, ref state, v_Plugins);

        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Core.CompiledPluginSet value)
    {
        // A nil in place of the whole set is rejected, just as for CompiledPlugin.
        if (buffer.TryReadNil())
        {
            throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Core.CompiledPluginSet'.");
        }
        var output = value;
        state.Enter();
        // Any element count is accepted. Zero leaves Plugins at its incoming value, and counts
        // above one skip the extra elements.
        int readSize = buffer.ReadArrayHeader(ref state);
        for (int i = 0; i < readSize; i++)
        {
            switch (i)
            {
                    // Slot 0 is the only known slot, and the value read there replaces
                    // output.Plugins after the null check.
                    case 0:
                        {
                            var before = output.Plugins;
                            f_Plugins.Deserialize(ref buffer, ref state, ref before);
                            if (this.validateNull && before == null)
                            {
                                Torridor_Core_CompiledPluginSetFormatter<TWriteBuffer, TReadBuffer>.ThrowNullValueForNonNullableMember("Plugins");
                            }
                            output.Plugins = before;

                        }
                        break;
                // Unknown trailing slots are skipped so the reader stays aligned with the data
                // that follows.
                default:
                    buffer.Skip();
                    break;
            }

        }

        state.Exit();
        // The caller receives the result only after the whole array has been consumed and Exit has
        // run.
        value = output;
    }

    /// <summary>
    /// Read-side null error for this type, kept out of line in the same way as the CompiledPlugin
    /// helpers.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ThrowNullValueForNonNullableMember(string member) => throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Core.CompiledPluginSet' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");

    /// <summary>
    /// Write-side null error for this type, raised before Plugins is written.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ThrowNullValueForNonNullableMemberOnSerialize(string member) => throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Core.CompiledPluginSet' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
}

#pragma warning restore CS0108, CS0162, CS0219, CS0618, CS1591
