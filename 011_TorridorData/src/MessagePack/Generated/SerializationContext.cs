/*
 * Converts search-criterion objects to and from MessagePack arrays in which each member is
 * identified only by its position. Each formatter must have Initialize called first: it caches one
 * formatter per member type from the resolver and, where a member can be null, the resolver's
 * null-validation switch. Serialize writes nil for a null object, and otherwise a fixed-length
 * array in member order between state.Enter and state.Exit. Deserialize reads the same array back
 * by index, skips elements beyond the known members, and leaves members missing from a short array
 * unchanged. Criteria that contain other criteria hand them to whatever formatter the resolver
 * supplies for ISearchCriterion or its list.
 */
namespace MessagePack.Generated {
	using System;
	using System.Runtime.CompilerServices;
	using SerializerFoundation;
	using Torridor.Data.DatabaseLayer;
	using Torridor.Data.Predicates;

	/// <summary>
	/// Writes a FieldCriterion as the two-element array [FieldId, FilterData]. It is the only
	/// formatter here that calls the object's OnBeforeSerialize and OnAfterDeserialize hooks.
	/// </summary>
	internal sealed class Torridor_Data_DatabaseLayer_FieldCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.FieldCriterion?>
		where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct
		where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
		/// <summary>
		/// Member formatters are null until Initialize assigns them, so Initialize has to run
		/// before the first Serialize or Deserialize call.
		/// </summary>
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, System.Guid> f_FieldId;
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]?> f_FilterData;
		/// <summary>
		/// Holds the value of resolver.ValidateNullableAnnotations as it was when Initialize ran.
		/// When true, a null FilterData throws, both when writing and when reading.
		/// </summary>
		private bool validateNull;

		/// <summary>
		/// The resolver decides which formatter handles each member type. That choice stays fixed
		/// for the life of this instance.
		/// </summary>
		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
			f_FieldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, System.Guid>();
			f_FilterData = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]?>();
			validateNull = resolver.ValidateNullableAnnotations;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.DatabaseLayer.FieldCriterion? value) {
			// A null object becomes a single nil token, which Deserialize turns back into null
			// through TryReadNil.
			if (value == null) {
				buffer.WriteNil();
				return;
			}

			// The hook runs before any byte is written, so any change it makes to FieldId or
			// FilterData is what gets serialized.
			value.OnBeforeSerialize();
			state.Enter();
			{
				// array header length = 2
				buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 2));
				// GetReference(1) reserves one byte because a fixarray header holds counts up to
				// 15 in a single byte. UnsafeWriteFixArrayHeader returns how many bytes it wrote,
				// and Advance commits them. FieldId is element 0.
				f_FieldId.Serialize(ref buffer, ref state, value.FieldId);
				// FilterData is element 1. When validation is on and FilterData is null, the
				// exception comes after the header and FieldId are already in the buffer. When
				// validation is off, the null goes to the byte[] formatter.
				byte[]? v1 = value.FilterData; if (v1 == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("FilterData"); f_FilterData.Serialize(ref buffer, ref state, v1);
			}
			state.Exit();
		}

		/// <summary>
		/// If the caller passes an existing instance, it is filled in place. Otherwise a new one is
		/// created. The ref parameter is reassigned only after every element has been read.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.DatabaseLayer.FieldCriterion? value) {
			// A nil payload yields null, and neither Enter, Exit nor the after-deserialize hook
			// runs.
			if (ReadBufferExtensions.TryReadNil(ref buffer)) {
				value = null;
				return;
			}

			// Because the caller's object is reused, members absent from the payload keep their
			// previous values. On a fresh object they keep whatever the constructor set.
			var v = value ?? new global::Torridor.Data.DatabaseLayer.FieldCriterion();
			state.Enter();
			{
				// The loop trusts the payload's element count, not the expected 2. For example, a
				// count of 3 reads FieldId and FilterData and then skips the third element. A
				// count of 1 sets only FieldId and never validates FilterData.
				int __len1 = buffer.ReadArrayHeader(ref state);
				for (int __i2 = 0; __i2 < __len1; __i2++) {
					switch (__i2) {
						case 0: {
								// The temporary starts with the current value, so the member
								// formatter can update it or reuse it. The result is then written
								// back, because a property cannot be passed by ref.
								global::System.Guid __t3 = v.FieldId;
								f_FieldId.Deserialize(ref buffer, ref state, ref __t3);
								v.FieldId = __t3;
								break;
							}
						case 1: {
								byte[]? __t4 = v.FilterData;
								f_FilterData.Deserialize(ref buffer, ref state, ref __t4);
								// The check runs after the formatter has consumed the element. If
								// it throws while filling a caller-supplied instance, that
								// instance already holds the new FieldId.
								if (validateNull && __t4 == null) ThrowNullValueForNonNullableMember("FilterData"); v.FilterData = __t4;
								break;
							}

						// Unknown trailing elements are consumed with Skip, so the buffer stays
						// aligned for whatever follows this object.
						default: {
								buffer.Skip();
								break;
							}
					}
				}
			}
			state.Exit();
			// The hook runs after Exit and before the object is published through value, so the
			// caller receives the object as the hook left it.
			v.OnAfterDeserialize();
			value = v;
		}

		/// <summary>
		/// Marked NoInlining so the exception-building code stays out of Deserialize. This helper
		/// reports nil read from the payload, and the OnSerialize variant reports a null found
		/// while writing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMember(string member) {
			throw new MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.FieldCriterion' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMemberOnSerialize(string member) {
			throw new MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.FieldCriterion' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}
	}

	/// <summary>
	/// Writes a ValueCriterion as [FieldId, Op, ValueData]. Position is the only key, so reordering
	/// the writes or the cases changes the wire format and breaks reading of existing data.
	/// </summary>
	internal sealed class Torridor_Data_DatabaseLayer_ValueCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ValueCriterion?>
		where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct
		where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, System.Guid> f_FieldId;
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Predicates.CompareOp> f_Op;
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, byte[]?> f_ValueData;
		/// <summary>
		/// Applies only to ValueData, the one member checked for null in either direction.
		/// </summary>
		private bool validateNull;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
			f_FieldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, System.Guid>();
			f_Op = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Predicates.CompareOp>();
			f_ValueData = resolver.GetFormatter<TWriteBuffer, TReadBuffer, byte[]?>();
			validateNull = resolver.ValidateNullableAnnotations;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.DatabaseLayer.ValueCriterion? value) {
			if (value == null) {
				buffer.WriteNil();
				return;
			}

			// Enter and Exit are paired around the member writes, which include any calls into the
			// member formatters.
			state.Enter();
			{
				// array header length = 3
				buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 3));
				f_FieldId.Serialize(ref buffer, ref state, value.FieldId);
				f_Op.Serialize(ref buffer, ref state, value.Op);
				// ValueData is the last element, so a validation failure here happens after
				// FieldId and Op have been written.
				byte[]? v1 = value.ValueData; if (v1 == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("ValueData"); f_ValueData.Serialize(ref buffer, ref state, v1);
			}
			state.Exit();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.DatabaseLayer.ValueCriterion? value) {
			if (ReadBufferExtensions.TryReadNil(ref buffer)) {
				value = null;
				return;
			}

			// Reuses the caller's instance when one is given. Otherwise a new ValueCriterion
			// starts with its constructor values.
			var v = value ?? new global::Torridor.Data.DatabaseLayer.ValueCriterion();
			state.Enter();
			{
				// A two-element payload sets FieldId and Op only. ValueData keeps its previous
				// value, and its null check never runs because case 2 is never reached.
				int __len1 = buffer.ReadArrayHeader(ref state);
				for (int __i2 = 0; __i2 < __len1; __i2++) {
					switch (__i2) {
						case 0: {
								global::System.Guid __t3 = v.FieldId;
								f_FieldId.Deserialize(ref buffer, ref state, ref __t3);
								v.FieldId = __t3;
								break;
							}
						case 1: {
								global::Torridor.Data.Predicates.CompareOp __t4 = v.Op;
								f_Op.Deserialize(ref buffer, ref state, ref __t4);
								v.Op = __t4;
								break;
							}
						case 2: {
								byte[]? __t5 = v.ValueData;
								f_ValueData.Deserialize(ref buffer, ref state, ref __t5);
								// When validation is on, a nil ValueData throws before assignment.
								// FieldId and Op may already be set on a reused instance.
								if (validateNull && __t5 == null) ThrowNullValueForNonNullableMember("ValueData"); v.ValueData = __t5;
								break;
							}

						default: {
								buffer.Skip();
								break;
							}
					}
				}
			}
			// No after-deserialize hook here, unlike FieldCriterion; the filled object is returned
			// directly.
			state.Exit();
			value = v;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMember(string member) {
			throw new MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.ValueCriterion' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMemberOnSerialize(string member) {
			throw new MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.ValueCriterion' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}
	}

	/// <summary>
	/// Writes a MultiCriterion as [Criterions, Type], with the list first and the Type value
	/// second.
	/// </summary>
	internal sealed class Torridor_Data_DatabaseLayer_MultiCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.MultiCriterion?>
		where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct
		where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
		/// <summary>
		/// The resolver supplies the list formatter, and that formatter decides how each
		/// ISearchCriterion in the list is encoded.
		/// </summary>
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, System.Collections.Generic.List<global::Torridor.Data.DatabaseLayer.ISearchCriterion>> f_Criterions;
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.MultiCriterion.MultiType> f_Type;
		/// <summary>
		/// Governs only Criterions, the one member checked for null here.
		/// </summary>
		private bool validateNull;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
			f_Criterions = resolver.GetFormatter<TWriteBuffer, TReadBuffer, System.Collections.Generic.List<global::Torridor.Data.DatabaseLayer.ISearchCriterion>>();
			f_Type = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.MultiCriterion.MultiType>();
			validateNull = resolver.ValidateNullableAnnotations;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.DatabaseLayer.MultiCriterion? value) {
			if (value == null) {
				buffer.WriteNil();
				return;
			}

			// Enter and Exit bracket the whole array, including every nested criterion the list
			// formatter writes.
			state.Enter();
			{
				// array header length = 2
				buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 2));
				// Only a null list is rejected, and only when validation is on. An empty list
				// passes and is written by the list formatter.
				System.Collections.Generic.List<global::Torridor.Data.DatabaseLayer.ISearchCriterion> v1 = value.Criterions; if (v1 == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Criterions"); f_Criterions.Serialize(ref buffer, ref state, v1);
				f_Type.Serialize(ref buffer, ref state, value.Type);
			}
			state.Exit();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.DatabaseLayer.MultiCriterion? value) {
			if (ReadBufferExtensions.TryReadNil(ref buffer)) {
				value = null;
				return;
			}

			// As in the other formatters, reusing the caller's object means unread members keep
			// their previous values.
			var v = value ?? new global::Torridor.Data.DatabaseLayer.MultiCriterion();
			state.Enter();
			{
				// Because the list is element 0, a one-element payload sets Criterions but leaves
				// Type unchanged.
				int __len1 = buffer.ReadArrayHeader(ref state);
				for (int __i2 = 0; __i2 < __len1; __i2++) {
					switch (__i2) {
						case 0: {
								// The temporary starts with the existing list, so the list
								// formatter receives it and may reuse it before the result is
								// written back.
								System.Collections.Generic.List<global::Torridor.Data.DatabaseLayer.ISearchCriterion> __t3 = v.Criterions;
								f_Criterions.Deserialize(ref buffer, ref state, ref __t3);
								// A nil list in the payload throws only when validation is on.
								// Otherwise Criterions becomes null.
								if (validateNull && __t3 == null) ThrowNullValueForNonNullableMember("Criterions"); v.Criterions = __t3;
								break;
							}
						case 1: {
								global::Torridor.Data.DatabaseLayer.MultiCriterion.MultiType __t4 = v.Type;
								f_Type.Deserialize(ref buffer, ref state, ref __t4);
								v.Type = __t4;
								break;
							}

						default: {
								buffer.Skip();
								break;
							}
					}
				}
			}
			// Type is assigned only if the payload had at least two elements.
			state.Exit();
			value = v;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMember(string member) {
			throw new MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.MultiCriterion' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMemberOnSerialize(string member) {
			throw new MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.MultiCriterion' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}
	}

	/// <summary>
	/// Writes a NotCriterion as the one-element array [Criterion], where the inner criterion is
	/// encoded by the resolver's ISearchCriterion formatter.
	/// </summary>
	internal sealed class Torridor_Data_DatabaseLayer_NotCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.NotCriterion?>
		where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct
		where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ISearchCriterion> f_Criterion;
		private bool validateNull;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
			f_Criterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ISearchCriterion>();
			validateNull = resolver.ValidateNullableAnnotations;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.DatabaseLayer.NotCriterion? value) {
			if (value == null) {
				buffer.WriteNil();
				return;
			}

			// Enter and Exit also enclose the inner criterion's encoding, because that formatter
			// is called between them.
			state.Enter();
			{
				// array header length = 1
				buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 1));
				// A null inner criterion throws only when validation is on. Otherwise the null is
				// passed to the ISearchCriterion formatter.
				global::Torridor.Data.DatabaseLayer.ISearchCriterion v1 = value.Criterion; if (v1 == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Criterion"); f_Criterion.Serialize(ref buffer, ref state, v1);
			}
			state.Exit();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.DatabaseLayer.NotCriterion? value) {
			if (ReadBufferExtensions.TryReadNil(ref buffer)) {
				value = null;
				return;
			}

			var v = value ?? new global::Torridor.Data.DatabaseLayer.NotCriterion();
			state.Enter();
			{
				// An empty array leaves Criterion as it was and skips its null check.
				int __len1 = buffer.ReadArrayHeader(ref state);
				for (int __i2 = 0; __i2 < __len1; __i2++) {
					switch (__i2) {
						case 0: {
								global::Torridor.Data.DatabaseLayer.ISearchCriterion __t3 = v.Criterion;
								f_Criterion.Deserialize(ref buffer, ref state, ref __t3);
								// The inner criterion is read in full by its formatter before the
								// null check runs.
								if (validateNull && __t3 == null) ThrowNullValueForNonNullableMember("Criterion"); v.Criterion = __t3;
								break;
							}

						default: {
								buffer.Skip();
								break;
							}
					}
				}
			}
			state.Exit();
			value = v;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMember(string member) {
			throw new MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.NotCriterion' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMemberOnSerialize(string member) {
			throw new MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.NotCriterion' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}
	}

	/// <summary>
	/// Writes an IdCriterion as [Guid]. It has no null-validation flag or throw helpers because its
	/// only member is a Guid, a value type that cannot be null.
	/// </summary>
	internal sealed class Torridor_Data_DatabaseLayer_IdCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.IdCriterion?>
		where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct
		where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, System.Guid> f_Guid;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
			f_Guid = resolver.GetFormatter<TWriteBuffer, TReadBuffer, System.Guid>();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.DatabaseLayer.IdCriterion? value) {
			if (value == null) {
				buffer.WriteNil();
				return;
			}

			// The one-byte fixarray header is followed by the Guid in whatever encoding its
			// formatter uses.
			state.Enter();
			{
				// array header length = 1
				buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 1));
				f_Guid.Serialize(ref buffer, ref state, value.Guid);
			}
			state.Exit();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.DatabaseLayer.IdCriterion? value) {
			if (ReadBufferExtensions.TryReadNil(ref buffer)) {
				value = null;
				return;
			}

			var v = value ?? new global::Torridor.Data.DatabaseLayer.IdCriterion();
			state.Enter();
			{
				// A zero-length array leaves the Guid as it was. Any extra elements after index 0
				// are skipped.
				int __len1 = buffer.ReadArrayHeader(ref state);
				for (int __i2 = 0; __i2 < __len1; __i2++) {
					switch (__i2) {
						case 0: {
								global::System.Guid __t3 = v.Guid;
								f_Guid.Deserialize(ref buffer, ref state, ref __t3);
								v.Guid = __t3;
								break;
							}

						default: {
								buffer.Skip();
								break;
							}
					}
				}
			}
			state.Exit();
			value = v;
		}
	}

	/// <summary>
	/// Writes an AssocCriterion as [FieldId, SearchCriterion, Type]. No null validation is done, so
	/// SearchCriterion goes to its formatter whatever it holds, in both directions.
	/// </summary>
	internal sealed class Torridor_Data_DatabaseLayer_AssocCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.AssocCriterion?>
		where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct
		where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, System.Guid> f_FieldId;
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ISearchCriterion> f_SearchCriterion;
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.AssocCriterion.AssocCriterionType> f_Type;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
			f_FieldId = resolver.GetFormatter<TWriteBuffer, TReadBuffer, System.Guid>();
			f_SearchCriterion = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.ISearchCriterion>();
			f_Type = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.AssocCriterion.AssocCriterionType>();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.DatabaseLayer.AssocCriterion? value) {
			if (value == null) {
				buffer.WriteNil();
				return;
			}

			state.Enter();
			{
				// array header length = 3
				buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 3));
				f_FieldId.Serialize(ref buffer, ref state, value.FieldId);
				// The nested criterion is written between FieldId and Type. Its whole encoding has
				// to be consumed on read before Type can be reached.
				f_SearchCriterion.Serialize(ref buffer, ref state, value.SearchCriterion);
				f_Type.Serialize(ref buffer, ref state, value.Type);
			}
			state.Exit();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.DatabaseLayer.AssocCriterion? value) {
			if (ReadBufferExtensions.TryReadNil(ref buffer)) {
				value = null;
				return;
			}

			var v = value ?? new global::Torridor.Data.DatabaseLayer.AssocCriterion();
			state.Enter();
			{
				// A payload with fewer than 3 elements leaves the trailing members unchanged. For
				// example, a length of 2 keeps the existing Type.
				int __len1 = buffer.ReadArrayHeader(ref state);
				for (int __i2 = 0; __i2 < __len1; __i2++) {
					switch (__i2) {
						case 0: {
								global::System.Guid __t3 = v.FieldId;
								f_FieldId.Deserialize(ref buffer, ref state, ref __t3);
								v.FieldId = __t3;
								break;
							}
						case 1: {
								global::Torridor.Data.DatabaseLayer.ISearchCriterion __t4 = v.SearchCriterion;
								// The nested criterion is assigned without a null check, so a nil
								// in the payload can set SearchCriterion to null.
								f_SearchCriterion.Deserialize(ref buffer, ref state, ref __t4);
								v.SearchCriterion = __t4;
								break;
							}
						case 2: {
								global::Torridor.Data.DatabaseLayer.AssocCriterion.AssocCriterionType __t5 = v.Type;
								f_Type.Deserialize(ref buffer, ref state, ref __t5);
								v.Type = __t5;
								break;
							}

						default: {
								buffer.Skip();
								break;
							}
					}
				}
			}
			state.Exit();
			value = v;
		}
	}

	/// <summary>
	/// Writes a FullTextCriterion as the one-element array [Value] holding a string.
	/// </summary>
	internal sealed class Torridor_Data_DatabaseLayer_FullTextCriterionFormatter<TWriteBuffer, TReadBuffer> : global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.DatabaseLayer.FullTextCriterion?>
		where TWriteBuffer : struct, global::SerializerFoundation.IWriteBuffer, allows ref struct
		where TReadBuffer : struct, global::SerializerFoundation.IReadBuffer, allows ref struct {
		private global::MessagePack.IMessagePackFormatter<TWriteBuffer, TReadBuffer, string?> f_Value;
		/// <summary>
		/// Governs only Value, which is checked for null before either string path is taken.
		/// </summary>
		private bool validateNull;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver) {
			f_Value = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string?>();
			validateNull = resolver.ValidateNullableAnnotations;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.DatabaseLayer.FullTextCriterion? value) {
			if (value == null) {
				buffer.WriteNil();
				return;
			}

			state.Enter();
			{
				// array header length = 1
				buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 1));
				// If the resolver returned the library's StringFormatter, the string is written
				// straight to the buffer without the interface call. Any other string formatter,
				// such as one registered with the resolver, is called normally.
				string? v1 = value.Value; if (v1 == null && validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Value"); if (f_Value is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>) { buffer.WriteString(v1); } else { f_Value.Serialize(ref buffer, ref state, v1); }
			}
			state.Exit();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.DatabaseLayer.FullTextCriterion? value) {
			if (ReadBufferExtensions.TryReadNil(ref buffer)) {
				value = null;
				return;
			}

			var v = value ?? new global::Torridor.Data.DatabaseLayer.FullTextCriterion();
			state.Enter();
			{
				// An empty array leaves Value as it was and skips its null check.
				int __len1 = buffer.ReadArrayHeader(ref state);
				for (int __i2 = 0; __i2 < __len1; __i2++) {
					switch (__i2) {
						case 0: {
								// The fast path reads directly from the buffer and ignores the
								// current Value. The other path passes the current Value to the
								// formatter. Both paths throw on nil when validation is on. The !
								// only silences the nullable warning and has no effect at run
								// time.
								if (f_Value is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>) { string? __t4 = buffer.ReadString(); if (validateNull && __t4 == null) ThrowNullValueForNonNullableMember("Value"); v.Value = __t4!; } else { string? __t3 = v.Value; f_Value.Deserialize(ref buffer, ref state, ref __t3); if (validateNull && __t3 == null) ThrowNullValueForNonNullableMember("Value"); v.Value = __t3; }
								break;
							}

						default: {
								buffer.Skip();
								break;
							}
					}
				}
			}
			// The object is returned through value only after Exit, so an exception above leaves
			// the ref parameter unchanged.
			state.Exit();
			value = v;
		}

		/// <summary>
		/// This helper reports a nil Value read from the payload, and the OnSerialize variant
		/// reports a null Value found while writing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMember(string member) {
			throw new MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.FullTextCriterion' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMemberOnSerialize(string member) {
			throw new MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.DatabaseLayer.FullTextCriterion' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}
	}
}
