/*
 * Defines the exception raised for Snntp errors. It adds no state of its own, so every constructor
 * and GetObjectData hand their arguments straight to ValroNixException, including the internal
 * constructor that wraps an EngineException.
 */
using System;

namespace nsoftware.ValroNix {
	using App.Exceptions;

	/// <summary>
	///   ValroNixSnntpException is the exception that is thrown when errors occur within Snntp.
	/// </summary>
	[Serializable]
	public class ValroNixSnntpException : ValroNixException {
		public ValroNixSnntpException() : base() {}

		public ValroNixSnntpException(string msg) : base(msg) {}
		public ValroNixSnntpException(string msg, Exception e) : base(msg, e) {}

		/// <summary>
		/// Required for a [Serializable] exception: deserialization calls this constructor to
		/// rebuild the base fields from info.
		/// </summary>
		protected ValroNixSnntpException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		override public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {base.GetObjectData(info,context);}

		/// <summary>
		/// Internal, so an EngineException can be converted only inside this assembly; the base
		/// builds the message from it.
		/// </summary>
		internal ValroNixSnntpException(EngineException e) : base(e) {}
	}
}
