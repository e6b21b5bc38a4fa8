using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace App.Exceptions {
	/// <summary>
	///   Encodes and decodes data by format number: 1 Base64, 2 quoted-printable, 3 URL (decoding), 6 MD5,
	///   7 SHA-1, 8 hex;
	///   and mailbox names in IMAP's modified UTF-7.
	/// </summary>
	internal class ByteEncoder {
		internal int format = 1;
		private byte[] decoded = ClientContext.EmptyBytes;
		private byte[] encoded = ClientContext.EmptyBytes;
		private bool wrapLines = false;
		private bool strict = true;
		private bool modifiedUtf7 = false;

		internal ByteEncoder(object owner, object syncRoot) {
		}

		public void SetFormat(int format) {
			this.format = format;
		}

		public void SetDecoded(byte[] data) {
			decoded = data;
		}

		public void SetEncoded(byte[] data) {
			encoded = data;
		}

		public byte[] GetEncoded() {
			return encoded;
		}

		public byte[] GetDecoded() {
			return decoded;
		}

		public void SetWrapLines(bool value) {
			wrapLines = value;
		}

		public void SetStrict(bool value) {
			strict = value;
		}

		public void SetModifiedUtf7(bool value) {
			modifiedUtf7 = value;
		}

		public void DoAction(int action) {
			// Action 2 encodes; any other value decodes.
			if (action == 2) Encode();
			else Decode();
		}

		public void Encode() {
			switch (format) {
				case 1: encoded = ByteSegments.ToBase64(decoded, 0, decoded.Length, wrapLines); break;
				// Formats 6 and 7 are one-way hashes: Decode has no case for them and throws.
				case 6: encoded = MD5.Create().ComputeHash(decoded); break;
				case 7: encoded = SHA1.Create().ComputeHash(decoded); break;
				case 8: {
					StringBuilder hex = new StringBuilder();
					// Lowercase hex, two digits per byte.
					foreach (byte value in decoded) hex.Append(value.ToString("x2"));
					encoded = ByteSegments.Latin1Bytes(hex.ToString());
					break;
				}
				// Formats 2 and 3 decode only, so encoding with them lands here.
				default: throw new EngineException(104, "Unsupported encoding format: " + format);
			}
		}

		public void Decode() {
			string text = ByteSegments.Latin1String(encoded);
			try {
				switch (format) {
					case 1: {
						StringBuilder clean = new StringBuilder();
						foreach (char ch in text) {
							// Strict mode throws on anything but base64 characters and whitespace.
							// Otherwise such characters are dropped.
							if (char.IsLetterOrDigit(ch) || ch == '+' || ch == '/' || ch == '=') clean.Append(ch);
							else if (strict && !char.IsWhiteSpace(ch)) throw new FormatException();
						}
						decoded = Convert.FromBase64String(clean.ToString());
						break;
					}
					case 2: decoded = new QuotedPrintableDecoder().DecodeBlock(encoded, 0, encoded.Length); break;
					case 3: decoded = System.Net.WebUtility.UrlDecodeToBytes(encoded, 0, encoded.Length); break;
					case 8: {
						text = text.Trim();
						// An odd trailing digit is dropped: five digits give two bytes.
						decoded = new byte[text.Length / 2];
						for (int i = 0; i < decoded.Length; i++) decoded[i] = Convert.ToByte(text.Substring(i * 2, 2), 16);
						break;
					}
					default: throw new EngineException(104, "Unsupported encoding format: " + format);
				}
			} catch (FormatException) {
				throw new EngineException(105, "Invalid encoded data.");
			}
		}

		/// <summary>
		///   Two hex digits at raw[pos] to a byte.
		/// </summary>
		public static byte HexByte(byte[] raw, int pos) {
			return Convert.ToByte(ByteSegments.Latin1String(new byte[] {raw[pos], raw[pos + 1]}), 16);
		}

		/// <summary>
		///   Encodes a mailbox name in modified UTF-7 (RFC 3501 5.1.3), or UTF-7 (RFC 2152) unless set.
		/// </summary>
		public string EncodeUtf7(string name) {
			char shift = modifiedUtf7 ? '&' : '+';
			StringBuilder result = new StringBuilder();
			int i = 0;
			while (i < name.Length) {
				char ch = name[i];
				// Printable ASCII is written literally. The shift char itself is written as the
				// shift char plus '-', e.g. & becomes &-.
				if (ch >= 0x20 && ch <= 0x7e) {
					result.Append(ch);
					if (ch == shift) result.Append('-');
					i++;
					continue;
				}
				int start = i;
				while (i < name.Length && (name[i] < 0x20 || name[i] > 0x7e)) i++;
				string base64 = Convert.ToBase64String(Encoding.BigEndianUnicode.GetBytes(name.Substring(start, i - start))).TrimEnd('=');
				result.Append(shift).Append(modifiedUtf7 ? base64.Replace('/', ',') : base64).Append('-');
			}
			return result.ToString();
		}

		public string DecodeUtf7(string name) {
			char shift = modifiedUtf7 ? '&' : '+';
			StringBuilder result = new StringBuilder();
			int i = 0;
			while (i < name.Length) {
				char ch = name[i++];
				if (ch != shift) {
					result.Append(ch);
					continue;
				}
				int end = name.IndexOf('-', i);
				// A shift char with no '-' after it cannot be decoded.
				if (end < 0) throw new IOException("Unterminated UTF-7 sequence in " + name);
				string base64 = name.Substring(i, end - i);
				// An empty run (the shift char then '-') stands for the shift char itself.
				if (base64.Length == 0) {
					result.Append(shift);
				} else {
					if (modifiedUtf7) base64 = base64.Replace(',', '/');
					// Restores the padding stripped on encode, up to a multiple of four.
					base64 = base64.PadRight((base64.Length + 3) / 4 * 4, '=');
					try {
						result.Append(Encoding.BigEndianUnicode.GetString(Convert.FromBase64String(base64)));
					} catch (FormatException e) {
						throw new IOException("Invalid UTF-7 sequence in " + name, e);
					}
				}
				i = end + 1;
			}
			return result.ToString();
		}
	}
}
