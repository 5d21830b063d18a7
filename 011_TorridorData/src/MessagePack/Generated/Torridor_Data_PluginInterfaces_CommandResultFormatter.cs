/*
 * Converts a CommandResult struct to and from a three-element MessagePack array holding Message,
 * Open and Refusal in that order. Initialize must run before Serialize or Deserialize, because
 * both call through the member formatters that it fetches from the resolver. A string goes
 * straight to the buffer when the resolver hands back the built-in StringFormatter, and through
 * the resolved formatter otherwise. Reading is by array position, so the element order is the wire
 * contract that both directions share.
 */
using SerializerFoundation;
namespace MessagePack.Generated
{
	#pragma warning disable CS9182
	#nullable enable

	internal sealed class Torridor_Data_PluginInterfaces_CommandResultFormatter<TWriteBuffer, TReadBuffer> : IMessagePackFormatter<TWriteBuffer, TReadBuffer, Torridor.Data.PluginInterfaces.CommandResult> where TWriteBuffer : struct, SerializerFoundation.IWriteBuffer, allows ref struct where TReadBuffer : struct, SerializerFoundation.IReadBuffer, allows ref struct
	{
		/// <summary>
		/// All three fields start out null and stay that way until Initialize runs, so a Serialize
		/// or Deserialize call before it fails on its first call through one of them.
		/// </summary>
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Message = null!;
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, global::System.Guid> f_Open = null!;
		private IMessagePackFormatter<TWriteBuffer, TReadBuffer, string> f_Refusal = null!;

		public void Initialize(global::MessagePack.MessagePackFormatterResolver resolver)
		{
			this.f_Message = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
			this.f_Open = resolver.GetFormatter<TWriteBuffer, TReadBuffer, global::System.Guid>();
			this.f_Refusal = resolver.GetFormatter<TWriteBuffer, TReadBuffer, string>();
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Serialize(ref TWriteBuffer buffer, ref SerializeState state, global::Torridor.Data.PluginInterfaces.CommandResult value)
		{
			state.Enter();
			// A fixarray header takes one byte, so a one-byte reference is enough here. The count
			// 3 must match the number of members written below.
			buffer.Advance(global::MessagePack.MessagePackPrimitives.UnsafeWriteFixArrayHeader(ref buffer.GetReference(1), 3));
			// This type test lets the built-in string formatter be bypassed in favour of a direct
			// buffer write, while any other string formatter the resolver returns is still used.
			if (this.f_Message is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
			{
				buffer.WriteString(value.Message);
			}
			else
			{
				this.f_Message.Serialize(ref buffer, ref state, value.Message);
			}

			this.f_Open.Serialize(ref buffer, ref state, value.Open);
			if (this.f_Refusal is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
			{
				buffer.WriteString(value.Refusal);
			}
			else
			{
				this.f_Refusal.Serialize(ref buffer, ref state, value.Refusal);
			}

			state.Exit();
		}

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Deserialize(ref TReadBuffer buffer, ref DeserializeState state, ref global::Torridor.Data.PluginInterfaces.CommandResult value)
		{
			// A nil in place of the array is rejected because a struct cannot hold null.
			if (buffer.TryReadNil()) throw new global::MessagePack.MessagePackSerializationException("code Nil cannot deserialize into the non-nullable struct 'global::Torridor.Data.PluginInterfaces.CommandResult'.");
			// Reading starts from the caller's value, so any member whose index lies beyond the
			// array length keeps the value it had on entry. For example, a two-element array
			// leaves Refusal unchanged.
			var ____result = value;
			state.Enter();
			var length = buffer.ReadArrayHeader(ref state);
			for (var i = 0; i < length; i++)
			{
				switch (i)
				{
					case 0:
						if (this.f_Message is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
						{
							____result.Message = buffer.ReadString()!;
						}
						else
						{
							var tmp0 = ____result.Message;
							this.f_Message.Deserialize(ref buffer, ref state, ref tmp0);
							____result.Message = tmp0!;
						}

						break;
					case 1:
						var tmp1 = ____result.Open;
						this.f_Open.Deserialize(ref buffer, ref state, ref tmp1);
						____result.Open = tmp1;
						break;
					case 2:
						if (this.f_Refusal is global::MessagePack.Formatters.StringFormatter<TWriteBuffer, TReadBuffer>)
						{
							____result.Refusal = buffer.ReadString();
						}
						else
						{
							var tmp2 = ____result.Refusal;
							this.f_Refusal.Deserialize(ref buffer, ref state, ref tmp2);
							____result.Refusal = tmp2;
						}

						break;
					// Elements past index 2 are skipped, so a payload with extra trailing members
					// still reads.
					default:
						buffer.Skip();
						break;
				}
			}

			state.Exit();
			// The struct is written back only after the whole array has been read, so an exception
			// partway through leaves the caller's value as it was.
			value = ____result;
		}
	}

	#nullable disable
	#pragma warning restore CS9182
}
