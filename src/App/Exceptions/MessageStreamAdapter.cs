using System;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A Java-style input/output stream over a .NET Stream; it converts to and from System.IO.Stream.
	/// </summary>
	internal abstract class MessageStreamAdapter {
		protected internal Stream c;

		protected MessageStreamAdapter() {
		}

		protected MessageStreamAdapter(Stream stream) {
			c = stream;
		}

		public virtual int ReadByte() {
			return c.ReadByte();
		}

		public virtual int Read(byte[] b) {
			return ReadBlock(b, 0, b.Length);
		}

		public virtual int ReadBlock(byte[] b, int offset, int count) {
			return c.Read(b, offset, count);
		}

		public virtual int Available() {
			return c.CanSeek ? (int)(c.Length - c.Position) : 0;
		}

		public virtual void wx() {
			if (c != null) c.Close();
		}

		public virtual void WriteByte(int value) {
			c.WriteByte((byte)value);
		}

		public virtual void wP(byte[] b) {
			Write(b, 0, b.Length);
		}

		public virtual void Write(byte[] b, int offset, int count) {
			c.Write(b, offset, count);
		}

		public virtual void Flush() {
			c.Flush();
		}

		public static implicit operator MessageStreamAdapter(Stream stream) {
			if (stream == null) return null;
			View view = stream as View;
			return (view != null) ? view.adapter : new Wrapper(stream);
		}

		public static implicit operator Stream(MessageStreamAdapter adapter) {
			if (adapter == null) return null;
			return (adapter is Wrapper) ? adapter.c : new View(adapter);
		}

		private sealed class Wrapper : MessageStreamAdapter {
			internal Wrapper(Stream stream) : base(stream) {
			}
		}

		/// <summary>
		///   A Stream whose reads and writes go to the adapter.
		/// </summary>
		private sealed class View : Stream {
			internal MessageStreamAdapter adapter;

			internal View(MessageStreamAdapter adapter) {
				this.adapter = adapter;
			}

			public override bool CanRead { get { return adapter.c == null || adapter.c.CanRead; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return adapter.c == null || adapter.c.CanWrite; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

			public override int Read(byte[] buffer, int offset, int count) {
				int read = adapter.ReadBlock(buffer, offset, count);
				return (read < 0) ? 0 : read;
			}

			public override void Write(byte[] buffer, int offset, int count) {
				adapter.Write(buffer, offset, count);
			}

			public override void Flush() {
				adapter.Flush();
			}

			public override void Close() {
				adapter.wx();
				base.Close();
			}

			public override long Seek(long offset, SeekOrigin origin) {
				throw new NotSupportedException();
			}

			public override void SetLength(long value) {
				throw new NotSupportedException();
			}
		}
	}
}
