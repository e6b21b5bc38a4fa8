using System;
using System.IO;

namespace App.Exceptions {
	/// <summary>
	///   A Java-style input/output stream over a .NET Stream; it converts to and from System.IO.Stream.
	/// </summary>
	internal abstract class MessageStreamAdapter {
		protected internal Stream stream;

		protected MessageStreamAdapter() {
		}

		protected MessageStreamAdapter(Stream stream) {
			this.stream = stream;
		}

		public virtual int ReadByte() {
			return stream.ReadByte();
		}

		public virtual int Read(byte[] b) {
			return ReadBlock(b, 0, b.Length);
		}

		public virtual int ReadBlock(byte[] b, int offset, int count) {
			return stream.Read(b, offset, count);
		}

		public virtual int Available() {
			// Only a seekable stream can tell what is left. Other streams report 0, which does not
			// mean the end was reached.
			return stream.CanSeek ? (int)(stream.Length - stream.Position) : 0;
		}

		public virtual void Close() {
			if (stream != null) stream.Close();
		}

		public virtual void WriteByte(int value) {
			stream.WriteByte((byte)value);
		}

		public virtual void Write(byte[] b) {
			Write(b, 0, b.Length);
		}

		public virtual void Write(byte[] b, int offset, int count) {
			stream.Write(b, offset, count);
		}

		public virtual void Flush() {
			stream.Flush();
		}

		public static implicit operator MessageStreamAdapter(Stream stream) {
			if (stream == null) return null;
			View view = stream as View;
			// Round trips add no layers: a View converts back to its own adapter, so Stream to
			// adapter to Stream returns the first Stream.
			return (view != null) ? view.adapter : new Wrapper(stream);
		}

		public static implicit operator Stream(MessageStreamAdapter adapter) {
			if (adapter == null) return null;
			// A Wrapper gives back the Stream it wraps instead of a new View.
			return (adapter is Wrapper) ? adapter.stream : new View(adapter);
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

			/// <summary>
			/// An adapter with no underlying stream handles I/O itself, so both directions are
			/// reported as possible.
			/// </summary>
			public override bool CanRead { get { return adapter.stream == null || adapter.stream.CanRead; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return adapter.stream == null || adapter.stream.CanWrite; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }

			public override int Read(byte[] buffer, int offset, int count) {
				int read = adapter.ReadBlock(buffer, offset, count);
				// Stream.Read must not return a negative count, so an adapter's -1 at the end
				// becomes 0.
				return (read < 0) ? 0 : read;
			}

			public override void Write(byte[] buffer, int offset, int count) {
				adapter.Write(buffer, offset, count);
			}

			public override void Flush() {
				adapter.Flush();
			}

			/// <summary>
			/// Closes the adapter first and then this Stream, so both sides end closed.
			/// </summary>
			public override void Close() {
				adapter.Close();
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
