using System;

namespace App.Exceptions {
	/// <summary>
	///   Decodes base64 text block by block, carrying incomplete quads to the next block, ending a quad at its
	///   padding, and skipping line breaks and other characters outside the alphabet.
	/// </summary>
	internal sealed class Base64Encoder {
		/// <summary>
		/// carry holds up to four 6-bit values of an unfinished quad, across Decode calls.
		/// </summary>
		private int carry = 0;
		private int carryCount = 0;

		public byte[] Decode(byte[] buffer, int offset, int count) {
			ByteBuffer output = new ByteBuffer();
			for (int i = offset; i < offset + count; i++) {
				int value = Value(buffer[i]);
				if (buffer[i] == '=') {
					// Padding ends the quad: two values make one byte and three make two. A lone
					// value is dropped, and the quad resets.
					if (carryCount == 2) output.AppendByte(carry >> 4);
					if (carryCount == 3) {
						output.AppendByte(carry >> 10);
						output.AppendByte(carry >> 2);
					}
					carry = carryCount = 0;
					continue;
				}
				// Characters outside the alphabet, line breaks included, are skipped without
				// error.
				if (value < 0) continue;
				carry = (carry << 6) | value;
				if (++carryCount == 4) {
					output.AppendByte(carry >> 16);
					output.AppendByte(carry >> 8);
					output.AppendByte(carry);
					carry = carryCount = 0;
				}
			}
			return output.ToArray();
		}

		private static int Value(byte ch) {
			if (ch >= 'A' && ch <= 'Z') return ch - 'A';
			if (ch >= 'a' && ch <= 'z') return ch - 'a' + 26;
			if (ch >= '0' && ch <= '9') return ch - '0' + 52;
			if (ch == '+') return 62;
			if (ch == '/') return 63;
			return -1;
		}
	}
}
