using System;

namespace App.Exceptions {
	/// <summary>
	///   The error every engine throws: a code and a description.
	/// </summary>
	[Serializable]
	internal class EngineException : Exception {
		private int code;

		internal EngineException(int code, string message) : base(message) {
			this.code = code;
		}

		internal EngineException(Exception inner, int code, string message) : base(message, inner) {
			this.code = code;
		}

		internal EngineException(Exception inner) : base(MessageOf(inner), inner) {
			// Wrapping an EngineException keeps its code. Any other exception gets -1.
			this.code = (inner is EngineException) ? ((EngineException)inner).code : -1;
		}

		public int GetCode() {
			return code;
		}

		public string GetDescription() {
			return Message;
		}

		internal static string MessageOf(Exception e) {
			// A null exception or message gives "".
			return (e == null || e.Message == null) ? "" : e.Message;
		}

		/// <summary>
		/// The detailed form is the type name, then each message down the inner chain. Example:
		/// "EngineException: outer: inner".
		/// </summary>
		internal static string Describe(Exception e, bool detailed) {
			string text = MessageOf(e);
			if (!detailed) return text;
			for (Exception inner = e.InnerException; inner != null; inner = inner.InnerException) {
				text += ": " + MessageOf(inner);
			}
			return e.GetType().Name + ": " + text;
		}
	}
}
