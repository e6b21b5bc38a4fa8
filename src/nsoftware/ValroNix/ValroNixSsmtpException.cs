/*
 * Defines the exception raised for Ssmtp errors. It holds nothing beyond ValroNixException: every
 * constructor and GetObjectData forward to the base, including the internal one that wraps an
 * EngineException.
 */
using System;

namespace nsoftware.ValroNix {
	using App.Exceptions;

	/// <summary>
	///   ValroNixSsmtpException is the exception that is thrown when errors occur within Ssmtp.
	/// </summary>
	[Serializable]
	public class ValroNixSsmtpException : ValroNixException {
		public ValroNixSsmtpException() : base() {}

		public ValroNixSsmtpException(string msg) : base(msg) {}
		public ValroNixSsmtpException(string msg, Exception e) : base(msg, e) {}

		protected ValroNixSsmtpException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		/// <summary>
		/// The Demand attribute requires callers of GetObjectData to hold the
		/// serialization-formatter permission; the body only defers to the base.
		/// </summary>
		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		override public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {base.GetObjectData(info,context);}

		internal ValroNixSsmtpException(EngineException e) : base(e) {}
	}
}
