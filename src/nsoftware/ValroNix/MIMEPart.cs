using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	/// <summary>
	///   A part of a MIME message. Changing a field rebuilds the part's headers when it is encoded.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class MIMEPart : ICloneable {

		private MimePart obj = null;

		public MIMEPart() {
			obj = new MimePart();
		}

		internal MIMEPart(MimePart obj) {
			this.obj = obj;
		}

		internal MimePart Unwrap() {
			return obj;
		}

		/// <summary>
		/// Every field setter clears the stored headers first, so encoding rebuilds them from the
		/// fields.
		/// </summary>
		private MimePart Changed() {
			obj.Headers.Clear();
			return obj;
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentDisposition {
			get {return obj.GetDisposition();}
			set {Changed().SetDisposition(value);}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentDispositionAttr {
			get {return obj.GetDispositionHeader();}
			set {Changed().ParseDisposition(value);}
		}

		/// <summary>
		///   The transfer encoding: 0 7bit, 1 quoted-printable, 2 base64, 3 8bit, 4 binary.
		/// </summary>
		public int ContentEncoding {
			get {return obj.GetEncodingCode();}
			set {Changed().SetEncodingIndex(value);}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentId {
			get {return obj.GetContentId();}
			set {Changed().SetContentId(value);}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentType {
			get {return obj.GetContentType();}
			set {Changed().SetContentType(value);}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string ContentTypeAttr {
			get {return obj.GetContentTypeHeader();}
			set {Changed().ParseContentType(value);}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string DecodedFile {
			// Reading the content can fail in the library; those errors come out as
			// ValroNixException.
			get {try {return obj.GetFilePath();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
			set {Changed().SetText(value);}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string DecodedString {
			// Bytes and string convert through CertificateTextDecoder with the part's
			// GetContentText(), both ways.
			get {try {return CertificateTextDecoder.ToText(obj.GetContentBytes(), obj.GetContentText());}catch(EngineException ex) {throw (new ValroNixException(ex));} }
			set {Changed().SetContentBytes(CertificateTextDecoder.ToBytes(value, obj.GetContentText()));}
		}

		public byte[] DecodedStringB {
			get {try {return obj.GetContentBytes();}catch(EngineException ex) {throw (new ValroNixException(ex));} }
			set {Changed().SetContentBytes(value);}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Filename {
			get {return obj.ReadFileName();}
			set {Changed().SetFileName(value);}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Headers {
			get {return obj.GetHeaderText();}
			// Parses instead of clearing, so headers set here last only until another field
			// changes.
			set {obj.ParseHeaderText(value);}
		}

		[System.ComponentModel.DefaultValueAttribute("")]
		public string Name {
			get {return obj.GetName();}
			set {Changed().SetName(value);}
		}

		/// <summary>
		/// Read-only; follows the content length.
		/// </summary>
		public int Size {
			get {return obj.GetContentLength();}
		}

		public object Clone() {return new MIMEPart((MimePart)obj.Clone());}
	}
}
