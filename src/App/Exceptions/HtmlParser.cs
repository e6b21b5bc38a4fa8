using System;
using System.Globalization;
using System.Text;

namespace App.Exceptions {
	/// <summary>
	///   A tolerant HTML parser: text is gathered by Parse and reported to the IHtmlHandler at Flush as
	///   text, tags (with Attributes), entities, comments, declarations and processing instructions.
	/// </summary>
	internal class HtmlParser : ClientContext {
		/// <summary>
		/// Holds the attributes of the last start tag only. It is refilled for each tag, before
		/// AppendStartTag.
		/// </summary>
		public ObjectList Attributes = new ObjectList();
		private IHtmlHandler handler;
		private StringBuilder input = new StringBuilder();
		private bool comments = false;
		/// <summary>
		/// The depth of open pre elements. Outside pre, whitespace-only text is passed on as it is.
		/// </summary>
		private int pre = 0;

		public HtmlParser(object owner, object syncRoot) : base(syncRoot) {
			handler = owner as IHtmlHandler;
		}

		/// <summary>
		/// HTMLComments is false by default, so comments are skipped unless it is set.
		/// </summary>
		protected internal override string ReadSetting(CommandArgs args) {
			if (!args.NameIs("HTMLComments")) return base.ReadSetting(args);
			if (args.IsQuery()) return comments ? "True" : "False";
			comments = args.GetBool();
			return "";
		}

		/// <summary>
		/// Keeps the HTMLComments setting.
		/// </summary>
		public void Reset() {
			input.Length = 0;
			Attributes.Clear();
			pre = 0;
		}

		/// <summary>
		/// Only buffers. Nothing reaches the handler until Flush.
		/// </summary>
		public void Parse(char[] buffer, int offset, int count) {
			input.Append(buffer, offset, count);
		}

		/// <summary>
		/// Parses all buffered input. A construct without its terminator runs to the end of the
		/// input.
		/// </summary>
		public void Flush(bool strict) {
			string s = input.ToString();
			input.Length = 0;
			int i = 0;
			while (i < s.Length) {
				int lt = s.IndexOf('<', i);
				if (lt != i) {
					Text((lt < 0) ? s.Substring(i) : s.Substring(i, lt - i));
					if (lt < 0) break;
				}
				// Markup always returns a position past lt, so the loop always advances.
				i = Markup(s, lt);
			}
		}

		/// <summary>
		///   Reports the markup at lt; returns the position after it.
		/// </summary>
		private int Markup(string s, int lt) {
			// "<!--" and "<![CDATA[" must be tested before the shorter "<![" and "<!" prefixes,
			// which also match them.
			if (Starts(s, lt, "<!--")) {
				// Find returns the input length when the terminator is missing, and Math.Min keeps
				// the result within the string.
				int end = Find(s, "-->", lt + 4);
				if (comments) handler.AppendComment(s.Substring(lt + 4, end - lt - 4));
				return Math.Min(s.Length, end + 3);
			}
			if (Starts(s, lt, "<![CDATA[")) {
				int end = Find(s, "]]>", lt + 9);
				handler.AppendConditionalComment("CDATA", s.Substring(lt + 9, end - lt - 9));
				return Math.Min(s.Length, end + 3);
			}
			if (Starts(s, lt, "<![")) {
				int end = Find(s, "]>", lt + 3);
				handler.AppendConditionalComment(s.Substring(lt + 3, end - lt - 3).Trim(), "");
				return Math.Min(s.Length, end + 2);
			}
			int close = Find(s, ">", lt);
			if (Starts(s, lt, "<!")) {
				handler.AppendDeclaration(s.Substring(lt + 2, close - lt - 2));
			} else if (Starts(s, lt, "<?")) {
				handler.AppendProcessingInstruction(s.Substring(lt + 2, close - lt - 2));
			} else if (Starts(s, lt, "</")) {
				string name = s.Substring(lt + 2, close - lt - 2).Trim();
				// The pre depth never drops below zero on a stray closing tag.
				if (string.Equals(name, "pre", StringComparison.OrdinalIgnoreCase) && pre > 0) pre--;
				handler.AppendEndTag("", "", name, false);
			} else if (lt + 1 < s.Length && char.IsLetter(s[lt + 1])) {
				return StartTag(s, lt);
			} else {
				Text("<");
				return lt + 1;
			}
			return Math.Min(s.Length, close + 1);
		}

