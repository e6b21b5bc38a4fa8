using System;

namespace App.Exceptions {
	/// <summary>
	///   One parsed Config("name[index]=value") request.
	/// </summary>
	internal sealed class CommandArgs {
		private string name;
		/// <summary>
		/// -1 means no index was given.
		/// </summary>
		private int index = -1;
		private string value = "";
		private bool query;

		/// <summary>
		/// Text without '=' is a query. The value is everything after the first '=', untrimmed, so
		/// it may itself contain '='. "Name[2]=x" gives name "Name" and index 2. A non-numeric
		/// index throws a FormatException.
		/// </summary>
		internal CommandArgs(string text) {
			if (text == null) text = "";
			int eq = text.IndexOf('=');
			query = (eq < 0);
			name = (query ? text : text.Substring(0, eq)).Trim();
			if (!query) value = text.Substring(eq + 1);
			int open = name.IndexOf('[');
			if (open >= 0 && name.EndsWith("]")) {
				index = int.Parse(name.Substring(open + 1, name.Length - open - 2).Trim());
				name = name.Substring(0, open).Trim();
			}
		}

		public bool NameIs(string settingName) {
			return string.Equals(name, settingName, StringComparison.OrdinalIgnoreCase);
		}

		public bool IsQuery() {
			return query;
		}

		/// <summary>
		/// Accepts true, false, 1 or 0 in any case after trimming. Anything else is error 102.
		/// </summary>
		public bool GetBool() {
			string v = GetValue().ToLower();
			if (v == "true" || v == "1") return true;
			if (v == "false" || v == "0") return false;
			throw new EngineException(102, "Invalid boolean value: " + value);
		}

		/// <summary>
		/// Both malformed and out-of-range numbers become error 102.
		/// </summary>
		public int GetInt() {
			try {
				return int.Parse(GetValue());
			} catch (FormatException) {
				throw new EngineException(102, "Invalid integer value: " + value);
			} catch (OverflowException) {
				throw new EngineException(102, "Invalid integer value: " + value);
			}
		}

		public long GetLong() {
			try {
				return long.Parse(GetValue());
			} catch (FormatException) {
				throw new EngineException(102, "Invalid integer value: " + value);
			} catch (OverflowException) {
				throw new EngineException(102, "Invalid integer value: " + value);
			}
		}

		public int GetIndex() {
			return index;
		}

		public string GetValue() {
			return value.Trim();
		}

		public string GetRawValue() {
			return value;
		}
	}
}
