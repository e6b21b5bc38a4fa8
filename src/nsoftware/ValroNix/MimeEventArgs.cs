using System;
using App.Exceptions;

namespace nsoftware.ValroNix {

	// **********************************************
	#region MimeErrorEventArgs
	/// <summary>
	///   Information about errors during data delivery.
	/// </summary>
	/// <remarks>
	///   The OnError event is fired in case of exceptions while processing.
	///   
	///   \sa Mime.OnError
	/// </remarks>
	public class MimeErrorEventArgs : EventArgs {// this is OnErrorEvent arguments class
		/// <summary>
		/// FireError copies this from the engine. It stays null when FireHeader or FireProgress
		/// build error args after a handler fails.
		/// </summary>
		internal string Charset = null;
		/// <summary>
		/// -1 means the error came from an exception thrown by an event handler.
		/// </summary>
		internal int _ErrorCode = 0;
		internal string _Description = null;
		///<summary>
		///	<para>Contains the ErrorCode value. </para>
		///</summary>///<remarks>
		/// The ErrorCode is an integer value returned by BribeNex S/MIME from calls to Mime.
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
	#endregion MimeErrorEventArgs.cs

	// **********************************************
	#region MimeHeaderEventArgs
	/// <summary>
	///   Fired every time a header is parsed.
	/// </summary>
	/// <remarks>
	///   This event indicates which part and which header is currently being parsed.
	///   
	///   \sa Mime.OnHeader
	/// </remarks>
	public class MimeHeaderEventArgs : EventArgs {// this is OnHeader event arguments class
		/// <summary>
		/// Used only by Value to decode _ValueB at each get. The raw bytes stay available through
		/// ValueB.
		/// </summary>
		internal string Charset = null;

		/// <summary>
		/// An index into Mime.Parts identifying the part that holds this header.
		/// </summary>
		internal int _PartIndex = 0;
		internal string _Field = null;
		internal byte[] _ValueB = null;
		///<summary>
		///	<para>Contains the PartIndex value. </para>
		///</summary>///<remarks>
		/// This is the index into the  \ref Mime.Parts MIME Parts collection \endlink 
		/// representing the part in which the header was found.
		///
		///</remarks>
		/// 
		public int PartIndex { get { return this._PartIndex; } }

		///<summary>
		///	<para>Contains the Field value. </para>
		///</summary>///<remarks>
		/// This is the MIME header field. For example, for the header "Content-Type" the
		/// Field value would be "Content-Type".
		///
		///</remarks>
		/// 
		public string Field { get { return this._Field; } }
		///<summary>
		///	<para>Returns a byte array containing the underlying data of the Value property. </para>
		///</summary>
		public byte[] ValueB { get { return this._ValueB; } }
		///<summary>
		///	<para>Contains the Value value. </para>
		///</summary>///<remarks>
		/// This is the MIME header value. For example, for the header "Content-Type: 
		/// multipart/mixed;boundary="#_4211340727-3190"" the Value value would be 
		/// "multipart/mixed;boundary="#_4211340727-3190"".
		///
		///</remarks>
		/// 
		public string Value { get { return CertificateTextDecoder.ToText(this._ValueB, this.Charset); } }
	}
	#endregion MimeHeaderEventArgs.cs

	// **********************************************
	#region MimeProgressEventArgs
	/// <summary>
	///   Shows the progress of decoding/encoding the input data.
	/// </summary>
	/// <remarks>
	///   This event is used to indicate progress during encoding and decoding operations.
	///   
	///   \sa Mime.OnProgress
	/// </remarks>
	public class MimeProgressEventArgs : EventArgs {// this is OnProgress event arguments class
		internal string Charset = null;

		/// <summary>
		/// Passed straight from the engine's progress report without a range check.
		/// </summary>
		internal int _PercentDone = 0;
		///<summary>
		///	<para>Contains the PercentDone value. </para>
		///</summary>///<remarks>
		/// This value indicates the percentage of the operation which has been
		/// performed.
		///
		///</remarks>
		/// 
		public int PercentDone { get { return this._PercentDone; } }
	}
	#endregion MimeProgressEventArgs.cs
}
