using System;

namespace nsoftware.ValroNix {
	using App.Exceptions;

	#region ShtmlmailerConnectionStatusEventArgs

	/// <summary>
	///   Fired when there is a change in the connection status.
	/// </summary>
	public class ShtmlmailerConnectionStatusEventArgs : EventArgs {// this is OnConnectionStatus event arguments class
		/// <summary>
		/// Charset is internal and, in this file, only CertEncoded reads it, to turn the
		/// certificate bytes into text.
		/// </summary>
		internal string Charset = null;

		/// <summary>
		/// The backing fields are internal so the component can fill them before raising the event.
		/// Handlers see them only through the read-only properties. They stay null or 0 until
		/// assigned.
		/// </summary>
		internal string _ConnectionEvent = null;
		internal int _StatusCode = 0;
		internal string _Description = null;
		///<summary>
		///	<para>Contains the ConnectionEvent value. </para>
		///</summary>
		public string ConnectionEvent { get { return this._ConnectionEvent; } }

		///<summary>
		///	<para>Contains the StatusCode value. </para>
		///</summary>
		public int StatusCode { get { return this._StatusCode; } }

		///<summary>
		///	<para>Contains the Description value. </para>
		///</summary>
		public string Description { get { return this._Description; } }
	}
	#endregion ShtmlmailerConnectionStatusEventArgs.cs

	#region ShtmlmailerEndTransferEventArgs
	/// <summary>
	///   Fired when the last block of a file is transferred.
	/// </summary>
	public class ShtmlmailerEndTransferEventArgs : EventArgs {// this is OnEndTransfer event arguments class
		internal string Charset = null;

		/// <summary>
		/// Direction stays 0 unless the component assigns it, so a reading of 0 is the same as an
		/// unset value.
		/// </summary>
		internal int _Direction = 0;
		///<summary>
		///	<para>Contains the Direction value. </para>
		///</summary>
		public int Direction { get { return this._Direction; } }
	}
	#endregion ShtmlmailerEndTransferEventArgs.cs

	#region ShtmlmailerErrorEventArgs
	/// <summary>
	///   Information about errors during data delivery.
	/// </summary>
	public class ShtmlmailerErrorEventArgs : EventArgs {// this is OnErrorEvent arguments class
		internal string Charset = null;

		/// <summary>
		/// ErrorCode is 0 and Description is null until the component fills them in.
		/// </summary>
		internal int _ErrorCode = 0;
		internal string _Description = null;
		///<summary>
		///	<para>Contains the ErrorCode value. </para>
		///</summary>///<remarks>
		/// The ErrorCode is an integer value returned by BribeNex S/MIME from calls to Shtmlmailer.
		///
		///</remarks>
		/// 
		public int ErrorCode { get { return this._ErrorCode; } }
		///<summary>
		///	<para>Contains the Description value. </para>
		///</summary>///<remarks>
		/// The Description contains a textual description of the error reported by
		/// BribeNex S/MIME in the OnError event.
		///
		///</remarks>
		/// 
		public string Description { get { return this._Description; } }
	}
	#endregion ShtmlmailerErrorEventArgs.cs

	#region ShtmlmailerPITrailEventArgs
	/// <summary>
	///   Fires once for each protocol line sent or received when the Encode and Decode methods are called.
	/// </summary>
	public class ShtmlmailerPITrailEventArgs : EventArgs {// this is OnPITrail event arguments class
		internal string Charset = null;

		/// <summary>
		/// Only 0 and 1 are documented below, and nothing here checks the value.
		/// </summary>
		internal int _Direction = 0;
		internal string _Message = null;
		///<summary>
		///	<para>Contains the Direction value. </para>
		///</summary>///<remarks>
		/// The direction indicates whether the message was sent or received, 0 if the message was sent, 1 if it was received.
		/// Possible values are:
		///   0 (sent), 
		///   1 (received).
		///
		///</remarks>
		/// 
		public int Direction { get { return this._Direction; } }

		///<summary>
		///	<para>Contains the Message value. </para>
		///</summary>///<remarks>
		/// The message field contains a single protocol line.
		///
		///</remarks>
		/// 
		public string Message { get { return this._Message; } }
	}
	#endregion ShtmlmailerPITrailEventArgs.cs

