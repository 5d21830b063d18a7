/*
 * Serializes a ValidationMessage struct as a four-element MessagePack array of Severity, Message,
 * FieldGuid and Validator, and reads it back. Severity, Message and FieldGuid are passed to the
 * struct's constructor, while Validator is set through an initializer only when the payload
 * contains it. With validateRequired on, reading throws unless at least the first two elements are
 * present. Neither direction checks any member for null.
 */
using SerializerFoundation;
namespace MessagePack.Generated
{
	#pragma warning disable CS9182
	#nullable enable

	internal sealed class Torridor_Data_PluginInterfaces_ValidationMessageFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, Torridor.Data.PluginInterfaces.ValidationMessage> where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
	{
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.PluginInterfaces.Severity> f_Severity = null!;
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Localization.Text> f_Message = null!;
		/// <summary>
		/// These two formatters are resolved for Guid? and string?, so FieldGuid and Validator may
		/// carry null.
		/// </summary>
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid?> f_FieldGuid = null!;
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string?> f_Validator = null!;

		private bool validateRequired;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
		{
			this.f_Severity = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.PluginInterfaces.Severity>();
			this.f_Message = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.Localization.Text>();
			this.f_FieldGuid = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid?>();
			this.f_Validator = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string?>();
			this.validateRequired = resolver.ValidateRequiredMembers;
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.PluginInterfaces.ValidationMessage value)
		{
			state.Enter();

			// This condition depends only on the size of Text, so for a given Text type it is
			// either always or never true. When the sum reaches 512, EnsureStack is called before
			// any member formatter runs.
			if (40 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.Localization.Text>() >= 512) global::MessagePack.Internal.SourceGeneratorHelper.EnsureStack();
			buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 4));
			this.f_Severity.Serialize(ref buffer, ref state, value.Severity);
			this.f_Message.Serialize(ref buffer, ref state, value.Message);
			this.f_FieldGuid.Serialize(ref buffer, ref state, value.FieldGuid);
			if (this.f_Validator is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
			{
				buffer.WriteString(value.Validator);
			}
			else
			{
				this.f_Validator.Serialize(ref buffer, ref state, value.Validator);
			}

			state.Exit();
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.PluginInterfaces.ValidationMessage value)
		{
			// Nil is rejected because ValidationMessage is a struct and cannot hold null.
			if (buffer.TryReadNil()) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.PluginInterfaces.ValidationMessage'.");

			// Severity starts at Info, so an empty array still yields an Info message when
			// validateRequired is off.
			global::Torridor.Data.PluginInterfaces.Severity ____argSeverity = global::Torridor.Data.PluginInterfaces.Severity.Info;
			global::Torridor.Data.Localization.Text ____argMessage = default(global::Torridor.Data.Localization.Text);
			global::System.Guid? ____argFieldGuid = default(global::System.Guid?);
			string? ____argValidator = default(string?);
			// This flag records whether index 3 was read, so Validator is assigned only when the
			// payload carried it, even if what it carried was nil.
			bool ____argValidator__is_init_only = false;
			state.Enter();

			if (40 + global::System.Runtime.CompilerServices.Unsafe.SizeOf<global::Torridor.Data.Localization.Text>() >= 512) global::MessagePack.Internal.SourceGeneratorHelper.EnsureStack();
			var length = buffer.ReadArrayHeader(ref state);
			for (var i = 0; i < length; i++)
			{
				switch (i)
				{
					case 0:
						this.f_Severity.Deserialize(ref buffer, ref state, ref ____argSeverity);
						break;
					case 1:
						this.f_Message.Deserialize(ref buffer, ref state, ref ____argMessage);
						break;
					case 2:
						this.f_FieldGuid.Deserialize(ref buffer, ref state, ref ____argFieldGuid);
						break;
					case 3:
						if (this.f_Validator is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
						{
							____argValidator = buffer.ReadString();
						}
						else
						{
							this.f_Validator.Deserialize(ref buffer, ref state, ref ____argValidator);
						}

						____argValidator__is_init_only = true;
						break;
					default:
						buffer.Skip();
						break;
				}
			}

			// Only Severity and Message are required; FieldGuid and Validator may be left off the
			// end. For example, a 2-element array builds a message with a null FieldGuid and no
			// assignment to Validator.
			if (this.validateRequired && length < 2) ThrowMissingRequiredMember(length);

			state.Exit();

			// Without the flag the initializer is skipped, so Validator keeps whatever value the
			// constructor gives it instead of being overwritten with null.
			value = ____argValidator__is_init_only
				? new global::Torridor.Data.PluginInterfaces.ValidationMessage(____argSeverity, ____argMessage, ____argFieldGuid)
				{
					Validator = ____argValidator
				}
				: new global::Torridor.Data.PluginInterfaces.ValidationMessage(____argSeverity, ____argMessage, ____argFieldGuid);
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ThrowMissingRequiredMember(int count)
		{
			// A count of 0 reports Severity as missing, and a count of 1 reports Message.
			var missing = count <= 0 ? "Severity" : "Message";
			throw new global::MessagePack.MessagePackSerializationException("Required member '" + missing + "' of 'global::Torridor.Data.PluginInterfaces.ValidationMessage' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
		}
	}

	#nullable disable
	#pragma warning restore CS9182
}
