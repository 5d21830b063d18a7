/*
 * Reads and writes the ISearchCriterion union as a two-element MessagePack array: an integer tag
 * followed by the concrete criterion's own encoding. Initialize fetches one formatter per concrete
 * type from the resolver. Serialize picks the tag from the exact runtime type, and Deserialize
 * picks the formatter from the tag. The tag-to-type pairs, from 2 for MultiCriterion through 12
 * for TargetsCriterion, must agree in both methods, and changing any pair makes stored data decode
 * as a different criterion type. Nil maps to a null reference in both directions.
 */
using MessagePack;
using MessagePack.Formatters;
using SerializerFoundation;
using Torridor.Data.DatabaseLayer;
using System.Buffers;
using MessagePack.Generated;

#pragma warning disable SA1403

namespace MessagePack.Generated;

internal sealed class Torridor_Data_DatabaseLayer_ISearchCriterionFormatter<
    TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ISearchCriterion> where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
    /// <summary>
    /// There is one formatter per union case, numbered like its tag. Each stays null until
    /// Initialize assigns it, which is why every use below carries the null-forgiving operator.
    /// </summary>
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.MultiCriterion>? f2_Torridor_Data_DatabaseLayer_MultiCriterion;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.IdCriterion>? f3_Torridor_Data_DatabaseLayer_IdCriterion;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.AssocCriterion>? f4_Torridor_Data_DatabaseLayer_AssocCriterion;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.FullTextCriterion>? f5_Torridor_Data_DatabaseLayer_FullTextCriterion;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.FieldCriterion>? f6_Torridor_Data_DatabaseLayer_FieldCriterion;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.NotCriterion>? f7_Torridor_Data_DatabaseLayer_NotCriterion;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CurrentUserCriterion>? f8_Torridor_Data_DatabaseLayer_CurrentUserCriterion;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.TypeCriterion>? f9_Torridor_Data_DatabaseLayer_TypeCriterion;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.RepeatCriterion>? f10_Torridor_Data_DatabaseLayer_RepeatCriterion;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ValueCriterion>? f11_Torridor_Data_DatabaseLayer_ValueCriterion;
    private  IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.TargetsCriterion>? f12_Torridor_Data_DatabaseLayer_TargetsCriterion;






















    /// <summary>
    /// Must run before any Serialize or Deserialize call. Each GetFormatter result is stored as
    /// returned, with no null check here.
    /// </summary>
    public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
    {
        f2_Torridor_Data_DatabaseLayer_MultiCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.MultiCriterion>();
        f3_Torridor_Data_DatabaseLayer_IdCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.IdCriterion>();
        f4_Torridor_Data_DatabaseLayer_AssocCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.AssocCriterion>();
        f5_Torridor_Data_DatabaseLayer_FullTextCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.FullTextCriterion>();
        f6_Torridor_Data_DatabaseLayer_FieldCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.FieldCriterion>();
        f7_Torridor_Data_DatabaseLayer_NotCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.NotCriterion>();
        f8_Torridor_Data_DatabaseLayer_CurrentUserCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.CurrentUserCriterion>();
        f9_Torridor_Data_DatabaseLayer_TypeCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.TypeCriterion>();
        f10_Torridor_Data_DatabaseLayer_RepeatCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.RepeatCriterion>();
        f11_Torridor_Data_DatabaseLayer_ValueCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ValueCriterion>();
        f12_Torridor_Data_DatabaseLayer_TargetsCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.TargetsCriterion>();
    }

    public void Serialize(ref TWriteBuffer buffer, ref global::SerializerFoundation.SerializeState state, global::Torridor.Data.DatabaseLayer.ISearchCriterion? value)
    {


        // A null criterion is written as a single MessagePack nil, before Enter is called, so no
        // depth is recorded for it.
        if (value == null)
        {
            global::SerializerFoundation.WriteBufferExtensions.WriteNil(ref buffer);
            return;
        }


        // Enter comes only after the null check, so the Exit at the end pairs with it on every
        // path that completes.
        state.Enter();
        // Matching compares exact runtime types, not assignability. A subclass of any listed
        // criterion therefore matches no branch and reaches the exception instead of being written
        // as its base case.
        var runtimeType = value.GetType();
        // Each branch writes an array header of 2, then the tag, then hands the cast value to that
        // case's formatter. For example, an IdCriterion becomes [3, <IdCriterion encoding>], and a
        // TargetsCriterion becomes [12, <TargetsCriterion encoding>]. Branches are tried in order,
        // but since each test is an exact type comparison the order does not change which branch
        // wins. A runtime type outside the eleven listed throws MessagePackSerializationException,
        // naming that type.
        if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.MultiCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 2); f2_Torridor_Data_DatabaseLayer_MultiCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.MultiCriterion)value); }
        else if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.IdCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 3); f3_Torridor_Data_DatabaseLayer_IdCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.IdCriterion)value); }
        else if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.AssocCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 4); f4_Torridor_Data_DatabaseLayer_AssocCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.AssocCriterion)value); }
        else if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.FullTextCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 5); f5_Torridor_Data_DatabaseLayer_FullTextCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.FullTextCriterion)value); }
        else if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.FieldCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 6); f6_Torridor_Data_DatabaseLayer_FieldCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.FieldCriterion)value); }
        else if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.NotCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 7); f7_Torridor_Data_DatabaseLayer_NotCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.NotCriterion)value); }
        else if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.CurrentUserCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 8); f8_Torridor_Data_DatabaseLayer_CurrentUserCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.CurrentUserCriterion)value); }
        else if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.TypeCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 9); f9_Torridor_Data_DatabaseLayer_TypeCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.TypeCriterion)value); }
        else if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.RepeatCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 10); f10_Torridor_Data_DatabaseLayer_RepeatCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.RepeatCriterion)value); }
        else if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.ValueCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 11); f11_Torridor_Data_DatabaseLayer_ValueCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.ValueCriterion)value); }
        else if(runtimeType == typeof(global::Torridor.Data.DatabaseLayer.TargetsCriterion)) { global::SerializerFoundation.WriteBufferExtensions.WriteArrayHeader(ref buffer, 2); global::SerializerFoundation.WriteBufferExtensions.WriteInt32(ref buffer, 12); f12_Torridor_Data_DatabaseLayer_TargetsCriterion!.Serialize(ref buffer, ref state, (global::Torridor.Data.DatabaseLayer.TargetsCriterion)value); }
        else { throw new global::MessagePack.MessagePackSerializationException($"Runtime type '{runtimeType}' is not a [UnionTag] case of 'global::Torridor.Data.DatabaseLayer.ISearchCriterion'."); }state.Exit();
    }





    /// <summary>
    /// Nil yields null and nothing more is read. Otherwise the array must have exactly two
    /// elements, the tag and then the body; any other count throws before the tag is read.
    /// </summary>
    public void Deserialize(ref TReadBuffer buffer, ref global::SerializerFoundation.DeserializeState state, ref global::Torridor.Data.DatabaseLayer.ISearchCriterion? value) { if (global::SerializerFoundation.ReadBufferExtensions.TryReadNil(ref buffer)) { value = null; return; }

        state.Enter();
        // The tag is read as a 32-bit integer and selects the case. Tags 2 through 12 mirror the
        // ones Serialize writes, so a round trip lands in the same case.
        if(global::SerializerFoundation.ReadBufferExtensions.ReadArrayHeader(ref buffer, ref state) != 2) throw new global::MessagePack.MessagePackSerializationException("Invalid Union data was detected.");var key = global::SerializerFoundation.ReadBufferExtensions.ReadInt32(ref buffer); switch (key) { 
        // In each case, the incoming value is passed on only when its exact runtime type matches
        // the tag; otherwise the case's formatter receives null. Whatever that formatter leaves in
        // ____result then replaces value.
        case 2:
            {
                // as gives null for an unrelated type, and the GetType comparison below also
                // rejects subclasses. As a result, only an instance of exactly MultiCriterion
                // reaches the formatter.
                var __tmp2_ = value as global::Torridor.Data.DatabaseLayer.MultiCriterion;
                global::Torridor.Data.DatabaseLayer.MultiCriterion? ____result =
        __tmp2_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.MultiCriterion) ?
        __tmp2_ as global::Torridor.Data.DatabaseLayer.MultiCriterion : null;
        // The formatter works on ____result through ref, and its outcome is copied back to value
        // whether it reused the instance or produced a new one.
        f2_Torridor_Data_DatabaseLayer_MultiCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            // Tag 3 follows the same pattern with IdCriterion. The remaining cases up to 12 differ
            // only in type and formatter field.
            break; case 3:
            {
                var __tmp3_ = value as global::Torridor.Data.DatabaseLayer.IdCriterion;
                global::Torridor.Data.DatabaseLayer.IdCriterion? ____result =
        __tmp3_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.IdCriterion) ?
        __tmp3_ as global::Torridor.Data.DatabaseLayer.IdCriterion : null;
        f3_Torridor_Data_DatabaseLayer_IdCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            break; case 4:
            {
                var __tmp4_ = value as global::Torridor.Data.DatabaseLayer.AssocCriterion;
                global::Torridor.Data.DatabaseLayer.AssocCriterion? ____result =
        __tmp4_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.AssocCriterion) ?
        __tmp4_ as global::Torridor.Data.DatabaseLayer.AssocCriterion : null;
        f4_Torridor_Data_DatabaseLayer_AssocCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            break; case 5:
            {
                var __tmp5_ = value as global::Torridor.Data.DatabaseLayer.FullTextCriterion;
                global::Torridor.Data.DatabaseLayer.FullTextCriterion? ____result =
        __tmp5_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.FullTextCriterion) ?
        __tmp5_ as global::Torridor.Data.DatabaseLayer.FullTextCriterion : null;
        f5_Torridor_Data_DatabaseLayer_FullTextCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            break; case 6:
            {
                var __tmp6_ = value as global::Torridor.Data.DatabaseLayer.FieldCriterion;
                global::Torridor.Data.DatabaseLayer.FieldCriterion? ____result =
        __tmp6_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.FieldCriterion) ?
        __tmp6_ as global::Torridor.Data.DatabaseLayer.FieldCriterion : null;
        f6_Torridor_Data_DatabaseLayer_FieldCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            break; case 7:
            {
                var __tmp7_ = value as global::Torridor.Data.DatabaseLayer.NotCriterion;
                global::Torridor.Data.DatabaseLayer.NotCriterion? ____result =
        __tmp7_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.NotCriterion) ?
        __tmp7_ as global::Torridor.Data.DatabaseLayer.NotCriterion : null;
        f7_Torridor_Data_DatabaseLayer_NotCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            break; case 8:
            {
                var __tmp8_ = value as global::Torridor.Data.DatabaseLayer.CurrentUserCriterion;
                global::Torridor.Data.DatabaseLayer.CurrentUserCriterion? ____result =
        __tmp8_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.CurrentUserCriterion) ?
        __tmp8_ as global::Torridor.Data.DatabaseLayer.CurrentUserCriterion : null;
        f8_Torridor_Data_DatabaseLayer_CurrentUserCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            break; case 9:
            {
                var __tmp9_ = value as global::Torridor.Data.DatabaseLayer.TypeCriterion;
                global::Torridor.Data.DatabaseLayer.TypeCriterion? ____result =
        __tmp9_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.TypeCriterion) ?
        __tmp9_ as global::Torridor.Data.DatabaseLayer.TypeCriterion : null;
        f9_Torridor_Data_DatabaseLayer_TypeCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            break; case 10:
            {
                var __tmp10_ = value as global::Torridor.Data.DatabaseLayer.RepeatCriterion;
                global::Torridor.Data.DatabaseLayer.RepeatCriterion? ____result =
        __tmp10_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.RepeatCriterion) ?
        __tmp10_ as global::Torridor.Data.DatabaseLayer.RepeatCriterion : null;
        f10_Torridor_Data_DatabaseLayer_RepeatCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            break; case 11:
            {
                var __tmp11_ = value as global::Torridor.Data.DatabaseLayer.ValueCriterion;
                global::Torridor.Data.DatabaseLayer.ValueCriterion? ____result =
        __tmp11_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.ValueCriterion) ?
        __tmp11_ as global::Torridor.Data.DatabaseLayer.ValueCriterion : null;
        f11_Torridor_Data_DatabaseLayer_ValueCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            break; case 12:
            {
                var __tmp12_ = value as global::Torridor.Data.DatabaseLayer.TargetsCriterion;
                global::Torridor.Data.DatabaseLayer.TargetsCriterion? ____result =
        __tmp12_?.GetType() == typeof(global::Torridor.Data.DatabaseLayer.TargetsCriterion) ?
        __tmp12_ as global::Torridor.Data.DatabaseLayer.TargetsCriterion : null;
        f12_Torridor_Data_DatabaseLayer_TargetsCriterion!.Deserialize(ref buffer, ref state, ref ____result); value = ____result; 
            }
            // An unknown tag skips the body element and sets value to null, despite the non-null
            // assertion. For example, a payload carrying tag 13 reads as null with its body fully
            // consumed, so the reader stays aligned for whatever follows.
            break; default: 
            global::SerializerFoundation.ReadBufferExtensions.Skip(ref buffer); value = default!; 
            break; } 
            // Reached after every case, including the unknown-tag path, and pairs with the Enter
            // after the nil check.
            state.Exit();
    }
}
