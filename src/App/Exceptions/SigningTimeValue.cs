using System;
using System.Globalization;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A UTCTime, the value of the signing-time attribute.
	/// </summary>
	internal sealed class SigningTimeValue : AsnNode {
		/// <summary>
		/// Starts at construction time. SetNow moves it to the moment of signing.
		/// </summary>
		private DateTime time = DateTime.UtcNow;

		public void SetNow() {
			time = DateTime.UtcNow;
		}

		internal override void Encode(MemoryStream output, EncodedData streamed) {
			// Two digits each for year, month, day, hour, minute and second, then Z for UTC.
			// InvariantCulture keeps the digits ASCII.
			WritePrimitive(output, 0x17, ByteSegments.Latin1Bytes(time.ToString("yyMMddHHmmss", CultureInfo.InvariantCulture) + "Z"));
		}
	}
}
