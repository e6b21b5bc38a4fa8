using System;

namespace App.Exceptions {
	/// <summary>
	///   byte[] and string with a component's charset; with no charset one char is one byte.
	/// </summary>
	internal static class CertificateTextDecoder {
		/// <summary>
		/// Null data gives "". Without a charset each byte becomes the char with the same code, so
		/// ToBytes reverses it exactly.
		/// </summary>
		public static string ToText(byte[] data, string charset) {
			if (data == null) return "";
			return (charset == null || charset.Length == 0) ? ByteSegments.Latin1String(data) : ByteSegments.Decode(data, charset);
		}

		public static byte[] ToBytes(string text, string charset) {
			if (text == null) return ClientContext.EmptyBytes;
			return (charset == null || charset.Length == 0) ? ByteSegments.Latin1Bytes(text) : ByteSegments.Encode(text, charset);
		}
	}
}
