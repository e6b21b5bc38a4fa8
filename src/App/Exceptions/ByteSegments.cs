using System;
using System.Text;

namespace App.Exceptions {
	/// <summary>
	///   String and byte helpers: one char is one byte (Latin-1), Java-style substrings, base64 and charsets.
	/// </summary>
	internal static class ByteSegments {
		public static byte[] Latin1Bytes(string text) {
			if (text == null) return ClientContext.EmptyBytes;
			byte[] bytes = new byte[text.Length];
			// Each char keeps only its low 8 bits, so chars above 0xFF lose their high byte.
			for (int i = 0; i < bytes.Length; i++) bytes[i] = (byte)text[i];
			return bytes;
		}

		public static string Latin1String(byte[] data) {
			if (data == null) return "";
			char[] chars = new char[data.Length];
			for (int i = 0; i < chars.Length; i++) chars[i] = (char)data[i];
			return new string(chars);
		}

		/// <summary>
		///   The charset name that fits the content: us-ascii, utf-8 or iso-8859-1.
		/// </summary>
		public static string DetectCharset(byte[] data) {
			bool ascii = true;
			foreach (byte value in data) {
				if (value > 127) ascii = false;
			}
			// ASCII is tested first, then strict UTF-8, which throws on invalid bytes. Anything
			// else is taken as Latin-1, which decodes every byte.
			if (ascii) return "us-ascii";
			try {
				new UTF8Encoding(false, true).GetString(data);
				return "utf-8";
			} catch (ArgumentException) {
				return "iso-8859-1";
			}
		}

		public static byte[] Encode(string text, string charset) {
			return CharsetCodec.GetEncoding(charset).GetBytes(text == null ? "" : text);
		}

		public static string Decode(byte[] data, string charset) {
			return CharsetCodec.GetEncoding(charset).GetString(data);
		}

		public static byte[] FromBase64(string base64) {
			try {
				return Convert.FromBase64String(base64.Trim());
			} catch (FormatException) {
				// Malformed base64 gives an empty array, not an exception.
				return ClientContext.EmptyBytes;
			}
		}

		public static byte[] ToBase64(byte[] data, int offset, int count, bool lineBreaks) {
			// With line breaks, lines are 76 characters.
			return Latin1Bytes(Convert.ToBase64String(data, offset, count, lineBreaks ? Base64FormattingOptions.InsertLineBreaks : Base64FormattingOptions.None));
		}

		public static string EncodeText(int format, string data) {
			return Latin1String(EncodeBytes(format, Latin1Bytes(data)));
		}

		public static byte[] EncodeBytes(int format, byte[] data) {
			// A fresh encoder per call, so nothing is shared and no lock is taken.
			ByteEncoder encoder = new ByteEncoder(null, null);
			encoder.SetFormat(format);
			encoder.SetDecoded(data);
			encoder.Encode();
			return encoder.GetEncoded();
		}

		public static byte[] DecodeBytes(int format, byte[] data) {
			ByteEncoder encoder = new ByteEncoder(null, null);
			encoder.SetFormat(format);
			encoder.SetEncoded(data);
			encoder.Decode();
			return encoder.GetDecoded();
		}

		/// <summary>
		///   Text decoded with a format of ByteEncoder (3: URL encoding).
		/// </summary>
		public static string DecodeText(int format, string text) {
			return Latin1String(DecodeBytes(format, Latin1Bytes(text)));
		}

		public static bool EqualsIgnoreCase(string first, string second) {
			// Two nulls are equal; null never equals a string.
			if (first == null || second == null) return first == second;
			return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsEmpty(string s) {
			return s == null || s.Length == 0;
		}

		public static string EmptyIfNull(string s) {
			return (s == null) ? "" : s;
		}

		public static string Slice(string s, int begin, int end) {
			// Java-style, with end exclusive: Slice("abcdef", 1, 3) gives "bc".
			return s.Substring(begin, end - begin);
		}

		public static string Slice(string s, int begin) {
			return s.Substring(begin);
		}

		public static byte[] SubArray(byte[] src, int offset, int count) {
			byte[] copy = new byte[count];
			Array.Copy(src, offset, copy, 0, count);
			return copy;
		}

		public static byte[] CopyOf(byte[] data) {
			return (data == null) ? null : (byte[])data.Clone();
		}

		public static string[] Split(string s, string separator) {
			return s.Split(new string[] {separator}, StringSplitOptions.None);
		}

		public static string[] SplitOnAny(string s, string separators, bool trim) {
			// Splits on each char of separators, and empty parts are kept.
			string[] parts = s.Split(separators.ToCharArray());
			if (trim) {
				for (int i = 0; i < parts.Length; i++) parts[i] = parts[i].Trim();
			}
			return parts;
		}

		public static string IntToString(int value) {
			return value.ToString();
		}

		public static long ParseHex(string hex) {
			return Convert.ToInt64(hex.Trim(), 16);
		}

		public static byte[] ToBigEndian(int value, int length) {
			byte[] bytes = new byte[length];
			// Most significant byte first; bytes beyond length are dropped. ToBigEndian(258, 4)
			// gives 00 00 01 02.
			for (int i = length - 1; i >= 0; i--, value >>= 8) bytes[i] = (byte)value;
			return bytes;
		}

		/// <summary>
		///   PEM armour: the label's BEGIN line, the base64 text at 64 columns, the END line.
		/// </summary>
		public static byte[] ToPem(byte[] der, string label) {
			StringBuilder pem = new StringBuilder("-----BEGIN " + label + "-----\r\n");
			string text = Convert.ToBase64String(der);
			// 64 columns per line, each ended by CRLF; the last line may be shorter.
			for (int i = 0; i < text.Length; i += 64) pem.Append(text, i, Math.Min(64, text.Length - i)).Append("\r\n");
			return Latin1Bytes(pem.Append("-----END " + label + "-----\r\n").ToString());
		}

		/// <summary>
		///   A single-line header value: null becomes "", CR and LF are removed.
		/// </summary>
		public static string SanitizeValue(string value) {
			return (value == null) ? "" : value.Replace("\r", "").Replace("\n", "");
		}

		public static string NormalizePath(string path) {
			return path.Replace('\\', '/');
		}
	}
}
