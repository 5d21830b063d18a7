/*
 * Converts criterion objects and guest tenant input objects to and from MessagePack, with one
 * formatter class per type. Each formatter writes its object either as nil or as a positional
 * array. Initialize runs first and caches the member formatters and the validation flags, which
 * Serialize and Deserialize then read. Serialize writes an array header giving the member count,
 * then each member in a fixed order. Deserialize reads that header, sends each index to the
 * matching member and skips any index it does not know. Criterion types are filled into the
 * caller's instance when one is passed, while the tenant types are built as new instances from
 * locals after the read loop.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;

#pragma warning disable CS0105

using System.Runtime.CompilerServices;

using global::Torridor.Data;
using global::Torridor.Data.Guest;

namespace MessagePack.Generated
{
    using global::Torridor.Data.DatabaseLayer;

    /// <summary>
    /// Formatter for a type with no serialized members, so the payload is either nil or an empty
    /// array.
    /// </summary>
    internal sealed class Torridor_Data_DatabaseLayer_CurrentUserCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CurrentUserCriterion>
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
        /// <summary>
        /// Left empty because there are no member formatters or flags to look up.
        /// </summary>
        public void Initialize(MessagePackFormatterResolver resolver)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(
            ref TWriteBuffer buffer,
            ref global::SerializerFoundation.SerializeState state,
            global::Torridor.Data.DatabaseLayer.CurrentUserCriterion value)
        {
            // A null reference becomes a single nil token with no array header, so Deserialize
            // must test for nil before it reads a header.
            if (value == null)
            {
                global::SerializerFoundation.WriteBufferExtensions.WriteNil<TWriteBuffer>(ref buffer);
                return;
            }

            // Enter and Exit bracket the object's contents on the shared state and stay paired
            // even when the array is empty.
            state.Enter();
            // With zero members, the wire form only tells a present object apart from nil.
            global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader<TWriteBuffer>(ref buffer, 0);
            state.Exit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deserialize(
            ref TReadBuffer buffer,
            ref global::SerializerFoundation.DeserializeState state,
            ref global::Torridor.Data.DatabaseLayer.CurrentUserCriterion value)
        {
            // A nil token yields null and discards any instance the caller passed in.
            if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                value = null;
                return;
            }

            // Reuses the caller's instance if one was given, otherwise creates a new one, so a
            // non-null input always comes back as the same reference.
            global::Torridor.Data.DatabaseLayer.CurrentUserCriterion result = value ?? new global::Torridor.Data.DatabaseLayer.CurrentUserCriterion();
            state.Enter();
            int length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
            // Every element is skipped, so a payload holding extra entries, for example an array
            // of 2, still reads without error and leaves the object unchanged.
            for (int i = 0; i < length; i++)
            {
                global::SerializerFoundation.ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
            }

            state.Exit();
            value = result;
        }
    }

    /// <summary>
    /// Formatter that writes TypeCriterion as a one-element array holding its TypId Guid.
    /// </summary>
    internal sealed class Torridor_Data_DatabaseLayer_TypeCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.TypeCriterion>
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
        /// <summary>
        /// Guid formatter cached by Initialize. It stays null until that call, so Serialize and
        /// Deserialize depend on Initialize having run first.
        /// </summary>
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_TypId;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            f_TypId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(
            ref TWriteBuffer buffer,
            ref global::SerializerFoundation.SerializeState state,
            global::Torridor.Data.DatabaseLayer.TypeCriterion value)
        {
            if (value == null)
            {
                global::SerializerFoundation.WriteBufferExtensions.WriteNil<TWriteBuffer>(ref buffer);
                return;
            }

            state.Enter();
            // The count 1 must equal the number of member writes that follow, or a reader would
            // take the following bytes as part of this array.
            global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader<TWriteBuffer>(ref buffer, 1);
            f_TypId.Serialize(ref buffer, ref state, value.TypId);
            state.Exit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deserialize(
            ref TReadBuffer buffer,
            ref global::SerializerFoundation.DeserializeState state,
            ref global::Torridor.Data.DatabaseLayer.TypeCriterion value)
        {
            if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                value = null;
                return;
            }

            global::Torridor.Data.DatabaseLayer.TypeCriterion result = value ?? new global::Torridor.Data.DatabaseLayer.TypeCriterion();
            state.Enter();
            // The header length, not the member count, drives the loop. A length of 0 leaves TypId
            // at its current value, and a length of 3 reads TypId and skips two entries.
            int length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        // A property cannot be passed by ref, so the current value is copied into
                        // a local, handed to the formatter, then written back.
                        global::System.Guid __TypId__ = result.TypId;
                        f_TypId.Deserialize(ref buffer, ref state, ref __TypId__);
                        result.TypId = __TypId__;
                        break;
                    default:
                        global::SerializerFoundation.ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
                        break;
                }
            }

            state.Exit();
            value = result;
        }
    }
    /// <summary>
    /// Formatter that writes TargetsCriterion as a three-element array of FieldId, Targets and
    /// Match, at indexes 0, 1 and 2.
    /// </summary>
    internal sealed class Torridor_Data_DatabaseLayer_TargetsCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.TargetsCriterion>
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
        /// <summary>
        /// Member formatters filled in by Initialize, one per serialized member, each matched to
        /// that member's declared type.
        /// </summary>
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_FieldId;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]> f_Targets;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.TargetsCriterion.MatchType> f_Match;
        /// <summary>
        /// Taken from the resolver once in Initialize. When true, a null Targets array is rejected
        /// both on write and on read.
        /// </summary>
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            f_FieldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            f_Targets = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid[]>();
            f_Match = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.TargetsCriterion.MatchType>();
            validateNull = resolver.ValidateNullableAnnotations;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(
            ref TWriteBuffer buffer,
            ref global::SerializerFoundation.SerializeState state,
            global::Torridor.Data.DatabaseLayer.TargetsCriterion value)
        {
            if (value == null)
            {
                global::SerializerFoundation.WriteBufferExtensions.WriteNil<TWriteBuffer>(ref buffer);
                return;
            }

            state.Enter();
            // The header count 3 pairs with the three writes below. The case labels 0, 1 and 2 in
            // Deserialize must keep this same order, or members would be read into the wrong
            // properties.
            global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader<TWriteBuffer>(ref buffer, 3);
            f_FieldId.Serialize(ref buffer, ref state, value.FieldId);
            global::System.Guid[] __Targets__ = value.Targets;
            // This check runs after the header and FieldId are already in the buffer, so a throw
            // here leaves a partly written array behind.
            if (__Targets__ == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Targets");
            f_Targets.Serialize(ref buffer, ref state, __Targets__);
            f_Match.Serialize(ref buffer, ref state, value.Match);
            state.Exit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deserialize(
            ref TReadBuffer buffer,
            ref global::SerializerFoundation.DeserializeState state,
            ref global::Torridor.Data.DatabaseLayer.TargetsCriterion value)
        {
            if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                value = null;
                return;
            }

            global::Torridor.Data.DatabaseLayer.TargetsCriterion result = value ?? new global::Torridor.Data.DatabaseLayer.TargetsCriterion();
            state.Enter();
            // A payload shorter than 3 leaves the later members untouched. For example, a
            // two-element array keeps Match at whatever the instance held, which is the default
            // value for a newly created one.
            int length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        global::System.Guid __FieldId__ = result.FieldId;
                        f_FieldId.Deserialize(ref buffer, ref state, ref __FieldId__);
                        result.FieldId = __FieldId__;
                        break;
                    case 1:
                        // The existing array is handed to the formatter through a local and
                        // assigned back, the same copy pattern used for value members.
                        global::System.Guid[] __Targets__ = result.Targets;
                        f_Targets.Deserialize(ref buffer, ref state, ref __Targets__);
                        // Nil from the payload is rejected only when validation is on. With
                        // validation off, Targets may end up null.
                        if (validateNull && __Targets__ == null) ThrowNullValueForNonNullableMember("Targets");
                        result.Targets = __Targets__;
                        break;
                    case 2:
                        global::Torridor.Data.DatabaseLayer.TargetsCriterion.MatchType __Match__ = result.Match;
                        f_Match.Deserialize(ref buffer, ref state, ref __Match__);
                        result.Match = __Match__;
                        break;
                    default:
                        global::SerializerFoundation.ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
                        break;
                }
            }

            state.Exit();
            value = result;
        }
        /// <summary>
        /// Kept out of line so the throw path adds little code to Deserialize. The message names
        /// both the member and the owning type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.TargetsCriterion' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        /// <summary>
        /// The write-side counterpart, used when the object in memory holds a null where the member
        /// is declared non-nullable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.TargetsCriterion' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }
    /// <summary>
    /// Formatter that writes RepeatCriterion as a two-element array of FieldId and SearchCriterion.
    /// </summary>
    internal sealed class Torridor_Data_DatabaseLayer_RepeatCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.RepeatCriterion>
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_FieldId;
        /// <summary>
        /// Declared as the ISearchCriterion interface, so the concrete criterion written here is
        /// left to whatever formatter the resolver gives for that interface.
        /// </summary>
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ISearchCriterion> f_SearchCriterion;
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            f_FieldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
            f_SearchCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ISearchCriterion>();
            // When true, a null SearchCriterion is rejected on write and on read.
            validateNull = resolver.ValidateNullableAnnotations;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(
            ref TWriteBuffer buffer,
            ref global::SerializerFoundation.SerializeState state,
            global::Torridor.Data.DatabaseLayer.RepeatCriterion value)
        {
            if (value == null)
            {
                global::SerializerFoundation.WriteBufferExtensions.WriteNil<TWriteBuffer>(ref buffer);
                return;
            }

            state.Enter();
            // The header count 2 pairs with the FieldId and SearchCriterion writes below, in that
            // order.
            global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader<TWriteBuffer>(ref buffer, 2);
            f_FieldId.Serialize(ref buffer, ref state, value.FieldId);
            global::Torridor.Data.DatabaseLayer.ISearchCriterion __SearchCriterion__ = value.SearchCriterion;
            if (__SearchCriterion__ == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("SearchCriterion");
            // The nested criterion is written inside this array and receives the same state by
            // ref, so its own bracketing sits between this object's Enter and Exit.
            f_SearchCriterion.Serialize(ref buffer, ref state, __SearchCriterion__);
            state.Exit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deserialize(
            ref TReadBuffer buffer,
            ref global::SerializerFoundation.DeserializeState state,
            ref global::Torridor.Data.DatabaseLayer.RepeatCriterion value)
        {
            if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                value = null;
                return;
            }

            global::Torridor.Data.DatabaseLayer.RepeatCriterion result = value ?? new global::Torridor.Data.DatabaseLayer.RepeatCriterion();
            state.Enter();
            // A one-element payload reads only FieldId and leaves SearchCriterion as the target
            // instance already held it, with no null check, because case 1 never runs.
            int length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
            for (int i = 0; i < length; i++)
            {
                switch (i)
                {
                    case 0:
                        global::System.Guid __FieldId__ = result.FieldId;
                        f_FieldId.Deserialize(ref buffer, ref state, ref __FieldId__);
                        result.FieldId = __FieldId__;
                        break;
                    case 1:
                        // The copy-in and copy-back lets the member formatter see, and possibly
                        // fill, the instance currently held by the property.
                        global::Torridor.Data.DatabaseLayer.ISearchCriterion __SearchCriterion__ = result.SearchCriterion;
                        f_SearchCriterion.Deserialize(ref buffer, ref state, ref __SearchCriterion__);
                        // This check runs only when index 1 is present in the payload.
                        if (validateNull && __SearchCriterion__ == null) ThrowNullValueForNonNullableMember("SearchCriterion");
                        result.SearchCriterion = __SearchCriterion__;
                        break;
                    default:
                        global::SerializerFoundation.ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
                        break;
                }
            }

            state.Exit();
            value = result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.RepeatCriterion' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.RepeatCriterion' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }
    /// <summary>
    /// Formatter that writes TenantInput as a two-element array of Plugins and ModelDocuments.
    /// </summary>
    internal sealed class Torridor_Data_Guest_TenantInputFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Guest.TenantInput>
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
        /// <summary>
        /// Formatter for the whole TenantPlugin array, obtained from the resolver by the array
        /// type.
        /// </summary>
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Guest.TenantPlugin[]> f_Plugins;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, string[]> f_ModelDocuments;
        /// <summary>
        /// When true, a null Plugins or ModelDocuments is rejected on write and on read.
        /// </summary>
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            f_Plugins = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Guest.TenantPlugin[]>();
            f_ModelDocuments = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string[]>();
            validateNull = resolver.ValidateNullableAnnotations;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(
            ref TWriteBuffer buffer,
            ref global::SerializerFoundation.SerializeState state,
            global::Torridor.Data.Guest.TenantInput value)
        {
            if (value == null)
            {
                global::SerializerFoundation.WriteBufferExtensions.WriteNil<TWriteBuffer>(ref buffer);
                return;
            }

            state.Enter();
            // The header count 2 pairs with the Plugins write and then the ModelDocuments write.
            global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader<TWriteBuffer>(ref buffer, 2);
            global::Torridor.Data.Guest.TenantPlugin[] __Plugins__ = value.Plugins;
            // Both members are checked just before their own write, so a null ModelDocuments
            // throws only after Plugins has already been written.
            if (__Plugins__ == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Plugins");
            f_Plugins.Serialize(ref buffer, ref state, __Plugins__);
            string[] __ModelDocuments__ = value.ModelDocuments;
            if (__ModelDocuments__ == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("ModelDocuments");
            f_ModelDocuments.Serialize(ref buffer, ref state, __ModelDocuments__);
            state.Exit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deserialize(
            ref TReadBuffer buffer,
            ref global::SerializerFoundation.DeserializeState state,
            ref global::Torridor.Data.Guest.TenantInput value)
        {
            if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                value = null;
                return;
            }

            // Members are read into locals that start as null, not into the caller's instance. The
            // object is created only after the loop finishes.
            global::Torridor.Data.Guest.TenantPlugin[] __Plugins__ = null;
            string[] __ModelDocuments__ = null;
            state.Enter();
            int __length__;
            {
                __length__ = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
                // For example, a one-element payload reads Plugins and leaves ModelDocuments null,
                // and no null check fires for it because case 1 never runs.
                for (int i = 0; i < __length__; i++)
                {
                    switch (i)
                    {
                        case 0:
                            // The local starts as null, so the Plugins formatter never receives an
                            // existing array to fill.
                            f_Plugins.Deserialize(ref buffer, ref state, ref __Plugins__);
                            if (validateNull && __Plugins__ == null) ThrowNullValueForNonNullableMember("Plugins");
                            break;
                        case 1:
                            f_ModelDocuments.Deserialize(ref buffer, ref state, ref __ModelDocuments__);
                            if (validateNull && __ModelDocuments__ == null) ThrowNullValueForNonNullableMember("ModelDocuments");
                            break;
                        default:
                            global::SerializerFoundation.ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
                            break;
                    }
                }

            }

            state.Exit();
            // A new instance replaces any value passed in, unlike the criterion formatters above,
            // which fill the existing instance.
            global::Torridor.Data.Guest.TenantInput __result__ = new global::Torridor.Data.Guest.TenantInput() { Plugins = __Plugins__, ModelDocuments = __ModelDocuments__, };
            value = __result__;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.Guest.TenantInput' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.Guest.TenantInput' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }
    /// <summary>
    /// Formatter that writes TenantPlugin as a two-element array of Key and Images, where Images is
    /// an array of byte arrays.
    /// </summary>
    internal sealed class Torridor_Data_Guest_TenantPluginFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Guest.TenantPlugin>
      where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct
      where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
    {
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Key;
        private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[][]> f_Images;
        /// <summary>
        /// Taken from the resolver. When true, a payload array with fewer than 1 element is
        /// rejected, because Key would be missing at index 0.
        /// </summary>
        private bool validateRequired;
        /// <summary>
        /// When true, a null Key or Images is rejected on write and on read.
        /// </summary>
        private bool validateNull;

        public void Initialize(MessagePackFormatterResolver resolver)
        {
            f_Key = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
            f_Images = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[][]>();
            validateRequired = resolver.ValidateRequiredMembers;
            validateNull = resolver.ValidateNullableAnnotations;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(
            ref TWriteBuffer buffer,
            ref global::SerializerFoundation.SerializeState state,
            global::Torridor.Data.Guest.TenantPlugin value)
        {
            if (value == null)
            {
                global::SerializerFoundation.WriteBufferExtensions.WriteNil<TWriteBuffer>(ref buffer);
                return;
            }

            state.Enter();
            global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader<TWriteBuffer>(ref buffer, 2);
            string __Key__ = value.Key;
            if (__Key__ == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Key");
            // When the cached formatter is the library's StringFormatter, the string is written
            // straight to the buffer without the interface call. Any other string formatter is
            // still used through the else branch.
            if ((object)f_Key is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
            {
                global::SerializerFoundation.WriteBufferExtensions.WriteString<TWriteBuffer>(ref buffer, __Key__);
            }
            else
            {
                f_Key.Serialize(ref buffer, ref state, __Key__);
            }

            // Images is checked and written after Key, matching case 1 in Deserialize.
            byte[][] __Images__ = value.Images;
            if (__Images__ == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Images");
            f_Images.Serialize(ref buffer, ref state, __Images__);
            state.Exit();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Deserialize(
            ref TReadBuffer buffer,
            ref global::SerializerFoundation.DeserializeState state,
            ref global::Torridor.Data.Guest.TenantPlugin value)
        {
            if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil<TReadBuffer>(ref buffer))
            {
                value = null;
                return;
            }

            string __Key__ = null;
            byte[][] __Images__ = null;
            state.Enter();
            // Kept in a variable that outlives the loop, because the required-member check after
            // the loop needs it.
            int __length__ = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader<TReadBuffer>(ref buffer, ref state);
            global::Torridor.Data.Guest.TenantPlugin __result__;
            for (int i = 0; i < __length__; i++)
            {
                switch (i)
                {
                    case 0:
                        // The read side uses the same StringFormatter test as Serialize, so both
                        // directions take the direct path or the formatter path together.
                        if ((object)f_Key is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
                        {
                            __Key__ = global::SerializerFoundation.ReadBufferExtensions.ReadString<TReadBuffer>(ref buffer);
                        }
                        else
                        {
                            f_Key.Deserialize(ref buffer, ref state, ref __Key__);
                        }

                        // Runs after either read path, so a nil Key fails the same way whichever
                        // path was taken.
                        if (validateNull && __Key__ == null) ThrowNullValueForNonNullableMember("Key");
                        break;
                    case 1:
                        // Images starts as null, so the formatter reads into a new value, not one
                        // carried over from the caller.
                        f_Images.Deserialize(ref buffer, ref state, ref __Images__);
                        if (validateNull && __Images__ == null) ThrowNullValueForNonNullableMember("Images");
                        break;
                    default:
                        global::SerializerFoundation.ReadBufferExtensions.Skip<TReadBuffer>(ref buffer);
                        break;
                }
            }

            // Checked after the loop, with length as the only input. A length of 0 throws. A
            // length of 1 passes with Images left null, because the Images null check sits inside
            // case 1.
            if (validateRequired && __length__ < 1) ThrowMissingRequiredMember(__length__);
            // Exit runs only once validation has passed, so a throw above leaves this object's
            // Enter unmatched on the state.
            state.Exit();
            // Both locals go into one object initializer. Any instance the caller passed in is
            // replaced.
            __result__ = new global::Torridor.Data.Guest.TenantPlugin() { Key = __Key__, Images = __Images__, };
            value = __result__;
        }
        /// <summary>
        /// Always names Key, the only member at an index below 1, which is the threshold checked in
        /// Deserialize.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowMissingRequiredMember(int count)
        {
            string key = "Key";
            throw new global::MessagePack.MessagePackSerializationException("Required member '" + key + "' of 'global::Torridor.Data.Guest.TenantPlugin' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
        }
        /// <summary>
        /// Raised from either read path when the payload holds nil for Key or Images while null
        /// validation is on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMember(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.Guest.TenantPlugin' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }

        /// <summary>
        /// Raised before the member is written, once the header and any earlier members are already
        /// in the buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
        {
            throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.Guest.TenantPlugin' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
        }
    }
}
