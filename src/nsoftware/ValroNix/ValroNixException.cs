using System;

namespace nsoftware.ValroNix {
	using App.Exceptions;

	/// <summary>
	///   ValroNixException is the base of the exceptions that the components throw.
	/// </summary>
	[Serializable]
	public class ValroNixException : Exception {
		public ValroNixException() : base() {}

		public ValroNixException(string msg) : base(msg) {}
		public ValroNixException(string msg, Exception e) : base(msg, e) {}

		protected ValroNixException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		internal ValroNixException(EngineException e) : base(e.GetDescription(), e) {}
	}
}
