using System;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A growable byte array that encodes and decodes text with its charset.
	/// </summary>
	internal sealed class ByteBuffer {
		private MemoryStream data = new MemoryStream();
		private string charset = "";

		public ByteBuffer AppendText(string text) {
			return Append(CharsetCodec.GetEncoding(charset).GetBytes(text));
		}

		public ByteBuffer Append(byte[] bytes) {
			data.Write(bytes, 0, bytes.Length);
			return this;
		}

		public void AppendByte(int value) {
			data.WriteByte((byte)value);
		}

		public ByteBuffer SetBytes(byte[] bytes) {
			Clear();
			return Append(bytes);
		}

		public void SetText(string text) {
			Clear();
			AppendText(text);
		}

		public void SetCharset(string value) {
			charset = (value == null) ? "" : value;
		}

		public byte[] ToArray() {
			return data.ToArray();
		}

		public byte[] GetBuffer() {
			// The array may be longer than Length(); only its first Length() bytes are content.
			return data.GetBuffer();
		}

		public int Length() {
			return (int)data.Length;
		}

		public void Clear() {
			// Keeps the capacity, which SetBytes and SetText then reuse.
			data.SetLength(0);
		}

		public string Decode() {
			// Reads the underlying array in place, bounded by Length(), without copying it.
			return CharsetCodec.GetEncoding(charset).GetString(data.GetBuffer(), 0, Length());
		}

		public string ToLatin1String() {
			return ByteSegments.Latin1String(ToArray());
		}
	}
}
