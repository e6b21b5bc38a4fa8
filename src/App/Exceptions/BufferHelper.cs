using System;

namespace App.Exceptions {
	internal static class BufferHelper {
		/// <summary>
		///   A message body for DATA/POST: bare CR and LF become CRLF.
		/// </summary>
		public static ByteBuffer A(ByteBuffer body) {
			byte[] data = body.m();
			ByteBuffer result = new ByteBuffer();
			for (int i = 0; i < data.Length; i++) {
				if (data[i] == 13) {
					result.H(ClientContext.hy);
					if (i + 1 < data.Length && data[i + 1] == 10) i++;
				} else if (data[i] == 10) {
					result.H(ClientContext.hy);
				} else {
					result.C(data[i]);
				}
			}
			return result;
		}

		public static string u(string value) {
			return (value == null) ? "" : value.Trim();
		}
	}
}
