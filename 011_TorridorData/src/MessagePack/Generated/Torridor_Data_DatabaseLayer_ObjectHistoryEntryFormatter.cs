/*
 * Converts an ObjectHistoryEntry to and from a four-element MessagePack array of CommitId,
 * TimestampUtc, UserId and Events, in that order. Each element is handled by a formatter fetched
 * from the resolver in Initialize. Initialize must run first, because it also fixes whether
 * missing members and a null Events are reported. Nil maps to a null reference in both directions.
 * Deserialize reads the elements by position into locals and builds the entry with an object
 * initializer only after all reads and checks pass.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;
using Torridor.Data.DatabaseLayer;
using System;
using System.Buffers;
using MessagePack.Generated;

#pragma warning disable SA1403

namespace MessagePack.Generated;

internal sealed class Torridor_Data_DatabaseLayer_ObjectHistoryEntryFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// This and the other three formatter fields are null until Initialize assigns them from the
    /// resolver.
    /// </summary>
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId> f_CommitId;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.DateTime> f_TimestampUtc;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_UserId;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.HistoryEvent[]> f_Events;
    private  bool validateRequired;
    /// <summary>
    /// When true, a null Events array throws on write and a nil Events element throws on read. When
    /// false, null passes through both ways.
    /// </summary>
    private  bool validateNull;







    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f_CommitId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CommitId>();
        f_TimestampUtc = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.DateTime>();
        f_UserId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
        f_Events = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.HistoryEvent[]>();
        validateRequired = resolver.ValidateRequiredMembers;
        validateNull = resolver.ValidateNullableAnnotations;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry? value)
    {



        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }



        state.Enter();
        // Estimates stack use as 32 plus the size of CommitId. When the estimate reaches 512,
        // EnsureStack runs before any nested formatter is called.
        var __maxStackSize = 32 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.DatabaseLayer.CommitId>();
        if (__maxStackSize >= 512)
        {
            MessagePack.Internal.SourceGeneratorHelper.EnsureStack();
        }
        // Only the one-byte header is written directly; each member formatter reserves its own
        // space afterward.
        buffer.Advance(MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::SerializerFoundation.WriteBufferExtensions.GetReference(ref buffer, 1), 4));
        f_CommitId.Serialize(ref buffer, ref state, value.CommitId);
        f_TimestampUtc.Serialize(ref buffer, ref state, value.TimestampUtc);
        f_UserId.Serialize(ref buffer, ref state, value.UserId);
        // Read once into a local, so the same reference is both checked and written.
        global::Torridor.Data.DatabaseLayer.HistoryEvent[]? eventsValue = value.Events;

        // The null check comes before the write, so with validation on, a null array throws before
        // anything for Events is written. With validation off, the null goes to f_Events as is.
        if (eventsValue is null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Events"); f_Events.Serialize(ref buffer, ref state, eventsValue);
        state.Exit();
    }

    /// <summary>
    /// Locals start at their defaults: default CommitId and DateTime, an empty Guid and null
    /// Events. They keep these for any member the array lacks when validation is off.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry? value) { if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) { value = null; return; } global::Torridor.Data.DatabaseLayer.CommitId globalTorridorDataDatabaseLayerCommitId = default; global::System.DateTime globalSystemDateTime = default; global::System.Guid globalSystemGuid = default; global::Torridor.Data.DatabaseLayer.HistoryEvent[]? __Events = null;



        state.Enter();






        var __maxStackSize = 32 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.DatabaseLayer.CommitId>();
        if (__maxStackSize >= 512)
        {
            MessagePack.Internal.SourceGeneratorHelper.EnsureStack();
        }
        var length = global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state);


        // Elements are matched by index, and index 4 and beyond are skipped.
        for (int i = 0; i < length; i++)
        {
            switch (i)
            {
                case 0:
                    f_CommitId.Deserialize(ref buffer, ref state, ref globalTorridorDataDatabaseLayerCommitId);
                    continue;
                case 1:
                    f_TimestampUtc.Deserialize(ref buffer, ref state, ref globalSystemDateTime);
                    continue;
                case 2:
                    f_UserId.Deserialize(ref buffer, ref state, ref globalSystemGuid);
                    continue;
                case 3:
                    f_Events.Deserialize(ref buffer, ref state, ref __Events);
                    // The nil check runs right after Events is read, before any later element is
                    // consumed.
                    if (validateNull && __Events is null) ThrowNullValueForNonNullableMember("Events");
                    continue;
                default:
                    global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer);
                    continue;
            }
        }

        // For example, a three-element array with validation on throws, naming Events. With
        // validation off, Events stays null even though the assignment below asserts non-null.
        if (validateRequired && length < 4) ThrowMissingRequiredMember(length);
        state.Exit();
        // Built only after every read and check has passed, so a throw anywhere above leaves the
        // caller's value untouched.
        var ____result = new global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry()
        {
            CommitId = globalTorridorDataDatabaseLayerCommitId,
            TimestampUtc = globalSystemDateTime,
            UserId = globalSystemGuid,
            Events = __Events!,
        };
        value = ____result; }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ThrowMissingRequiredMember(int count)
    {
        // Maps the number of elements read to the first absent member: 0 to CommitId, 1 to
        // TimestampUtc, 2 to UserId and 3 to Events.
        string member = count <= 0 ? "CommitId" : count <= 1 ? "TimestampUtc" : count <= 2 ? "UserId" : "Events";
        throw new global::MessagePack.MessagePackSerializationException("Required member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
    }

    /// <summary>
    /// Used on read when the Events element is nil. ThrowNullValueForNonNullableMemberOnSerialize
    /// below covers a null Events on write.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ThrowNullValueForNonNullableMember(string member)
    {
        throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
    {
        throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.ObjectHistoryEntry' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
    }
}
