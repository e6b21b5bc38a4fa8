using App.Exceptions;
using System;
using System.ComponentModel;

namespace nsoftware.ValroNix {
	/// <summary>
	///   A certificate, with its private key when its store holds one. Store types: 0 user store, 1 machine
	///   store, 2 PFX file, 3 PFX blob, 6 PEM file, 7 PEM blob, 8 certificate file, 9 certificate blob, 99 auto.
	/// </summary>
	[TypeConverter(typeof(System.ComponentModel.ExpandableObjectConverter))]
	public class Certificate : ICloneable {

		private CertificateHandle obj = null;

		public Certificate(byte[] encoded) {
			// Library errors are rethrown as ValroNixException, so public callers never see an
			// EngineException.
			try {obj = new CertificateHandle(encoded);}catch(EngineException ex) {throw (new ValroNixException(ex));}
		}

		public Certificate(string certificateFile) {
			try {obj = new CertificateHandle(certificateFile);}catch(EngineException ex) {throw (new ValroNixException(ex));}
		}

		public Certificate(int storeType, string store, string storePassword, string subject) {
			try {obj = new CertificateHandle(storeType, store, storePassword, subject);}catch(EngineException ex) {throw (new ValroNixException(ex));}
		}

		public Certificate(int storeType, byte[] storeBlob, string storePassword, string subject) {
			try {obj = new CertificateHandle(storeType, storeBlob, storePassword, subject);}catch(EngineException ex) {throw (new ValroNixException(ex));}
		}

		/// <summary>
		/// Wraps the handle as given, without copying it.
		/// </summary>
		internal Certificate(CertificateHandle obj) {
			this.obj = obj;
		}

		internal CertificateHandle Unwrap() {
			return obj;
		}

		public string Subject {
			get {return obj.GetSubject();}
		}

		public string Issuer {
			get {return obj.GetIssuer();}
		}

		public string SerialNumber {
			get {return obj.GetSerialNumber();}
		}

		public string ExpirationDate {
			get {return obj.GetExpirationDate();}
		}

		public string Encoded {
			get {return CertificateTextDecoder.ToText(obj.GetPem(), "");}
		}

		public byte[] EncodedB {
			get {return obj.GetEncoded();}
		}

		public bool PrivateKeyAvailable {
			get {return obj.HasPrivateKey();}
		}

		public int StoreType {
			get {return obj.GetStoreType();}
		}

		public override string ToString() {
			return Subject;
		}

		/// <summary>
		/// The clone shares the same handle, unlike GroupInfo and MIMEPart, which clone theirs.
		/// </summary>
		public object Clone() {return new Certificate(obj);}
	}
}
