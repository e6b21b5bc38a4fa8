using System;

namespace App.Exceptions {
	/// <summary>
	///   An error of the TLS layer, with its code.
	/// </summary>
	[Serializable]
	internal class CodedException : EngineException {
		internal CodedException(int code, string message) : base(code, message) {
		}

		internal CodedException(Exception inner, int code, string message) : base(inner, code, message) {
		}

		/// <summary>
		/// An inner EngineException keeps its code. Other exceptions get 273 or 280 depending on
		/// their type.
		/// </summary>
		internal CodedException(Exception inner) : base(inner, (inner is EngineException) ? ((EngineException)inner).GetCode() : (inner is nsoftware.Sys.Internal.Public.NSSystemException) ? 273 : 280, MessageOf(inner)) {
		}

		/// <summary>
		/// Errors given only by message take code 280.
		/// </summary>
		internal CodedException(string message) : base(280, message) {
		}
	}
}
