using System;
using System.Text;
using System.Text.RegularExpressions;

namespace App.Exceptions {
	/// <summary>
	///   An engine's charset codec: the configured (outgoing) charset, the charset of a received body,
	///   and RFC 2047 header encoding, decoding and folding.
	/// </summary>
	internal sealed class CharsetCodec {
		private string charset = "utf-8";
		private string contentCharset = "";
		internal int codePageMode = 0;

		internal static Encoding GetEncoding(string name) {
			// A null or empty name means UTF-8 without a byte-order mark.
			if (name == null || name.Length == 0) return new UTF8Encoding(false);
			try {
				// Whitespace and quotes around the name are dropped, as in "\"utf-8\"". Unknown
				// names become error 103.
				return Encoding.GetEncoding(name.Trim().Trim('"'));
			} catch (ArgumentException) {
				throw new EngineException(103, "Unsupported charset: " + name);
			} catch (NotSupportedException) {
				throw new EngineException(103, "Unsupported charset: " + name);
			}
		}

		public int GetCodePageMode() {
			return codePageMode;
		}

		public byte[] Encode(string text) {
			return GetEncoding(charset).GetBytes(text == null ? "" : text);
		}

		public string Decode(byte[] data) {
			return Decode(data, 0, data.Length);
		}

		public string Decode(byte[] data, int offset, int count) {
			// A charset read from the body's Content-Type wins over the configured one until
			// ClearContentCharset.
			return GetEncoding(contentCharset.Length > 0 ? contentCharset : charset).GetString(data, offset, count);
		}

		public string GetCharset() {
			return charset;
		}

		public string GetContentCharset() {
			return contentCharset;
		}

		/// <summary>
		/// The parameter name matches in any case, and the last charset parameter wins. A
		/// Content-Type without one keeps the previous value.
		/// </summary>
		public void ReadContentCharset(string contentType) {
			foreach (string parameter in contentType.Split(';')) {
				string p = parameter.Trim();
				if (p.ToLower().StartsWith("charset=")) contentCharset = p.Substring(8).Trim().Trim('"');
			}
		}

		public void ClearContentCharset() {
			contentCharset = "";
		}

		public void SetCharset(string value) {
			// Null or empty resets the charset to utf-8.
			charset = (value == null || value.Length == 0) ? "utf-8" : value;
		}

		// a word or quoted string that holds text other than printable ASCII, and a run of them
		private const string EncodedWordText = @"(""[^""]*[^\t\x20-\x7e][^""]*""|[^\s""<>]*[^\t\x20-\x7e][^\s""<>]*)";
		/// <summary>
		/// Adjacent non-ASCII words become one run, so the spaces between them are encoded with the
		/// words and not lost.
		/// </summary>
		private static readonly Regex EncodedRun = new Regex(EncodedWordText + @"(\s+" + EncodedWordText + ")*");

		/// <summary>
		///   Folds a header, with each run of words that hold non-ASCII text as one encoded word (RFC 2047).
		/// </summary>
		public string EncodeHeader(string prefix, string value, int width) {
			return FoldHeader(prefix + EncodedRun.Replace(value, delegate (Match match) {
				// Quotes are dropped, and the whole run becomes one B-encoded word labelled with
				// the configured charset name.
				return "=?" + charset + "?B?" + Convert.ToBase64String(GetEncoding(charset).GetBytes(match.Value.Replace("\"", ""))) + "?=";
			}), width);
		}

		/// <summary>
		/// Breaks at the last space at or before width, otherwise at the first space after it. The
		/// space starts the next line. Example, width 10: "Subject: hello world" becomes
		/// "Subject:\r\n hello\r\n world".
		/// </summary>
		public string FoldHeader(string text, int width) {
			if (width <= 0) return text;
			StringBuilder result = new StringBuilder();
			while (text.Length > width) {
				int cut = text.LastIndexOf(' ', width);
				// A space at index 0 cannot be a break: it would leave the text unchanged and the
				// loop would never end.
				if (cut <= 0) cut = text.IndexOf(' ', width);
				// Text with no usable space is left unbroken beyond width.
				if (cut <= 0) break;
				result.Append(text, 0, cut).Append("\r\n");
				text = text.Substring(cut);
			}
			return result.Append(text).ToString();
		}

		/// <summary>
		/// Whitespace after a word is consumed only when another encoded word follows, so it
		/// disappears between adjacent encoded words but is kept elsewhere.
		/// </summary>
		private static readonly Regex EncodedWord = new Regex(@"=\?([^?]+)\?([BbQq])\?([^?]*)\?=(\s+(?==\?[^?]+\?[BbQq]\?[^?]*\?=))?");

		public string DecodeHeader(string text) {
			return EncodedWord.Replace(text, delegate (Match match) {
				try {
					string data = match.Groups[3].Value;
					byte[] bytes;
					if (match.Groups[2].Value.ToUpper() == "B") {
						bytes = Convert.FromBase64String(data);
					} else {
						// In Q encoding '_' stands for a space. data.Length equals the byte count
						// because Latin-1 gives one byte per char.
						bytes = new QuotedPrintableDecoder().DecodeBlock(ByteSegments.Latin1Bytes(data.Replace('_', ' ')), 0, data.Length);
					}
					return GetEncoding(match.Groups[1].Value).GetString(bytes);
				} catch (Exception) {
					return match.Value;
				}
			});
		}
	}
}
