/*
 * Maps a RouteDeclaration object to a four-element MessagePack array of Key, Template, Description
 * and AnyView, and back again. Initialize copies two resolver switches into fields. When
 * validateNull is on, both directions throw if Key, Template or Description is null. When
 * validateRequired is on, reading throws if the array has fewer than two elements. A null object
 * is written as nil, and nil is read back as null. Reading collects the elements into locals by
 * position and builds the object once at the end, so a read that throws never assigns a
 * half-filled instance.
 */
using SerializerFoundation;
namespace MessagePack.Generated
{
	#pragma warning disable CS9182
	#nullable enable

	internal sealed class Torridor_Data_PluginInterfaces_RouteDeclarationFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, Torridor.Data.PluginInterfaces.RouteDeclaration> where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
	{
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Key = null!;
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Template = null!;
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Description = null!;

		/// <summary>
		/// These flags are copied from the resolver once, in Initialize, so changing the resolver's
		/// settings afterwards does not affect this instance.
		/// </summary>
		private bool validateRequired;
		private bool validateNull;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
		{
			this.f_Key = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
			this.f_Template = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
			this.f_Description = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
			this.validateRequired = resolver.ValidateRequiredMembers;
			this.validateNull = resolver.ValidateNullableAnnotations;
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.PluginInterfaces.RouteDeclaration value)
		{
			if (value == null)
			{
				buffer.WriteNil();
				return;
			}

			state.Enter();
			// The 4 must equal the number of values written: three strings and the trailing
			// boolean.
			buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 4));
			// Each member is read once into a local, so the null check and the write see the same
			// value.
			var ____value__Key = value.Key;
			// When validateNull is off, a null string is passed to the writer as it is.
			if (____value__Key == null && this.validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Key");
			if (this.f_Key is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
			{
				buffer.WriteString(____value__Key);
			}
			else
			{
				this.f_Key.Serialize(ref buffer, ref state, ____value__Key);
			}

			var ____value__Template = value.Template;
			if (____value__Template == null && this.validateNull) ThrowNullValueForNonNullableMemberOnSerialize("Template");
			if (this.f_Template is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
			{
				buffer.WriteString(____value__Template);
			}
			else
			{
				this.f_Template.Serialize(ref buffer, ref state, ____value__Template);
			}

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

			// AnyView is written inline as a one-byte boolean, so a one-byte reference is enough.
			buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteBoolean(ref buffer.GetReference(1), value.AnyView));
			state.Exit();
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.PluginInterfaces.RouteDeclaration value)
		{
			if (buffer.TryReadNil())
			{
				value = null;
				return;
			}

			// These locals start at their defaults, so a member absent from a short array ends up
			// null or false in the new object.
			string ____arg0 = default(string);
			string ____arg1 = default(string);
			string ____arg2 = default(string);
			bool ____arg3 = default(bool);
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

						// The null check runs after the read, so a nil in the payload throws only
						// when validateNull is on. When it is off, the null is carried into the
						// object.
						if (this.validateNull && ____arg0 == null) ThrowNullValueForNonNullableMember("Key");
						break;
					case 1:
						if (this.f_Template is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
						{
							____arg1 = buffer.ReadString();
						}
						else
						{
							this.f_Template.Deserialize(ref buffer, ref state, ref ____arg1);
						}

						if (this.validateNull && ____arg1 == null) ThrowNullValueForNonNullableMember("Template");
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
					default:
						buffer.Skip();
						break;
				}
			}

			// Only Key and Template count as required. With validateRequired on, an array of
			// length 0 or 1 throws, while a length of 2 or 3 leaves Description and AnyView at
			// their defaults.
			if (this.validateRequired && length < 2) ThrowMissingRequiredMember(length);

			state.Exit();

			value = new global::Torridor.Data.PluginInterfaces.RouteDeclaration()
			{
				Key = ____arg0!,
				Template = ____arg1!,
				Description = ____arg2!,
				AnyView = ____arg3
			};
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ThrowMissingRequiredMember(int count)
		{
			// The missing member is inferred from the element count: 0 elements means Key was
			// absent, and 1 element means Template was absent.
			var missing = count <= 0 ? "Key" : "Template";
			throw new global::MessagePack.MessagePackSerializationException("Required member '" + missing + "' of 'global::Torridor.Data.PluginInterfaces.RouteDeclaration' is missing from the payload (required member validation, MessagePackFormatterResolver validateRequiredMembers, on by default)");
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMember(string member)
		{
			throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.PluginInterfaces.RouteDeclaration' is declared non-nullable but the payload contains nil (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}

		/// <summary>
		/// This helper is used on the write path. Its message blames the object's value, whereas
		/// the read helper's message blames the payload.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private static void ThrowNullValueForNonNullableMemberOnSerialize(string member)
		{
			throw new global::MessagePack.MessagePackSerializationException("Member '" + member + "' of 'global::Torridor.Data.PluginInterfaces.RouteDeclaration' is declared non-nullable but its value is null (nullable annotation validation, MessagePackFormatterResolver validateNullableAnnotations, on by default)");
		}
	}

	#nullable disable
	#pragma warning restore CS9182
}
