/*
 * Wraps a file stream opened by a mode string, with a Read that reports end of file as -1 and a
 * line reader that works one byte at a time.
 */
using System;
using System.IO;

namespace App.Exceptions {
	sealed class RandomAccessStream {
		internal RandomAccessStream() {
		}
		
		internal RandomAccessStream(string path, string mode) {
			Open(path, mode);
		}

        private Stream stream;

		void Open(string path , string mode) {
			try {
				// r opens an existing file read-only while letting others still write it; w and rw
				// create the file if it is missing; any other mode throws IOException.
				if (mode.Equals("r")) {
					stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}
				else if (mode.Equals("w")) {
					stream = File.OpenWrite(path);
				}
				else if(mode.Equals("rw")) {
					stream = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);
				}
				else throw new IOException("Invalid argument to RandomAccessFile constructor.");
			}
			catch(UnauthorizedAccessException ex) {
				throw new IOException(ex.Message);
			}
		}
		
		public void Close() {
			stream.Close();
		}

		public int Read(byte[] buffer, int offset, int count) {
			if (count == 0) return 0;
			int read = stream.Read(buffer, offset, count);
			return read == 0 ? -1 : read;
		}

		public string ReadLine() {
			ByteBuffer line = new ByteBuffer();
			int value;
			while ((value = stream.ReadByte()) != -1) {
				if (value == '\r') {
					value = stream.ReadByte();
					// A lone CR also ends the line, and the byte after it is pushed back by moving
					// Position. CRLF, CR and LF each end exactly one line.
					if (value != '\n' && value != -1) stream.Position -= 1;
					break;
				}
				else if (value == '\n') {
					break;
				}
				line.AppendByte(value);
			}
			return ByteSegments.Latin1String(line.ToArray());
		}

		public void Seek(long position) {
			stream.Seek(position, SeekOrigin.Begin);
		}

		public void SetLength(long length) {
			try {
				stream.SetLength(length);
			}
			catch(Exception ex) {
				// A failed resize is ignored when the stream already has the wanted length.
				if (stream.Length == length) return;
				throw ex;
			}
		}

		public void Write(byte[] data) {
			Write(data, 0, data.Length);
		}

		public void Write(byte[] data, int offset, int count) {
			stream.Write(data, offset, count);
		}
	}

}
