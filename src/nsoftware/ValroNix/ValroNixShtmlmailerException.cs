/*
 * Carries no state of its own beyond ValroNixException, and each constructor forwards unchanged to
 * the matching base constructor, so handlers for the base also catch it.
 */
using System;

namespace nsoftware.ValroNix {
	using App.Exceptions;

	/// <summary>
	///   ValroNixShtmlmailerException is the exception that is thrown when errors occur within Shtmlmailer.
	/// </summary>
	[Serializable]
	public class ValroNixShtmlmailerException : ValroNixException {
		public ValroNixShtmlmailerException() : base() {}

		public ValroNixShtmlmailerException(string msg) : base(msg) {}
		public ValroNixShtmlmailerException(string msg, Exception e) : base(msg, e) {}

		protected ValroNixShtmlmailerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		/// <summary>
		/// The override only defers to the base, adding the demand for serialization-formatter
		/// permission.
		/// </summary>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		override public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {base.GetObjectData(info,context);}

		/// <summary>
		/// The message comes from the engine's description, and the engine exception becomes
		/// InnerException.
		/// </summary>
		internal ValroNixShtmlmailerException(EngineException e) : base(e) {}
	}
}