	#region ShtmlmailerSSLServerAuthenticationEventArgs
	/// <summary>
	///   Fired after the server presents its certificate to the client.
	/// </summary>
	public class ShtmlmailerSSLServerAuthenticationEventArgs : EventArgs {// this is OnSSLServerAuthentication event arguments class
		internal string Charset = null;

		/// <summary>
		/// These are the raw certificate bytes. CertEncoded decodes them with Charset again on
		/// every read, and a null array is passed to the decoder as it is.
		/// </summary>
		internal byte[] _CertEncodedB = null;
		///<summary>
		///	<para>Returns a byte array containing the underlying data of the CertEncoded property. </para>
		///</summary>
		public byte[] CertEncodedB { get { return this._CertEncodedB; } }
		///<summary>
		///	<para>Contains the CertEncoded value. </para>
		///</summary>
		public string CertEncoded { get { return CertificateTextDecoder.ToText(this.CertEncodedB, this.Charset); } }

		internal string _CertSubject = null;
		///<summary>
		///	<para>Contains the CertSubject value. </para>
		///</summary>
		public string CertSubject { get { return this._CertSubject; } }

		internal string _CertIssuer = null;
		///<summary>
		///	<para>Contains the CertIssuer value. </para>
		///</summary>
		public string CertIssuer { get { return this._CertIssuer; } }

		internal string _Status = null;
		///<summary>
		///	<para>Contains the Status value. </para>
		///</summary>
		public string Status { get { return this._Status; } }

		/// <summary>
		/// Accept is the only member a handler can write back. It starts false, so a handler that
		/// never sets it leaves it false.
		/// </summary>
		internal bool _Accept = false;
		///<summary>
		///	<para>Contains the Accept value. </para>
		///</summary>
        public bool Accept { get { return this._Accept; }
			set {this._Accept = value; }}
	}
	#endregion ShtmlmailerSSLServerAuthenticationEventArgs.cs

	#region ShtmlmailerSSLStatusEventArgs
	/// <summary>
	///   Shows the progress of the secure connection.
	/// </summary>
	public class ShtmlmailerSSLStatusEventArgs : EventArgs {// this is OnSSLStatus event arguments class
		internal string Charset = null;

		internal string _Message = null;
		///<summary>
		///	<para>Contains the Message value. </para>
		///</summary>
		public string Message { get { return this._Message; } }
	}
	#endregion ShtmlmailerSSLStatusEventArgs.cs

	#region ShtmlmailerStartTransferEventArgs
	/// <summary>
	///   Fired when a file is about to be transferred.
	/// </summary>
	public class ShtmlmailerStartTransferEventArgs : EventArgs {// this is OnStartTransfer event arguments class
		internal string Charset = null;

		internal int _Direction = 0;
		///<summary>
		///	<para>Contains the Direction value. </para>
		///</summary>
		public int Direction { get { return this._Direction; } }
	}
	#endregion ShtmlmailerStartTransferEventArgs.cs

	#region ShtmlmailerTransferEventArgs
	/// <summary>
	///   Reports data transfer progress when a file is being transferred.
	/// </summary>
	public class ShtmlmailerTransferEventArgs : EventArgs {// this is OnTransfer event arguments class
		internal string Charset = null;

		internal int _Direction = 0;
		/// <summary>
		/// BytesTransferred is a long so byte counts beyond the int range still fit. PercentDone
		/// stays an int.
		/// </summary>
		internal long _BytesTransferred = 0;
		internal int _PercentDone = 0;
		///<summary>
		///	<para>Contains the Direction value. </para>
		///</summary>
		public int Direction { get { return this._Direction; } }

		///<summary>
		///	<para>Contains the BytesTransferred value. </para>
		///</summary>
		public long BytesTransferred { get { return this._BytesTransferred; } }

		///<summary>
		///	<para>Contains the PercentDone value. </para>
		///</summary>
		public int PercentDone { get { return this._PercentDone; } }
	}
	#endregion ShtmlmailerTransferEventArgs.cs
}
