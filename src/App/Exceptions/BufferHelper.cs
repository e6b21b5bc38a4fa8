using System;

namespace App.Exceptions {
	internal static class BufferHelper {
		/// <summary>
		///   A message body for DATA/POST: bare CR and LF become CRLF.
		/// </summary>
		public static ByteBuffer NormalizeLineBreaks(ByteBuffer body) {
			byte[] data = body.ToArray();
			ByteBuffer result = new ByteBuffer();
			for (int i = 0; i < data.Length; i++) {
				// CR LF stays one CRLF, and a bare CR or LF becomes CRLF, so a\rb\n gives a CRLF b
				// CRLF.
				if (data[i] == 13) {
					result.Append(ClientContext.CrLf);
					if (i + 1 < data.Length && data[i + 1] == 10) i++;
				} else if (data[i] == 10) {
					result.Append(ClientContext.CrLf);
				} else {
					result.AppendByte(data[i]);
				}
			}
			return result;
		}

		public static string TrimmedOrEmpty(string value) {
			return (value == null) ? "" : value.Trim();
		}
	}
}
