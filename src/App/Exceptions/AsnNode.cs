using System;
using System.Collections.Generic;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A node of the ASN.1 model of the S/MIME streams: ToDer() is its DER encoding; ToBer() its BER encoding
	///   with indefinite lengths, marking where streamed content goes. An absent node is left out.
	/// </summary>
	internal abstract class AsnNode {
		/// <summary>
		/// Only WriteConstructed skips absent children. A node encoded directly is written whatever
		/// this says.
		/// </summary>
		internal bool present = true;

		public void SetPresent(bool value) {
			present = value;
		}

		internal abstract void Encode(MemoryStream output, EncodedData streamed);

		public byte[] ToDer() {
			MemoryStream output = new MemoryStream();
			Encode(output, null);
			return output.ToArray();
		}

		public EncodedData ToBer() {
			EncodedData result = new EncodedData();
			MemoryStream output = new MemoryStream();
			Encode(output, result);
			result.Encoding = output.ToArray();
			return result;
		}

		internal static void WritePrimitive(MemoryStream output, int tag, byte[] content) {
			output.WriteByte((byte)tag);
			WriteLength(output, content.Length);
			output.Write(content, 0, content.Length);
		}

		/// <summary>
		///   A constructed node of the present children: definite length in DER, indefinite while streaming.
		/// </summary>
		internal static void WriteConstructed(MemoryStream output, int tag, EncodedData streamed, params AsnNode[] children) {
			// BER streaming: 0x80 opens an indefinite length, and the two zero octets after the
			// children close it.
			if (streamed != null) {
				output.WriteByte((byte)tag);
				output.WriteByte(0x80);
				foreach (AsnNode child in children) {
					if (child != null && child.present) child.Encode(output, streamed);
				}
				output.WriteByte(0);
				output.WriteByte(0);
				return;
			}
			// DER needs the length before the content, so the children are encoded into a buffer
			// first and then written with a definite length.
			MemoryStream content = new MemoryStream();
			foreach (AsnNode child in children) {
				if (child != null && child.present) child.Encode(content, null);
			}
			WritePrimitive(output, tag, content.ToArray());
		}

		private static void WriteLength(MemoryStream output, int length) {
			if (length < 128) {
				output.WriteByte((byte)length);
				return;
			}
			// Long form: 0x80 plus the count of length octets, then the length big-endian.
			// Example: 300 gives 82 01 2C.
			int octets = (length > 0xffffff) ? 4 : (length > 0xffff) ? 3 : (length > 0xff) ? 2 : 1;
			output.WriteByte((byte)(0x80 | octets));
			for (int i = octets - 1; i >= 0; i--) output.WriteByte((byte)(length >> (8 * i)));
		}
	}
}
