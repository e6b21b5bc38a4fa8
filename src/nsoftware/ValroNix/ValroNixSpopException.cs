/*
 * Defines the exception raised for Spop errors. It carries no fields beyond ValroNixException's,
 * so each constructor and GetObjectData only forward to the base, including the internal one that
 * wraps an EngineException.
 */
using System;

namespace nsoftware.ValroNix {
	using App.Exceptions;

	/// <summary>
	///   ValroNixSpopException is the exception that is thrown when errors occur within Spop.
	/// </summary>
	[Serializable]
	public class ValroNixSpopException : ValroNixException {
		public ValroNixSpopException() : base() {}

		public ValroNixSpopException(string msg) : base(msg) {}
		public ValroNixSpopException(string msg, Exception e) : base(msg, e) {}

		protected ValroNixSpopException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		override public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {base.GetObjectData(info,context);}

		internal ValroNixSpopException(EngineException e) : base(e) {}
	}
}
