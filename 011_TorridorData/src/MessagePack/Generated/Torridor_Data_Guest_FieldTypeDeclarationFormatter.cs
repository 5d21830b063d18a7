/*
 * Writes a FieldTypeDeclaration as a MessagePack array whose members are identified by position
 * rather than by name: Key, Name, Icon, SizeInBytes, SupportsSorting, then Description. It reads
 * such an array back into a new instance. Initialize resolves one element formatter per member and
 * must run before Serialize or Deserialize, because the fields stay null until then. A null
 * instance is written as nil, and a nil reads back as null. Reading goes by position, so elements
 * past the sixth are skipped and a shorter array leaves the remaining members at their defaults.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// FieldTypeDeclaration is written as a six-element array of its keyed members, in key order.
/// </summary>
internal sealed class Torridor_Data_Guest_FieldTypeDeclarationFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Guest.FieldTypeDeclaration?> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// One formatter per member, in element order. The four string members each hold their own
    /// resolved formatter even though they share a type.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Key = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Name = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Icon = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, int> f_SizeInBytes = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, bool> f_SupportsSorting = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Description = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_Key = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Name = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Icon = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_SizeInBytes = resolver.GetFormatter<TWriteBuffer, TReadBuffer, int>();
        f_SupportsSorting = resolver.GetFormatter<TWriteBuffer, TReadBuffer, bool>();
        f_Description = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.Guest.FieldTypeDeclaration? value)
    {
        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }

        state.Enter();
        // Six elements fit a MessagePack fixarray header, a single byte (0x90 | 6, that is 0x96).
        // So one byte is requested from the buffer, and the buffer is then advanced by the count
        // the call returns.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 6));
        // The order of these writes fixes each member's position. The case numbers in Deserialize
        // must follow the same order, or members land in the wrong slots.
        f_Key.Serialize(ref buffer, ref state, value.Key);
        f_Name.Serialize(ref buffer, ref state, value.Name);
        f_Icon.Serialize(ref buffer, ref state, value.Icon);
        f_SizeInBytes.Serialize(ref buffer, ref state, value.SizeInBytes);
        f_SupportsSorting.Serialize(ref buffer, ref state, value.SupportsSorting);
        f_Description.Serialize(ref buffer, ref state, value.Description);
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.Guest.FieldTypeDeclaration? value)
    {
        // A nil in place of the array yields a null declaration instead of an exception, matching
        // the nil that Serialize writes for null.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer))
        {
            value = null;
            return;
        }

        // The locals start at their defaults, so a member whose element is absent ends as null, 0
        // or false.
        string __Key__ = default!;
        string __Name__ = default!;
        string __Icon__ = default!;
        int __SizeInBytes__ = default!;
        bool __SupportsSorting__ = default!;
        string __Description__ = default!;

        state.Enter();
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
        // Example: an array of eight elements fills all six members and skips elements 6 and 7. An
        // array of four leaves SupportsSorting false and Description null.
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
                    f_SizeInBytes.Deserialize(ref buffer, ref state, ref __SizeInBytes__);
                    continue;
                case 4:
                    f_SupportsSorting.Deserialize(ref buffer, ref state, ref __SupportsSorting__);
                    continue;
                case 5:
                    f_Description.Deserialize(ref buffer, ref state, ref __Description__);
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        value = new global::Torridor.Data.Guest.FieldTypeDeclaration { Key = __Key__, Name = __Name__, Icon = __Icon__, SizeInBytes = __SizeInBytes__, SupportsSorting = __SupportsSorting__, Description = __Description__ };
    }
}
