/*
 * Converts a WidgetDeclaration to and from a MessagePack array in which positions 0 to 12 follow
 * the member order Key through DataSchema. Initialize must run first. It asks the resolver for one
 * formatter per member and stores each in a field. Serialize and Deserialize then pass every
 * member to its stored formatter. Serialize writes nil for a null reference; otherwise it writes a
 * one-byte array header followed by the thirteen members. Deserialize reads the members back by
 * position into locals and builds a new object only after the whole array has been consumed.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable SA1403

namespace MessagePack.Generated;

/// <summary>
/// WidgetDeclaration is written as a thirteen-element array of its keyed members, in key order.
/// </summary>
internal sealed class Torridor_Data_PluginInterfaces_WidgetDeclarationFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.PluginInterfaces.WidgetDeclaration?> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// Each field holds the formatter for one member and stays null until Initialize assigns it.
    /// Serializing a non-null value before Initialize fails with a NullReferenceException at the
    /// first member. Deserializing any non-nil input before Initialize fails the same way.
    /// </summary>
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Key = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Name = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_Id = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string?> f_Icon = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Model.WidgetContext> f_Context = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, int> f_Width = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, int> f_Height = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string[]> f_SupportedFieldTypes = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Model.ReferenceSupport[]> f_SupportedReferenceTypes = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string[]> f_AppliesTo = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, bool> f_Growable = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, bool> f_DrawsOwnLabel = null!;
    private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string?> f_DataSchema = null!;

    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        // Key and Name both resolve the string formatter, but each gets its own field. That keeps
        // one field per member, so the calls in Serialize and Deserialize line up with positions
        // one to one.
        f_Key = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Name = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
        f_Id = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_Icon = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string?>();
        f_Context = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Model.WidgetContext>();
        f_Width = resolver.GetFormatter<TWriteBuffer, TReadBuffer, int>();
        f_Height = resolver.GetFormatter<TWriteBuffer, TReadBuffer, int>();
        f_SupportedFieldTypes = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string[]>();
        f_SupportedReferenceTypes = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Model.ReferenceSupport[]>();
        f_AppliesTo = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string[]>();
        f_Growable = resolver.GetFormatter<TWriteBuffer, TReadBuffer, bool>();
        f_DrawsOwnLabel = resolver.GetFormatter<TWriteBuffer, TReadBuffer, bool>();
        f_DataSchema = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string?>();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.PluginInterfaces.WidgetDeclaration? value)
    {
        // A null declaration becomes a single nil token. The method returns before state.Enter, so
        // a null value never opens a state scope or touches any member formatter.
        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }

        state.Enter();
        // The header uses the one-byte MessagePack fixarray form, which only covers counts 0 to
        // 15. For 13 it is 0x90 | 13 = 0x9D. GetReference asks the buffer for a one-byte slot, and
        // Advance moves past however many bytes the header write reports.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 13));
        // The order of these calls defines the positions that Deserialize expects. Reordering them
        // without reordering its switch cases would load values into the wrong members.
        f_Key.Serialize(ref buffer, ref state, value.Key);
        f_Name.Serialize(ref buffer, ref state, value.Name);
        f_Id.Serialize(ref buffer, ref state, value.Id);
        f_Icon.Serialize(ref buffer, ref state, value.Icon);
        f_Context.Serialize(ref buffer, ref state, value.Context);
        f_Width.Serialize(ref buffer, ref state, value.Width);
        f_Height.Serialize(ref buffer, ref state, value.Height);
        f_SupportedFieldTypes.Serialize(ref buffer, ref state, value.SupportedFieldTypes);
        f_SupportedReferenceTypes.Serialize(ref buffer, ref state, value.SupportedReferenceTypes);
        f_AppliesTo.Serialize(ref buffer, ref state, value.AppliesTo);
        f_Growable.Serialize(ref buffer, ref state, value.Growable);
        f_DrawsOwnLabel.Serialize(ref buffer, ref state, value.DrawsOwnLabel);
        f_DataSchema.Serialize(ref buffer, ref state, value.DataSchema);
        // Exit is reached only if every member formatter returns normally. An exception from any
        // member leaves the Enter unmatched.
        state.Exit();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.PluginInterfaces.WidgetDeclaration? value)
    {
        // A nil token yields a null declaration. Any other token must be an array header for the
        // read below.
        if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer))
        {
            value = null;
            return;
        }

        // The locals start at their type defaults: null for strings and arrays, Guid.Empty, 0 and
        // false. A shorter array leaves the missing trailing members at these values.
        string __Key__ = default!;
        string __Name__ = default!;
        global::System.Guid __Id__ = default!;
        string? __Icon__ = default!;
        global::Torridor.Data.Model.WidgetContext __Context__ = default!;
        int __Width__ = default!;
        int __Height__ = default!;
        string[] __SupportedFieldTypes__ = default!;
        global::Torridor.Data.Model.ReferenceSupport[] __SupportedReferenceTypes__ = default!;
        string[] __AppliesTo__ = default!;
        bool __Growable__ = default!;
        bool __DrawsOwnLabel__ = default!;
        string? __DataSchema__ = default!;

        state.Enter();
        // length is the element count found in the stream, not 13. For example, a 10-element array
        // fills positions 0 to 9 and leaves Growable, DrawsOwnLabel and DataSchema at their
        // defaults.
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);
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
                    f_Id.Deserialize(ref buffer, ref state, ref __Id__);
                    continue;
                case 3:
                    f_Icon.Deserialize(ref buffer, ref state, ref __Icon__);
                    continue;
                case 4:
                    f_Context.Deserialize(ref buffer, ref state, ref __Context__);
                    continue;
                case 5:
                    f_Width.Deserialize(ref buffer, ref state, ref __Width__);
                    continue;
                case 6:
                    f_Height.Deserialize(ref buffer, ref state, ref __Height__);
                    continue;
                case 7:
                    f_SupportedFieldTypes.Deserialize(ref buffer, ref state, ref __SupportedFieldTypes__);
                    continue;
                case 8:
                    f_SupportedReferenceTypes.Deserialize(ref buffer, ref state, ref __SupportedReferenceTypes__);
                    continue;
                case 9:
                    f_AppliesTo.Deserialize(ref buffer, ref state, ref __AppliesTo__);
                    continue;
                case 10:
                    f_Growable.Deserialize(ref buffer, ref state, ref __Growable__);
                    continue;
                case 11:
                    f_DrawsOwnLabel.Deserialize(ref buffer, ref state, ref __DrawsOwnLabel__);
                    continue;
                case 12:
                    f_DataSchema.Deserialize(ref buffer, ref state, ref __DataSchema__);
                    continue;
                // Each position past 12 is skipped one value at a time, so a longer array still
                // reads. For example, length 15 skips positions 13 and 14 and keeps the first
                // thirteen.
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        state.Exit();
        // The object is built only after the loop, with every member set from a local. A member
        // absent from the stream is therefore assigned its default, which replaces any initializer
        // value declared on WidgetDeclaration.
        value = new global::Torridor.Data.PluginInterfaces.WidgetDeclaration { Key = __Key__, Name = __Name__, Id = __Id__, Icon = __Icon__, Context = __Context__, Width = __Width__, Height = __Height__, SupportedFieldTypes = __SupportedFieldTypes__, SupportedReferenceTypes = __SupportedReferenceTypes__, AppliesTo = __AppliesTo__, Growable = __Growable__, DrawsOwnLabel = __DrawsOwnLabel__, DataSchema = __DataSchema__ };
    }
}
