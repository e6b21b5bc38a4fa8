using System;

namespace App.Exceptions {
	/// <summary>
	///   byte[] and string with a component's charset; with no charset one char is one byte.
	/// </summary>
	internal static class CertificateTextDecoder {
		public static string b(byte[] data, string charset) {
			if (data == null) return "";
			return (charset == null || charset.Length == 0) ? ByteSegments.Js(data) : ByteSegments.MM(data, charset);
		}

		public static byte[] i(string text, string charset) {
			if (text == null) return ClientContext.f;
			return (charset == null || charset.Length == 0) ? ByteSegments.JP(text) : ByteSegments.Mn(text, charset);
		}
	}
}
