/*
 * Parses header text into an ordered list of name and value entries, writes such a list back out,
 * and looks entries up by name. ParseHeaders joins folded lines and splits each header at its
 * first colon outside double quotes; Serialize writes each entry as one line. The constructor that
 * takes text parses it at once; otherwise SetText must come before Parse, which replaces the whole
 * list.
 */
using System;

namespace App.Exceptions {
	sealed class HeaderBlock {
		internal HeaderBlock() {
		}
		
		internal HeaderBlock(string text) {
			SetText(text);
			this.Parse();
		}
		
		private static bool IsWhitespace(char c) {
			return (c == ' ') || (c == '\t');
		}

        string text = "";
        ObjectList headers = new ObjectList();

		public void SetText(string value) {
			this.text = value;
		}

		public int Count() {
			return headers.Size();
		}

		public string GetName(int index) {
			return ((HeaderValue)headers.ItemAt(index)).GetName();
		}

		public string GetValue(int index) {
			return ((HeaderValue)headers.ItemAt(index)).GetValue();
		}

		public void Parse() {
			ParseHeaders(headers, text);
		}

		internal static string ParseName(string line) {
			// Lines starting with a space or tab are continuations and have no name; a line
			// without a colon is all name.
			if (line == null || line.Length == 0 || IsWhitespace(line[0])) return "";
			int end = line.IndexOf(':');
			if (end == -1) end = line.Length;
			return ByteSegments.Slice(line, 0, end);
		}
		
		internal static string ParseValue(string line) {
			// Continuation lines are returned whole. Otherwise the separator ": " is preferred, so
			// "X:  y" gives " y" with one leading space kept.
			if (line == null || line.Length == 0 || IsWhitespace(line[0])) return ByteSegments.Slice(line, 0);
			int index = line.IndexOf(": ");
			if (index != -1) return ByteSegments.Slice(line, index + 2);
			index = line.IndexOf(':');
			return (index == -1) ? "" : ByteSegments.Slice(line, index + 1);
		}

		public static void ParseHeaders(ObjectList list, string data) {
			list.Clear();

			if (data == null || data.Length == 0) return;

			int position = 0;
			while (position < data.Length) {
				String header = "";
				while (position < data.Length) {
					int end = data.IndexOf("\r\n", position);
					if (end == -1) {
						int start = position;
						position = data.Length;
						header += ByteSegments.Slice(data, start); 
						break;
					}
					header += ByteSegments.Slice(data, position, end);
					position = end + 2;
					// A CRLF followed by a space or tab folds the next line into this header,
					// keeping the CRLF; anything else ends the header.
					if (position == data.Length || !IsWhitespace(data[position])) break; //Next part of header is not a header continuation.
					header += "\r\n";
				}
				if (header.Length == 0) continue;
				int index = 0;
				bool quoted = false;
				while (index < header.Length) {
					char ch = header[index];
					if (ch == '\"') quoted = !quoted;
					if ((ch == ':') && (!quoted)) break;
					index++;
				}
				// Headers with no unquoted colon are dropped.
				if (index >= header.Length) {
					continue;
				}
				String name = ByteSegments.Slice(header, 0, index++).Trim();
				while (index < header.Length && IsWhitespace(header[index])) index++;
				String value = ByteSegments.Slice(header, index).Trim();
				// An entry with an empty name, such as one from a line starting with a colon, is
				// added to the previous entry's value instead of becoming its own header.
				if (name.Length == 0 && list.Size() > 0)
					((HeaderValue)list.Last()).AppendValue(value);
				else
					list.Append(new HeaderValue(name, value));
			}
		}

		public static string Serialize(ObjectList list) {
			String result = "";
			for (int i = 0; i < list.Size(); i++) {
				HeaderValue header = (HeaderValue)list.ItemAt(i);
				if (header.GetName().Length > 0) {
					result += header.GetName() + ":";
				}
				// Nameless entries come out as a line starting with a space, which ParseHeaders
				// would read back as a continuation of the previous header.
				result += " " + header.GetValue() + "\r\n";
			}
			return result;
		}

		public static bool Contains(ObjectList list, string name) {
			for (int i = 0; i < list.Size(); i++) {
				HeaderValue header = (HeaderValue)list.ItemAt(i);
				if (header.HasName(name)) {
					return true;
				}
			}
			return false;
		}
		
		public static HeaderValue Find(ObjectList list, string name) {
			if(list == null) return null;
			for (int i = 0; i < list.Size(); i++) {
				HeaderValue header = (HeaderValue)list.ItemAt(i);
				if (header.HasName(name)) {
					return header;
				}
			}
			return null;
		}
		
		public static string GetValueOf(ObjectList list, string name) {
			HeaderValue header = Find(list, name);
			if (header != null) return header.GetValue();
			return "";
		}
		
		/// <summary>
		/// Removes each CRLF that is followed by a space or tab or that ends the text, keeping the
		/// whitespace itself. For example, "a\r\n b\r\nc" becomes "a b\r\nc".
		/// </summary>
		public static string Unfold(string data) {
			string result = "";
			int position = 0;
			while (position < data.Length) {
				int end = data.IndexOf("\r\n", position);
				if (end < 0) {
					result += ByteSegments.Slice(data, position);
					position = data.Length;
				}
				else {
					result += ByteSegments.Slice(data, position, end);
					position = end + 2;
					if (position < data.Length && !IsWhitespace(data[position])) {
						result += "\r\n";
					}
				}
			}
			return result;
		}
	}

}
