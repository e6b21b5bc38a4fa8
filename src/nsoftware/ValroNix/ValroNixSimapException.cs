/*
 * Holds nothing beyond ValroNixException; each constructor forwards to the base one, so a catch of
 * ValroNixException also catches this type.
 */
using System;

namespace nsoftware.ValroNix {
	using App.Exceptions;

	/// <summary>
	///   ValroNixSimapException is the exception that is thrown when errors occur within Simap.
	/// </summary>
	[Serializable]
	public class ValroNixSimapException : ValroNixException {
		public ValroNixSimapException() : base() {}

		public ValroNixSimapException(string msg) : base(msg) {}
		public ValroNixSimapException(string msg, Exception e) : base(msg, e) {}

		protected ValroNixSimapException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		/// <summary>
		/// The override adds only the serialization-formatter permission demand and then calls the
		/// base.
		/// </summary>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		override public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {base.GetObjectData(info,context);}

		/// <summary>
		/// The base builds the message from the engine's description and keeps the engine error as
		/// InnerException.
		/// </summary>
		internal ValroNixSimapException(EngineException e) : base(e) {}
	}
}
