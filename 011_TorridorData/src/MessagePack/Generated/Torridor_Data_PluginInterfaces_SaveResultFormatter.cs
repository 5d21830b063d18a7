/*
 * Writes a SaveResult struct as a two-element MessagePack array of Success and Errors, and reads
 * it back. The array header and the boolean are written together into one reserved span, and then
 * the Errors array is handed to its resolved formatter. The validateNull flag, taken from the
 * resolver in Initialize, makes both directions reject a null Errors array. Reading starts from
 * the caller's value, so any missing trailing elements keep their incoming contents.
 */
using SerializerFoundation;
namespace MessagePack.Generated
{
	#pragma warning disable CS9182
	#nullable enable

	internal sealed class Torridor_Data_PluginInterfaces_SaveResultFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, Torridor.Data.PluginInterfaces.SaveResult> where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
	{
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.ValidationError[]> f_Errors = null!;

		private bool validateNull;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
		{
			this.f_Errors = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.ValidationError[]>();
			this.validateNull = resolver.ValidateNullableAnnotations;
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.PluginInterfaces.SaveResult value)
		{
			state.Enter();

			// Two bytes are reserved here: one for the fixarray header and one for the boolean,
			// since MessagePack encodes each in a single byte. ____writeSize tracks the offset:
			// the header goes at 0 and the boolean at 1, and the total of 2 is committed by
			// Advance.
			ref var ____bufferReference = ref buffer.GetReference(2);
			var ____writeSize = 0;
		#pragma warning disable CS0254
			____writeSize += global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref ____bufferReference, ____writeSize), 2);
			____writeSize += global::MessagePack.MessagePackPrimitives.UnsafeWriteBoolean(ref global::System.Runtime.CompilerServices.Unsafe.Add(ref ____bufferReference, ____writeSize), value.Success);
			buffer.Advance(____writeSize);
		#pragma warning restore CS0254
			var ____value__Errors = value.Errors;
			// Errors is checked only when validateNull is on. Otherwise a null array is passed to
			// the array formatter as it is.
			if (____value__Errors == null && this.validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Errors");
			this.f_Errors.Serialize(ref buffer, ref state, ____value__Errors);
			state.Exit();
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.PluginInterfaces.SaveResult value)
		{
			// Nil cannot stand for a struct, so it is rejected rather than turned into a default
			// SaveResult.
			if (buffer.TryReadNil()) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.PluginInterfaces.SaveResult'.");
			var ____result = value;
			state.Enter();
			var length = buffer.ReadArrayHeader(ref state);
			for (var i = 0; i < length; i++)
			{
				switch (i)
				{
					case 0:
						____result.Success = buffer.ReadBoolean();
						break;
					case 1:
						// The current Errors value is passed by reference to the array formatter.
						// The result is stored back only after the null check passes, so a throw
						// leaves ____result unchanged.
						var tmp0 = ____result.Errors;
						this.f_Errors.Deserialize(ref buffer, ref state, ref tmp0);
						if (this.validateNull && tmp0 == null) ThrowNullValueForNonNullableMember(nameof(____result.Errors));
						____result.Errors = tmp0;
						break;
					default:
						buffer.Skip();
						break;
				}
			}

			state.Exit();
			// The struct is copied back last, so the caller's value changes only if the whole
			// array was read without throwing.
			value = ____result;
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMember(string member)
		{
			throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.PluginInterfaces.SaveResult' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
		{
			throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.PluginInterfaces.SaveResult' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}
	}

	#nullable disable
	#pragma warning restore CS9182
}
