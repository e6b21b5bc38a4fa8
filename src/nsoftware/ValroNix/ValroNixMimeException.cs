/*
 * Adds no state to ValroNixException; every constructor forwards to the base, so callers can catch
 * either this type or the base.
 */
using System;

namespace nsoftware.ValroNix {
	using App.Exceptions;

	/// <summary>
	///   ValroNixMimeException is the exception that is thrown when errors occur within Mime.
	/// </summary>
	[Serializable]
	public class ValroNixMimeException : ValroNixException {
		public ValroNixMimeException() : base() {}

		public ValroNixMimeException(string msg) : base(msg) {}
		public ValroNixMimeException(string msg, Exception e) : base(msg, e) {}

		protected ValroNixMimeException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		/// <summary>
		/// GetObjectData only calls the base; the attribute demands serialization-formatter
		/// permission of callers.
		/// </summary>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		override public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {base.GetObjectData(info,context);}

		/// <summary>
		/// The base takes the message from the engine's description and keeps the engine exception
		/// as InnerException.
		/// </summary>
		internal ValroNixMimeException(EngineException e) : base(e) {}
	}
}
