using System;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A growable byte array that encodes and decodes text with its charset.
	/// </summary>
	internal sealed class ByteBuffer {
		private MemoryStream data = new MemoryStream();
		private string charset = "";

		public ByteBuffer s(string text) {
			return H(CharsetCodec.GetEncoding(charset).GetBytes(text));
		}

		public ByteBuffer H(byte[] bytes) {
			data.Write(bytes, 0, bytes.Length);
			return this;
		}

		public void C(int value) {
			data.WriteByte((byte)value);
		}

		public ByteBuffer T(byte[] bytes) {
			Clear();
			return H(bytes);
		}

		public void E(string text) {
			Clear();
			s(text);
		}

		public void O(string value) {
			charset = (value == null) ? "" : value;
		}

		public byte[] m() {
			return data.ToArray();
		}

		public byte[] GetBuffer() {
			return data.GetBuffer();
		}

		public int Length() {
			return (int)data.Length;
		}

		public void Clear() {
			data.SetLength(0);
		}

		public string d() {
			return CharsetCodec.GetEncoding(charset).GetString(data.GetBuffer(), 0, Length());
		}

		public string Q() {
			return ByteSegments.Js(m());
		}
	}
}
