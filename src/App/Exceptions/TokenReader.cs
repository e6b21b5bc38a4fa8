using System;
using System.Text;

namespace App.Exceptions {
	/// <summary>
	///   Reads the tokens of an IMAP response: atoms, quoted strings, literals ({n} CRLF and n characters)
	///   and whole parenthesised groups.
	/// </summary>
	internal sealed class TokenReader {
		private string text;
		private int pos = 0;

		internal TokenReader(string line) {
			text = (line == null) ? "" : line;
		}

		internal TokenReader(string parenthesised, bool stripOuter) {
			text = (parenthesised == null) ? "" : parenthesised.Trim();
			// Trimmed first so surrounding spaces don't hide the parentheses. At most one outer
			// pair is removed.
			if (stripOuter && text.StartsWith("(") && text.EndsWith(")")) text = text.Substring(1, text.Length - 2);
		}

		private void SkipSpaces() {
			while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
		}

		public bool HasMore() {
			SkipSpaces();
			return pos < text.Length;
		}

		/// <summary>
		///   The next token, a quoted string without its quotes; "" at the end.
		/// </summary>
		public string Next() {
			return Next(false);
		}

		/// <summary>
		///   The next token; a quoted string keeps its quotes only when asked.
		/// </summary>
		public string Next(bool keepQuotes) {
			SkipSpaces();
			if (pos >= text.Length) return "";
			int start = pos;
			char ch = text[pos];
			if (ch == '"') {
				pos = SkipQuoted(text, pos);
				string raw = text.Substring(start, pos - start);
				return keepQuotes ? raw : Unquote(raw);
			}
			if (ch == '(') {
				// Quoted strings and literals are stepped over whole, so parentheses inside them
				// don't change depth. An unclosed group runs to the end of the text.
				int depth = 0;
				while (pos < text.Length) {
					ch = text[pos];
					if (ch == '"') {
						pos = SkipQuoted(text, pos);
						continue;
					}
					if (ch == '{' && LiteralEnd(text, pos) > 0) {
						pos = LiteralEnd(text, pos);
						continue;
					}
					pos++;
					if (ch == '(') depth++;
					else if (ch == ')' && --depth == 0) break;
				}
				return text.Substring(start, pos - start);
			}
			if (ch == '{' && LiteralEnd(text, pos) > 0) {
				pos = LiteralEnd(text, pos);
				// The value starts after the line break that follows {n}: "{3}\r\nabc" gives
				// "abc".
				start = text.IndexOf('\n', start) + 1;
				return text.Substring(start, pos - start);
			}
			pos = SkipAtom(text, pos);
			// A char that stops an atom, such as ')', comes back as a one-char token, so each call
			// moves forward.
			if (pos == start) pos++;
			return text.Substring(start, pos - start);
		}

		/// <summary>
		///   The end of the literal ({n} CRLF and n characters) at pos, or -1 when there is none.
		/// </summary>
		private static int LiteralEnd(string s, int pos) {
			int end = SkipAtom(s, pos);
			int length;
			// Needs {digits} directly followed by CRLF. For "{3}\r\nabc" at 0, end is 3, length 3,
			// and the literal ends at 8.
			if (s[end - 1] != '}' || !int.TryParse(s.Substring(pos + 1, end - pos - 2), out length) || string.CompareOrdinal(s, end, "\r\n", 0, 2) != 0) return -1;
			// A literal longer than the remaining text is cut at its end.
			return Math.Min(s.Length, end + 2 + length);
		}

		/// <summary>
		///   The last token of the rest of the line, looking into parenthesised groups, unquoted.
		/// </summary>
		public string LastToken() {
			string last = "";
			while (true) {
				while (pos < text.Length && (char.IsWhiteSpace(text[pos]) || text[pos] == '(' || text[pos] == ')')) pos++;
				if (pos >= text.Length) return last;
				int start = pos;
				pos = (text[pos] == '"') ? SkipQuoted(text, pos) : SkipAtom(text, pos);
				last = Unquote(text.Substring(start, pos - start));
			}
		}

		private static int SkipQuoted(string s, int pos) {
			pos++;
			while (pos < s.Length && s[pos] != '"') {
				// A backslash escapes the next char, so \" does not end the string.
				if (s[pos] == '\\') pos++;
				pos++;
			}
			// An unterminated string runs to the end of the text.
			return Math.Min(pos + 1, s.Length);
		}

		private static int SkipAtom(string s, int pos) {
			// Inside [...] spaces and parentheses stay part of the atom, as in BODY[HEADER.FIELDS
			// (DATE)].
			int brackets = 0;
			while (pos < s.Length) {
				char ch = s[pos];
				if (ch == '[') brackets++;
				else if (ch == ']') brackets--;
				else if (brackets <= 0 && (char.IsWhiteSpace(ch) || ch == '(' || ch == ')')) break;
				pos++;
			}
			return pos;
		}

		private static string Unquote(string token) {
			// Tokens not starting with a quote come back unchanged.
			if (token.Length < 2 || token[0] != '"') return token;
			StringBuilder result = new StringBuilder();
			int end = token.EndsWith("\"") ? token.Length - 1 : token.Length;
			for (int i = 1; i < end; i++) {
				// A backslash with nothing after it is kept as is.
				if (token[i] == '\\' && i + 1 < end) i++;
				result.Append(token[i]);
			}
			return result.ToString();
		}

		/// <summary>
		///   An IMAP astring: left as an atom when allowed and possible, else quoted.
		/// </summary>
		public static string ToAString(string s, bool allowAtom) {
			// An empty string never stays an atom; it becomes "".
			bool atom = allowAtom && s.Length > 0;
			foreach (char ch in s) {
				// Controls, space, DEL, non-ASCII and the listed specials force quoting.
				if (ch <= ' ' || ch >= 127 || "(){%*\"\\]".IndexOf(ch) >= 0) atom = false;
			}
			// Backslashes are escaped before quotes, so the escapes just added are not doubled.
			return atom ? s : "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		/// <summary>
		///   Reads one token at start into output, unquoted; returns the position after it.
		/// </summary>
		public static int ReadToken(string s, int start, TextBuffer output) {
			int end = (start < s.Length && s[start] == '"') ? SkipQuoted(s, start) : SkipAtom(s, start);
			output.Append(Unquote(s.Substring(start, end - start)));
			return end;
		}
	}
}
