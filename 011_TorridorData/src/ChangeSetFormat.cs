using System;

namespace Torridor.Data;

/// <summary>
/// Framing of change-set container data: a sequence of entries, each a 7-bit encoded key length
/// followed by the key bytes, then a 7-bit encoded value length followed by the value bytes.
/// </summary>
internal static class ChangeSetFormat
{
   /// <summary>
   /// Reads the entry at <paramref name="position"/>, returning the key and value byte ranges and
   /// advancing <paramref name="position"/> past both. Returns false when the data is truncated or
   /// malformed.
   /// </summary>
   public static bool TryReadEntry (byte[] data, ref int position, out Range key, out Range value)
   {
      key = default;
      value = default;

      // kl < 0 rejects lengths whose fifth byte sets the sign bit.
      if (!TryRead7BitEncodedInt(data, ref position, out int kl) || kl < 0 || position + kl > data.Length)
         return false;

      key = position..(position + kl);
      position += kl;

      if (!TryRead7BitEncodedInt(data, ref position, out int vl) || vl < 0 || position + vl > data.Length)
         return false;

      value = position..(position + vl);
      position += vl;

      return true;
      }

   /// <summary>
   /// Reads a 7-bit encoded int (the scheme of the .NET binary writer) at
   /// <paramref name="position"/>, advancing it past the encoding. Returns false when the
   /// data is truncated or the encoding is longer than five bytes.
   /// </summary>
   public static bool TryRead7BitEncodedInt (byte[] data, ref int position, out int value)
   {
      value = 0;

      // Reads at most five bytes, using shifts 0, 7, 14, 21 and 28.
      for (int shift = 0; shift < 5 * 7; shift += 7)
      {
         // On false, position may already have moved past the bytes read so far.
         if (position >= data.Length)
            return false;

         byte b = data[position++];
         // Example: the bytes 0x96 0x01 give 0x16 | (1 << 7) = 150.
         value |= (b & 0x7f) << shift;

         if ((b & 0x80) == 0)
            return true;
         }

      // The fifth byte still had its continuation bit set.
      return false;
      }
   }
