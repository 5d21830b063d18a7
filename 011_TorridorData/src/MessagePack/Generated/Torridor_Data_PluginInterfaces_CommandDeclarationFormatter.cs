/*
 * Writes a CommandDeclaration as a six-element MessagePack array of Key, Name, Icon, BoundType,
 * Input and Restricted, in that order, and reads it back by position into a new instance.
 * Initialize resolves one formatter per member and must run before use. A null declaration is
 * written as nil, and a nil reads back as null. Members outside these six are never read from the
 * data; they keep what the type itself gives a new instance.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// CommandDeclaration is written as a six-element array of its keyed members; BuiltIn is never written.
/// </summary>
internal sealed class Torridor_Data_PluginInterfaces_CommandDeclarationFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.PluginInterfaces.CommandDeclaration?> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Key = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Name = null!;
    /// <summary>
    /// Icon is the only member resolved as a nullable string, so a null Icon is expected on both
    /// write and read.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string?> f_Icon = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_BoundType = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_Input = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, bool> f_Restricted = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Key = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Name = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Icon = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string?>();
        f_BoundType = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_Input = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_Restricted = resolver.GetFormatter<TWriteBuffer, TReadBuffer, bool>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.PluginInterfaces.CommandDeclaration? value)
    {
        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }

        state.Enter();
        // Six elements give the one-byte header 0x96. Changing the count or the order of the
        // writes below changes the layout that Deserialize reads by position.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 6));
        f_Key.Serialize(ref buffer, ref state, value.Key);
        f_Name.Serialize(ref buffer, ref state, value.Name);
        f_Icon.Serialize(ref buffer, ref state, value.Icon);
        f_BoundType.Serialize(ref buffer, ref state, value.BoundType);
        f_Input.Serialize(ref buffer, ref state, value.Input);
        f_Restricted.Serialize(ref buffer, ref state, value.Restricted);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.PluginInterfaces.CommandDeclaration? value)
    {
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer))
        {
            value = null;
            return;
        }

        string __Key__ = default!;
        string __Name__ = default!;
        string? __Icon__ = default!;
        // Absent elements leave BoundType and Input as Guid.Empty and Restricted false.
        global::System.Guid __BoundType__ = default!;
        global::System.Guid __Input__ = default!;
        bool __Restricted__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // Example: an array of seven elements fills all six members and skips the seventh, while
        // an array of three fills only Key, Name and Icon.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_Key.Deserialize(ref buffer, ref state, ref __Key__);
                    continue;
                case 1:
                    f_Name.Deserialize(ref buffer, ref state, ref __Name__);
                    continue;
                case 2:
                    f_Icon.Deserialize(ref buffer, ref state, ref __Icon__);
                    continue;
                case 3:
                    f_BoundType.Deserialize(ref buffer, ref state, ref __BoundType__);
                    continue;
                case 4:
                    f_Input.Deserialize(ref buffer, ref state, ref __Input__);
                    continue;
                case 5:
                    f_Restricted.Deserialize(ref buffer, ref state, ref __Restricted__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The object initializer sets just these six members. Any other member is left as the
        // type's constructor and initializers set it.
        value = new global::Torridor.Data.PluginInterfaces.CommandDeclaration { Key = __Key__, Name = __Name__, Icon = __Icon__, BoundType = __BoundType__, Input = __Input__, Restricted = __Restricted__ };
    }
}
