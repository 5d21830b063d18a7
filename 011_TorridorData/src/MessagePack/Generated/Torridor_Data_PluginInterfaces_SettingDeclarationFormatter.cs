/*
 * Converts a SettingDeclaration object to and from a five-element MessagePack array in the order
 * Key, Scope, Description, Prefix, DataSchema. Initialize resolves formatters for the three
 * strings and for the SettingScope value, and copies the resolver's two validation switches. With
 * validateNull on, a null Key, Description or DataSchema throws when written, and a nil one throws
 * when read. With validateRequired on, all five elements must be present. A null object
 * round-trips as nil, and reading builds the object only after every element has been consumed.
 */
using SerializerFoundation;
namespace MessagePack.Generated
{
	#pragma warning disable CS9182
	#nullable enable

	internal sealed class Torridor_Data_PluginInterfaces_SettingDeclarationFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, Torridor.Data.PluginInterfaces.SettingDeclaration> where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
	{
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Key = null!;
		/// <summary>
		/// Scope goes through its own resolved formatter, so its wire form is decided by whatever
		/// formatter the resolver supplies.
		/// </summary>
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.PluginInterfaces.SettingScope> f_Scope = null!;
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Description = null!;
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_DataSchema = null!;

		private bool validateRequired;
		private bool validateNull;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
		{
			this.f_Key = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
			this.f_Scope = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::Torridor.Data.PluginInterfaces.SettingScope>();
			this.f_Description = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
			this.f_DataSchema = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
			this.validateRequired = resolver.ValidateRequiredMembers;
			this.validateNull = resolver.ValidateNullableAnnotations;
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.PluginInterfaces.SettingDeclaration value)
		{
			if (value == null)
			{
				buffer.WriteNil();
				return;
			}

			state.Enter();
			// The 5 counts Key, Scope, Description, the inline Prefix boolean and DataSchema. This
			// count, the read switch and the required-length check must change together whenever a
			// member is added or removed.
			buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 5));
			var ____value__Key = value.Key;
			if (____value__Key == null && this.validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Key");
			if (this.f_Key is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
			{
				buffer.WriteString(____value__Key);
			}
			else
			{
				this.f_Key.Serialize(ref buffer, ref state, ____value__Key);
			}

			// Scope gets no null check; whatever its formatter writes becomes element 1.
			this.f_Scope.Serialize(ref buffer, ref state, value.Scope);
			var ____value__Description = value.Description;
			if (____value__Description == null && this.validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Description");
			if (this.f_Description is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
			{
				buffer.WriteString(____value__Description);
			}
			else
			{
				this.f_Description.Serialize(ref buffer, ref state, ____value__Description);
			}

			// Prefix is written inline between Description and DataSchema as a single byte, so a
			// one-byte reference is enough.
			buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteBoolean(ref buffer.GetReference(1), value.Prefix));
			var ____value__DataSchema = value.DataSchema;
			if (____value__DataSchema == null && this.validateNull) ThrowNullValueForNonNullableMemberOnSerialize("DataSchema");
			if (this.f_DataSchema is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
			{
				buffer.WriteString(____value__DataSchema);
			}
			else
			{
				this.f_DataSchema.Serialize(ref buffer, ref state, ____value__DataSchema);
			}

			state.Exit();
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.PluginInterfaces.SettingDeclaration value)
		{
			if (buffer.TryReadNil())
			{
				value = null;
				return;
			}

			string ____arg0 = default(string);
			// Scope defaults to User rather than to an unset value, so a payload that stops before
			// index 1 yields a User scope when validateRequired is off.
			global::Torridor.Data.PluginInterfaces.SettingScope ____arg1 = global::Torridor.Data.PluginInterfaces.SettingScope.User;
			string ____arg2 = default(string);
			bool ____arg3 = default(bool);
			string ____arg4 = default(string);
			state.Enter();
			var length = buffer.ReadArrayHeader(ref state);
			for (var i = 0; i < length; i++)
			{
				switch (i)
				{
					case 0:
						if (this.f_Key is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
						{
							____arg0 = buffer.ReadString();
						}
						else
						{
							this.f_Key.Deserialize(ref buffer, ref state, ref ____arg0);
						}

						if (this.validateNull && ____arg0 == null) ThrowNullValueForNonNullableMember("Key");
						break;
					case 1:
						this.f_Scope.Deserialize(ref buffer, ref state, ref ____arg1);
						break;
					case 2:
						if (this.f_Description is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
						{
							____arg2 = buffer.ReadString();
						}
						else
						{
							this.f_Description.Deserialize(ref buffer, ref state, ref ____arg2);
						}

						if (this.validateNull && ____arg2 == null) ThrowNullValueForNonNullableMember("Description");
						break;
					case 3:
						____arg3 = buffer.ReadBoolean();
						break;
					case 4:
						if (this.f_DataSchema is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
						{
							____arg4 = buffer.ReadString();
						}
						else
						{
							this.f_DataSchema.Deserialize(ref buffer, ref state, ref ____arg4);
						}

						if (this.validateNull && ____arg4 == null) ThrowNullValueForNonNullableMember("DataSchema");
						break;
					default:
						buffer.Skip();
						break;
				}
			}

			// When validateRequired is on, any array shorter than 5 throws, so every member must
			// be present. When it is off, absent members keep the defaults set above: for example,
			// a 3-element array leaves Prefix false and DataSchema null.
			if (this.validateRequired && length < 5) ThrowMissingRequiredMember(length);

			state.Exit();

			// The object is created only after the required check, so a failed read never assigns
			// value.
			value = new global::Torridor.Data.PluginInterfaces.SettingDeclaration()
			{
				Key = ____arg0!,
				Scope = ____arg1,
				Description = ____arg2!,
				Prefix = ____arg3,
				DataSchema = ____arg4!
			};
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ThrowMissingRequiredMember(int count)
		{
			// Only two cases are named: a count of 0 reports Key, and any count from 1 to 4
			// reports DataSchema. For example, a 3-element payload produces a message about
			// DataSchema.
			var missing = count <= 0 ? "Key" : "DataSchema";
			throw new global::MessagePack.MessagePackSerializationException("Required member '" + missing + "' of 'global::Torridor.Data.PluginInterfaces.SettingDeclaration' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMember(string member)
		{
			throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.PluginInterfaces.SettingDeclaration' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
		{
			throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.PluginInterfaces.SettingDeclaration' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}
	}

	#nullable disable
	#pragma warning restore CS9182
}
