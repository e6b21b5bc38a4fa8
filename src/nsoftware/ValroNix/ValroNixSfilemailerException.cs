/*
 * Declares the exception type for Sfilemailer errors; each constructor passes its arguments
 * unchanged to ValroNixException, and a protected constructor with GetObjectData supports standard
 * .NET serialization.
 */
using System;

namespace nsoftware.ValroNix {
	using App.Exceptions;

	/// <summary>
	///   ValroNixSfilemailerException is the exception that is thrown when errors occur within Sfilemailer.
	/// </summary>
	[Serializable]
	public class ValroNixSfilemailerException : ValroNixException {
		public ValroNixSfilemailerException() : base() {}

		public ValroNixSfilemailerException(string msg) : base(msg) {}
		public ValroNixSfilemailerException(string msg, Exception e) : base(msg, e) {}

		/// <summary>
		/// Together with the Serializable attribute, this constructor lets the exception be rebuilt
		/// from SerializationInfo.
		/// </summary>
		protected ValroNixSfilemailerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) {}

		[System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		override public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {base.GetObjectData(info,context);}

		/// <summary>
		/// Internal, so only code in this assembly can wrap an EngineException this way.
		/// </summary>
		internal ValroNixSfilemailerException(EngineException e) : base(e) {}
	}
}