		private int StartTag(string s, int lt) {
			int i = lt + 1;
			while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '>' && s[i] != '/') i++;
			string name = s.Substring(lt + 1, i - lt - 1);
			Attributes.Clear();
			bool empty = false;
			while (i < s.Length && s[i] != '>') {
				if (char.IsWhiteSpace(s[i])) { i++; continue; }
				// A following attribute clears empty again, so only a final slash, as in "<br/>",
				// makes the tag empty.
				if (s[i] == '/') { empty = true; i++; continue; }
				int start = i;
				while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '=' && s[i] != '>' && s[i] != '/') i++;
				string attribute = s.Substring(start, i - start);
				while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
				string value = "";
				if (i < s.Length && s[i] == '=') {
					i++;
					while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
					// A quoted value runs to the matching quote and may hold spaces or '>'.
					if (i < s.Length && (s[i] == '"' || s[i] == '\'')) {
						int end = Find(s, s[i].ToString(), i + 1);
						value = s.Substring(i + 1, end - i - 1);
						i = Math.Min(s.Length, end + 1);
					} else {
						start = i;
						while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != '>') i++;
						value = s.Substring(start, i - start);
					}
				}
				empty = false;
				Attributes.Add(new HtmlAttribute(attribute, Entities(value)));
			}
			i = Math.Min(s.Length, i + 1);
			if (string.Equals(name, "pre", StringComparison.OrdinalIgnoreCase) && !empty) pre++;
			handler.AppendStartTag("", "", name, empty);
			// An empty tag is followed at once by its end tag, flagged true.
			if (empty) handler.AppendEndTag("", "", name, true);
			// Script and style content goes to the handler raw, up to "</name" in any case. The
			// end tag is then parsed normally.
			if (!empty && (string.Equals(name, "script", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "style", StringComparison.OrdinalIgnoreCase))) {
				int end = s.IndexOf("</" + name, i, StringComparison.OrdinalIgnoreCase);
				if (end < 0) end = s.Length;
				if (end > i) handler.AppendText(s.Substring(i, end - i));
				i = end;
			}
			return i;
		}

		private void Text(string text) {
			// Whitespace-only text outside pre goes out as a string. All other text is
			// entity-decoded and passed as bytes in the component's charset.
			if (pre == 0 && text.Trim().Length == 0) {
				handler.AppendText(text);
				return;
			}
			handler.AppendEncodedText(CharsetCodec.GetEncoding(GetCharset()).GetBytes(Entities(text)));
		}

		/// <summary>
		///   Replaces each &amp;name; by what the handler maps it to (by default the character it names).
		/// </summary>
		private string Entities(string text) {
			StringBuilder result = new StringBuilder();
			int i = 0;
			while (i < text.Length) {
				int amp = text.IndexOf('&', i);
				int semicolon = (amp < 0) ? -1 : text.IndexOf(';', amp);
				if (amp < 0 || semicolon < 0) {
					result.Append(text, i, text.Length - i);
					break;
				}
				result.Append(text, i, amp - i);
				// Entity names are at most 9 chars with no '&' inside. Otherwise the '&' stays
				// literal: "a & b&lt;" gives "a & b<".
				if (semicolon - amp > 10 || text.IndexOf('&', amp + 1, semicolon - amp - 1) >= 0) {
					result.Append('&');
					i = amp + 1;
					continue;
				}
				string name = text.Substring(amp + 1, semicolon - amp - 1);
				// An array so the handler can see the default in mapped[0] and replace it.
				string[] mapped = {Decode(name)};
				handler.MapEntity(name, mapped);
				result.Append(mapped[0]);
				i = semicolon + 1;
			}
			return result.ToString();
		}

		/// <summary>
		/// Named entities are limited to the ones listed. Numeric ones may be decimal or lower-case
		/// "#x" hex. Anything else is returned as written.
		/// </summary>
		private static string Decode(string name) {
			switch (name.ToLower()) {
				case "lt": return "<";
				case "gt": return ">";
				case "amp": return "&";
				case "quot": return "\"";
				case "apos": return "'";
				case "nbsp": return "\u00a0";
				case "copy": return "\u00a9";
			}
			int code;
			try {
				// ConvertFromUtf32 throws for surrogates and values above 0x10FFFF. Such entities
				// are kept as written.
				if (name.StartsWith("#x") && int.TryParse(name.Substring(2), NumberStyles.HexNumber, null, out code)) return char.ConvertFromUtf32(code);
				if (name.StartsWith("#") && int.TryParse(name.Substring(1), out code)) return char.ConvertFromUtf32(code);
			} catch (ArgumentOutOfRangeException) {
			}
			return "&" + name + ";";
		}

		private static bool Starts(string s, int at, string prefix) {
			return string.CompareOrdinal(s, at, prefix, 0, prefix.Length) == 0;
		}

		/// <summary>
		/// A missing text gives the input length, so substrings run to the end. from is clamped so
		/// IndexOf cannot throw.
		/// </summary>
		private static int Find(string s, string text, int from) {
			int found = s.IndexOf(text, Math.Min(from, s.Length), StringComparison.Ordinal);
			return (found < 0) ? s.Length : found;
		}
	}
}
