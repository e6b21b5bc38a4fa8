/*
 * Drives S/MIME encryption, signing, decryption and verification of a message held in memory or in
 * caller-supplied streams. Encrypt, Sign, Verify and the other public operations go through
 * RunOperation, which sets Operation, wraps Message in streams when none are set, dispatches to
 * the matching *Content method and copies owned output back into Message. Each *Content method
 * either hands off to the lazily created SmimeEventSink when UseCryptoApi is set, or configures a
 * MimeEncoder or SignatureVerifier from the shared option fields, certificates and HeaderList.
 * HeaderList carries the outer MIME headers both ways: it seeds the content header before encoding
 * and receives the headers produced by encoding or decoding.
 */
using System;



using System.Collections;
 



namespace App.Exceptions
{
	/// <summary>
	/// Streams, headers and results live in fields that the next operation reads or overwrites, and
	/// Reset restores only some of them.
	/// </summary>
	internal sealed class SecureMailer : ClientContext, ISmimeComponent
	{
		/// <summary>
		/// Code of the running operation: 1 reset, 2 encrypt, 3 sign, 4 sign and encrypt, 5
		/// decrypt, 6 verify, 7 decrypt and verify, 8 report. RunOperation sets it and puts it back
		/// to 0 after success, and PrepareStreams and FinishStreams test it for 8.
		/// </summary>
		protected internal int Operation;
		/// <summary>
		/// Key length in bits, set by SetAlgorithm alongside CipherOid. It stays 0 when the name
		/// carried no length and the OID did not receive the 128 default.
		/// </summary>
		protected internal int KeySize;
		
		protected internal bool DetachedSignature;
		
		protected internal bool IncludeCertificate;
		
		protected internal MimeEngine MimeTree;
		
		protected internal bool ApplyBase64Encoding = true;
		
		/// <summary>
		/// Kept as the inverse of ApplyBase64Encoding by the ApplyB64Encoding setting. Both reach
		/// MimeEncoder: this one through SetSkipBase64, the other as an Encode argument.
		/// </summary>
		protected internal bool SkipBase64Encoding = false;
		
		/// <summary>
		/// Selects the digest in ComputeHash (1 sha1, 2 md5, 3 sha-224, 4 sha-256, 5 sha-384, 6
		/// sha-512). Any other value makes ComputeHash return without hashing.
		/// </summary>
		protected internal int HashAlgorithmCode = 0;
		
		/// <summary>
		/// Set by PrepareStreams when it created the stream from Message. Only owned streams are
		/// closed and nulled by FinishStreams or by the error path in RunOperation, and only an
		/// owned output is copied back into Message.
		/// </summary>
		protected internal bool OwnsInputStream = false;
		
		protected internal bool OwnsOutputStream = false;
		
		protected internal bool GenerateTimestamp = true;
		
		protected internal bool IncludeChain = false;
		
		protected internal bool IncludeHeaders = false;
		
		protected internal bool IncludeInternalHeaders = true;
		
		protected internal bool ParseInternalHeaders = true;
		
		protected internal bool UseCryptoApi = false;
		
		/// <summary>
		/// Outer MIME headers as HeaderValue items. They are read to build the content header
		/// before encoding, and ParseHeaders fills them after decoding, and after encoding unless
		/// IncludeHeaders writes them into the output instead.
		/// </summary>
		protected internal ObjectList HeaderList = new ObjectList();
		
		/// <summary>
		/// CertificateHandle entries for encryption; CheckRecipients needs at least one with
		/// non-empty PEM. Reset clears this list and EncryptStreams replaces it.
		/// </summary>
		protected internal ObjectList Recipients = new ObjectList();
		
		protected internal ObjectList VerifiedCertificates = new ObjectList();
		
		protected internal string PendingText = "";
		
		protected internal string Buffer = "";
		
		protected internal string DefaultContentType = "";
		
		/// <summary>
		/// Holds the OID produced by SetAlgorithm, or the upper-cased name itself when AlgorithmOid
		/// has no entry for it.
		/// </summary>
		protected internal string CipherOid = "";
		
		protected internal string DigestAlgorithm = "";
		
		protected internal string ContentHeader = "";
		
		protected internal string Csp = "";
		
		protected internal string RecipientCert = "";
		
		protected internal string RecipientCertFile = "";
		
		protected internal string SmimeCapabilities = "";
		
		/// <summary>
		/// Read as input when no InputStream is set. It is replaced by the output bytes after an
		/// operation that wrote to an owned memory stream.
		/// </summary>
		protected internal byte[] Message = ClientContext.EmptyBytes;
		
		protected internal byte[] ComputedHash = ClientContext.EmptyBytes;
		
		protected internal MessageStreamAdapter InputStream = null;
		
		protected internal MessageStreamAdapter OutputStream = null;
		
		protected internal HashComputer HashEngine = null;
		
		protected internal CertificateHandle SigningCertificate = null;
		
		protected internal CertificateHandle SignerCertificate = null;
		
		protected internal CertificateHandle VerifyCertificate = null;
		
		protected internal CertificateHandle RecipientCertificate = null;
		
		protected internal ObjectList ExtraCertificates = new ObjectList();
		
		
		/// <summary>
		/// Maps distinguished-name attribute OIDs to short labels; the constructor fills it.
		/// </summary>
		protected internal System.Collections.Hashtable DnNames = new System.Collections.Hashtable();
		
		/// <summary>
		/// Created on first use by GetEventSink and reused afterwards. It is typed object, so each
		/// access casts it back.
		/// </summary>
		private object  eventSink = null;
		
		/// <summary>
		/// The owner, when it implements ISmimeComponent. It receives forwarded events and is
		/// passed to verifiers and reporters; when null, the Fire* methods do nothing.
		/// </summary>
		private ISmimeComponent component = null;
		
		public SecureMailer(object owner, object context) : base(context)
		{
			if (owner is ISmimeComponent)
			{
				component = (ISmimeComponent) owner;
			}
			MimeTree = new MimeEngine(null, context);
			// Reset sets the defaults (3DES, SHA1, text/plain content header) and touches neither
			// DnNames nor MimeTree, so it can run before DnNames is filled.
			Reset();
			
			ThreadWaiter.Put((System.Collections.IDictionary) DnNames, (System.Object) "1.2.840.113549.1.9.1", (System.Object) "E"); 
			ThreadWaiter.Put((System.Collections.IDictionary) DnNames, (System.Object) "2.5.4.3", (System.Object) "CN"); 
			ThreadWaiter.Put((System.Collections.IDictionary) DnNames, (System.Object) "2.5.4.6", (System.Object) "C"); 
			ThreadWaiter.Put((System.Collections.IDictionary) DnNames, (System.Object) "2.5.4.7", (System.Object) "L"); 
			ThreadWaiter.Put((System.Collections.IDictionary) DnNames, (System.Object) "2.5.4.8", (System.Object) "S"); 
			ThreadWaiter.Put((System.Collections.IDictionary) DnNames, (System.Object) "2.5.4.9", (System.Object) "STREET"); 
			ThreadWaiter.Put((System.Collections.IDictionary) DnNames, (System.Object) "2.5.4.10", (System.Object) "O"); 
			ThreadWaiter.Put((System.Collections.IDictionary) DnNames, (System.Object) "2.5.4.11", (System.Object) "OU"); 
			ThreadWaiter.Put((System.Collections.IDictionary) DnNames, (System.Object) "2.5.4.12", (System.Object) "T"); 
			ThreadWaiter.Put((System.Collections.IDictionary) DnNames, (System.Object) "2.5.4.17", (System.Object) "PostalCode"); 
		}
		
		public System.String GetSetting(CommandArgs option)
		{
			return ReadSetting(option);
		}
		
		/// <summary>
		/// Handles this class's options by name and passes all others to the base class. A set call
		/// stores the value and returns an empty string. A query returns the current value, with
		/// booleans rendered as "True" or "False" whether built by concatenation or by the
		/// conditional.
		/// </summary>
		protected internal override System.String ReadSetting(CommandArgs option)
		{
			{
				if (option.NameIs("GenerateSignatureTimestamp"))
				{
					// Refused for both query and set once UseCryptoApi is on, so when both are
					// configured this one must be set before UseCryptoAPI is turned on.
					if (UseCryptoApi)
					{
						throw new EngineException(204, "Generating timestamps is not configurable when using the Crypto API.");
					}
					if (!option.IsQuery())
					{
						this.GenerateTimestamp = option.GetBool();
						return "";
					}
					else
					{
						return "" + this.GenerateTimestamp;
					}
				}
				if (option.NameIs("IncludeHeaders"))
				{
					if (!option.IsQuery())
					{
						IncludeHeaders = option.GetBool();
						return "";
					}
					else
					{
						return this.IncludeHeaders ? "True" : "False";
					}
				}
				if (option.NameIs("RecipientCert"))
				{
					if (!option.IsQuery())
					{
						RecipientCert = option.GetRawValue();
						return "";
					}
					else
					{
						return this.RecipientCert;
					}
				}
				if (option.NameIs("RecipientCertFile"))
				{
					if (!option.IsQuery())
					{
						RecipientCertFile = option.GetRawValue();
						return "";
					}
					else
					{
						return this.RecipientCertFile;
					}
				}
				if (option.NameIs("ApplyB64Encoding"))
				{
					if (!option.IsQuery())
					{
						this.ApplyBase64Encoding = option.GetBool();
						// Keeps the two base64 flags opposite; SkipBase64Encoding has no option of
						// its own.
						this.SkipBase64Encoding = !this.ApplyBase64Encoding;
						return "";
					}
					else
					{
						return "" + this.ApplyBase64Encoding;
					}
				}
				if (option.NameIs("ParseInternalHeaders"))
				{
					if (!option.IsQuery())
					{
						ParseInternalHeaders = option.GetBool();
						return "";
					}
					else
					{
						return this.ParseInternalHeaders ? "True" : "False";
					}
				}
				if (option.NameIs("IncludeInternalHeaders"))
				{
					if (!option.IsQuery())
					{
						this.IncludeInternalHeaders = option.GetBool();
						return "";
					}
					else
					{
						return "" + this.IncludeInternalHeaders;
					}
				}
				 if (option.NameIs("SMIMECapabilities"))
				{
					// Only queries are answered here. A set call falls through the remaining
					// checks to the base class. VerifyContent fills the value.
					if (option.IsQuery())
					{
						return this.SmimeCapabilities;
					}
				}
				if (option.NameIs("UseCryptoAPI"))
				{
					if (!option.IsQuery())
					{
						this.UseCryptoApi = option.GetBool();
						return "";
					}
					else
					{
						return "" + this.UseCryptoApi;
					}
				}
				if (option.NameIs("CSP"))
				{
					// The reverse of the timestamp rule: CSP needs UseCryptoApi on, so
					// UseCryptoAPI must be set true first.
					if (!UseCryptoApi)
					{
						throw new EngineException(204, "Getting the CSP is not available when not using the Crypto API.");
					}
					if (!option.IsQuery())
					{
						SetCsp(option.GetValue());
						return "";
					}
					else
					{
						return GetCsp();
					}
				}
				return base.ReadSetting(option);
			}
		}
		
		/// <summary>
		/// RunOperation's cleanup neither closes nor nulls streams set here, and they stay set for
		/// later operations until replaced.
		/// </summary>
		public void  SetInputStream(MessageStreamAdapter stream)
		{
			InputStream = stream;
		}
		
		public void  SetOutputStream(MessageStreamAdapter stream)
		{
			OutputStream = stream;
		}
		
		/// <summary>
		/// Adds a recipient built from encoded certificate bytes.
		/// </summary>
		public void  AddCertificate(byte[] data)
		{
			CertificateHandle certificate = new CertificateHandle(data);
			Recipients.Add(certificate);
		}
		
		/// <summary>
		/// Each public action maps to an Operation code, and RunOperation does the stream setup and
		/// cleanup around the work.
		/// </summary>
		public void  Encrypt()
		{
			RunOperation(2);
		}
		
		public void  Sign()
		{
			RunOperation(3);
		}
		
		public void  SignAndEncrypt()
		{
			RunOperation(4);
		}
		
		public void  Decrypt()
		{
			RunOperation(5);
		}
		
		public void  Verify()
		{
			RunOperation(6);
		}
		
		public void  DecryptAndVerify()
		{
			RunOperation(7);
		}
		
		public void  ResetAll()
		{
			RunOperation(1);
		}
		
		/// <summary>
		/// Used as signer, as own certificate when decrypting, and as sole recipient in
		/// EncryptStreams. CheckDigitalId requires it to carry a private key.
		/// </summary>
		public void  SetSigningCertificate(CertificateHandle certificate)
		{
			SigningCertificate = certificate;
		}
		
		public CertificateHandle GetSigningCertificate()
		{
			return SigningCertificate;
		}
		
		/// <summary>
		/// VerifyContent and DecryptAndVerifyContent overwrite this with the signer they find.
		/// Before verification it is offered as a candidate.
		/// </summary>
		public void  SetSignerCertificate(CertificateHandle certificate)
		{
			SignerCertificate = certificate;
		}
		
		public CertificateHandle GetSignerCertificate()
		{
			return SignerCertificate;
		}
		
		public void  SetDetachedSignature(bool value)
		{
			DetachedSignature = value;
		}
		
		public bool IsDetachedSignature()
		{
			return DetachedSignature;
		}
		
		/// <summary>
		/// Upper-cases the name, picks a key size from it, then converts it to an OID. For example,
		/// "aescbc192" gives KeySize 192 and OID 2.16.840.1.101.3.4.1.22. "RC2" gives KeySize 0 and
		/// OID 1.2.840.113549.3.2, then the 128 default. "3DES" keeps KeySize 0. A name not in
		/// AlgorithmOid, such as a dotted OID, is kept as given.
		/// </summary>
		public void  SetAlgorithm(System.String  algorithm)
		{
			algorithm = algorithm.ToUpper();
			CipherOid = ByteSegments.EmptyIfNull(algorithm);
			if (CipherOid.Equals("RC2CBC40"))
			{
				KeySize = 40;
			}
			else if (CipherOid.Equals("RC2CBC64"))
			{
				KeySize = 64;
			}
			else if (CipherOid.Equals("RC2CBC128"))
			{
				KeySize = 128;
			}
			else if (CipherOid.Equals("AESCBC128"))
			{
				KeySize = 128;
			}
			else if (CipherOid.Equals("AESCBC192"))
			{
				KeySize = 192;
			}
			else if (CipherOid.Equals("AESCBC256"))
			{
				KeySize = 256;
			}
			else
			{
				KeySize = 0;
			}
			CipherOid = AlgorithmOid.ToOid(CipherOid);
			// The default applies after the OID lookup, so plain "RC2", "RC2CBC" or "AES", or an
			// RC2 or AES-128 OID passed directly, all end at 128 bits.
			if ((CipherOid.Equals("1.2.840.113549.3.2") || CipherOid.Equals("2.16.840.1.101.3.4.1.2")) && KeySize == 0)
			{
				KeySize = 128;
			}
		}
		
		public System.String GetAlgorithm()
		{
			return CipherOid;
		}
		
		public void  SetIncludeCertificate(bool value)
		{
			IncludeCertificate = value;
		}
		
		public bool GetIncludeCertificate()
		{
			return IncludeCertificate;
		}
		
		public void  SetContentHeader(System.String  header)
		{
			ContentHeader = ByteSegments.EmptyIfNull(header);
		}
		
		public System.String GetContentHeader()
		{
			return ContentHeader;
		}
		
		public byte[] GetMessage()
		{
			return Message;
		}
		
		public void  SetMessage(byte[] data)
		{
			Message = ByteSegments.CopyOf(data);
		}
		
		public void  SetIncludeChain(bool value)
		{
			IncludeChain = value;
		}
		
		public bool GetIncludeChain()
		{
			return IncludeChain;
		}
		
		public ObjectList GetHeaders()
		{
			return HeaderList;
		}
		
		/// <summary>
		/// Joins headers as "Name:" plus " value" and CRLF, so Content-Type text/plain becomes
		/// "Content-Type: text/plain\r\n" and a nameless entry becomes " value\r\n" with a leading
		/// space. IsSignedMessage and IsEnvelopedMessage search this text case-insensitively;
		/// EncryptAndSignContent searches it case-sensitively.
		/// </summary>
		public System.String GetHeadersText()
		{
			System.String  text = "";
			int index = 0;
			while (index < HeaderList.Size())
			{
				if (((HeaderValue)HeaderList.ItemAt(index)).GetName().Length > 0)
				{
					text = text + ((HeaderValue)HeaderList.ItemAt(index)).GetName() + ":";
				}
                text = text + " " + ((HeaderValue)HeaderList.ItemAt(index)).GetValue() + "\r\n";
				index++;
			}
			return text;
		}
		
		public void  ParseHeaders(System.String  text)
		{
			HeaderBlock.ParseHeaders(HeaderList, text);
		}
		
		/// <summary>
		/// These are substring tests on all headers lowercased, not on a parsed Content-Type. A
		/// header such as "Content-Type: application/pkcs7-mime; smime-type=signed-data" makes both
		/// this method and IsEnvelopedMessage return true.
		/// </summary>
		public bool IsSignedMessage()
		{
			System.String  text = this.GetHeadersText().ToLower();
			if (text.IndexOf("application/pkcs7-signature") != - 1)
				return true;
			else if (text.IndexOf("application/x-pkcs7-signature") != - 1)
				return true;
			else if (text.IndexOf("signed-data") != - 1)
				return true;
			return false;
		}
		
		public bool IsEnvelopedMessage()
		{
			System.String  text = this.GetHeadersText().ToLower();
			if (text.IndexOf("application/pkcs7-mime") != - 1)
				return true;
			else if (text.IndexOf("application/x-pkcs7-mime") != - 1)
				return true;
            else if (text.ToLower().IndexOf("enveloped-data") != -1)
                return true;
			return false;
		}
		
		public ObjectList GetRecipients()
		{
			return Recipients;
		}
		
		public ObjectList GetVerifiedCertificates()
		{
			return VerifiedCertificates;
		}
		
		public System.String GetDigestAlgorithm()
		{
			return DigestAlgorithm;
		}

        /// <summary>
        /// Stores an OID when the upper-cased name is in AlgorithmOid; for example, "sha-256"
        /// becomes 2.16.840.1.101.3.4.2.1. Other names are kept upper-cased.
        /// </summary>
        public void SetDigestAlgorithm(string algorithm)
		{
			algorithm = algorithm.ToUpper();
			DigestAlgorithm = AlgorithmOid.ToOid(ByteSegments.EmptyIfNull(algorithm));
		}

        protected internal string GetCsp()
		{
			return Csp;
		}

        protected internal void SetCsp(string value)
		{
			Csp = value;
		}
		
		/// <summary>
		/// Same join as GetHeadersText but with the space after the colon, and a nameless entry
		/// adds only its value and CRLF. This form is handed to encoders and verifiers.
		/// </summary>
		public System.String BuildHeaders()
		{
			System.String  text = "";
			int index = 0;
			while (index < HeaderList.Size())
			{
				HeaderValue header = (HeaderValue) HeaderList.ItemAt(index);
                if (header.GetName().Length > 0)
				{
					text = text + header.GetName() + ": ";
				}
                text = text + header.GetValue() + "\r\n";
				index++;
			}
			return text;
		}
		
		private SmimeEventSink GetEventSink()
		{
			if (eventSink == null)
			{
				eventSink = new SmimeEventSink(this);
			}
			return (SmimeEventSink) eventSink;
		}
		
		/// <summary>
		/// Chooses the digest from HashAlgorithmCode and stores the result in ComputedHash. An
		/// unknown code returns early and leaves ComputedHash as it was, and cryptographic failures
		/// surface as EngineException.
		/// </summary>
		protected internal void  ComputeHash(byte[] data)
		{
			System.String  algorithm = "";
			if (HashAlgorithmCode == 2)
			{
				algorithm = "md5";
			}
			else if (HashAlgorithmCode == 1)
			{
				algorithm = "sha1";
			}
			else if (HashAlgorithmCode == 4)
			{
				algorithm = "sha-256";
			}
			else if (HashAlgorithmCode == 5)
			{
				algorithm = "sha-384";
			}
			else if (HashAlgorithmCode == 6)
			{
				algorithm = "sha-512";
			}
			else if (HashAlgorithmCode == 3)
			{
				algorithm = "sha-224";
			}
			else
			{
				return ;
			}
			try
			{
				ComputedHash = HashComputer.ComputeHash2(algorithm, data);
			}
			catch (System.Security.Cryptography.CryptographicException ex)
			{
				throw new EngineException(ex);
			}
		}
		
		internal void  ClearHash()
		{
			ComputedHash = ClientContext.EmptyBytes;
		}
		
		/// <summary>
		/// Restores the per-message defaults: detached signatures with the certificate included,
		/// 3DES and SHA1, a text/plain content header, and an empty message, header list and
		/// recipient list. Streams, certificates, ExtraCertificates, verification results and the
		/// boolean options not set here keep their values.
		/// </summary>
		public void  Reset()
		{
			Operation = 0;
			IncludeCertificate = true;
			DetachedSignature = true;
			Message = ClientContext.EmptyBytes;
			HeaderList.Clear();
			Recipients.Clear();
			SetAlgorithm("3DES");
			SetDigestAlgorithm("SHA1");
			ContentHeader = "Content-Type: text/plain\r\n";
		}
		
		/// <summary>
		/// Clears ComputedHash and records the operation, then prepares streams for every code
		/// except 0 and 1. Operation must be set before PrepareStreams, which treats 8 differently.
		/// Codes 0 and 1 only Reset and return, skipping FinishStreams.
		/// </summary>
		internal void  RunOperation(int operation)
		{
			ClearHash();
			Operation = operation;
			if (operation != 0 && operation != 1)
				PrepareStreams();
			try
			{
				switch (operation)
				{
					
					case 0: 
						
					case 1: 
						Reset();
						return ;
					
					
					case 2: 
						EncryptContent();
						break;
					
					
					case 3: 
						SignContent();
						break;
					
					
					case 4: 
						EncryptAndSignContent();
						break;
					
					
					case 5: 
						DecryptContent();
						break;
					
					
					case 6: 
						VerifyContent();
						break;
					
					
					case 7: 
						DecryptAndVerifyContent();
						break;
					
					
					case 8: 
						ShowResults();
						break;
				}
			}
			catch (EngineException ex)
			{
				// Only EngineException gets this cleanup. Either the CryptoAPI sink is cleaned, or
				// streams this class created are closed and dropped, with close errors ignored so
				// that the original exception is the one rethrown.
				if (UseCryptoApi)
				{
					GetEventSink().Cleanup();
				}
				else
				{
					try
					{
						if (OwnsInputStream)
						{
							InputStream.Close();
							InputStream = null;
						}
						if (OwnsOutputStream)
						{
							OutputStream.Close();
							OutputStream = null;
						}
					}
					catch (System.Exception)
					{
					}
				}
				throw ex;
			}
			// On success, owned output is copied into Message, streams are released and Operation
			// goes back to 0.
			FinishStreams();
			Operation = 0;
		}
		
		/// <summary>
		/// File-to-file decryption that bypasses RunOperation. It sets InputStream and OutputStream
		/// directly, runs DecryptContent, and always closes and clears both, so Message is not
		/// touched. A signing certificate with a private key is required first, and IOExceptions
		/// become EngineException 303.
		/// </summary>
		public void  DecryptStreams(System.String  inputFile, System.String  outputFile)
		{
			if (UseCryptoApi)
			{
				GetEventSink().DecryptStreams(inputFile, outputFile);
				return ;
			}
			try
			{
				CheckDigitalId();
				InputStream = new FileBackedStream(inputFile);
				try
				{
					OutputStream = new FileOpener(outputFile);
					DecryptContent();
				}
				finally
				{
					if (InputStream != null)
					{
						InputStream.Close();
					}
					if (OutputStream != null)
					{
						OutputStream.Close();
					}
					InputStream = OutputStream = null;
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(303, "An I/O exception has occurred: " + EngineException.MessageOf(ex));
			}
		}
		
		/// <summary>
		/// Encrypts a file to the signing certificate alone. The configured recipients are cleared
		/// and replaced with a new handle built from SigningCertificate's encoded bytes, so they
		/// are gone after this call. The content header is ContentHeader as set, not rebuilt from
		/// HeaderList, and encoder headers are neither written nor parsed. Data is copied in 64 KiB
		/// chunks, and both files are closed in finally with close errors ignored.
		/// </summary>
		public void  EncryptStreams(System.String  inputFile, System.String  outputFile)
		{
			if (UseCryptoApi)
			{
				GetEventSink().EncryptStreams(inputFile, outputFile);
				return ;
			}
			MessageStreamAdapter input = null;
			MessageStreamAdapter output = null;
			try
			{
				if (SigningCertificate == null)
				{
					throw new EngineException(199, "No certificate was specified.");
				}
				input = new FileBackedStream(inputFile);
				output = new FileOpener(outputFile);
				Recipients.Clear();
				Recipients.Add(new CertificateHandle(SigningCertificate.GetEncoded()));
				MimeEncoder encoder = new MimeEncoder(syncRoot);
				encoder.SetSkipBase64(SkipBase64Encoding);
				encoder.SetCipher(CipherOid, KeySize);
				encoder.SetRecipients(Recipients);
				input = encoder.Encode(input, true, false, false, ContentHeader, this.ApplyBase64Encoding, 0);
                int count = 0;
				byte[] buffer = new byte[65536];
				while ((count = input.Read(buffer)) > 0)
				{
					output.Write(buffer, 0, count);
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(303, "An I/O exception has occurred: " + EngineException.MessageOf(ex));
			}
			finally
			{
				if (output != null)
				{
					try
					{
						output.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
				if (input != null)
				{
					try
					{
						input.Close();
					}
					catch (System.IO.IOException)
					{
					}
				}
			}
		}
		
		public void  Report()
		{
			RunOperation(8);
		}
		
		/// <summary>
		/// Passes the built headers and the current input stream to a ResultReporter. Under
		/// operation 8 the in-process streams are used even when UseCryptoApi is set, and
		/// FinishStreams leaves Message unchanged.
		/// </summary>
		public void  ShowResults()
		{
			ResultReporter reporter = new ResultReporter(component);
			reporter.Report(BuildHeaders(), InputStream);
		}
		
		/// <summary>
		/// Needs at least one recipient with PEM data. With no headers it adds a text/plain
		/// iso-8859-1, 8bit default, then rebuilds ContentHeader from HeaderList and embeds it in
		/// the encrypted content only when IncludeInternalHeaders is on. InputStream is replaced by
		/// the encoder's output stream before the copy.
		/// </summary>
		public void  EncryptContent()
		{
			if (UseCryptoApi)
			{
				GetEventSink().Encrypt();
				return ;
			}
			CheckRecipients();
			if (HeaderList.Size() == 0)
			{
				HeaderList.Add(new HeaderValue("Content-Type", "text/plain; charset=\"iso-8859-1\""));
				HeaderList.Add(new HeaderValue("Content-Transfer-Encoding", "8bit"));
			}
			ContentHeader = BuildHeaders();
			MimeEncoder encoder = new MimeEncoder(syncRoot);
			encoder.SetSkipBase64(SkipBase64Encoding);
			encoder.SetCipher(CipherOid, KeySize);
			encoder.SetRecipients(Recipients);
			InputStream = encoder.Encode(InputStream, true, false, false, this.IncludeInternalHeaders?ContentHeader:"", this.ApplyBase64Encoding, 0);
			try
			{
				// With IncludeHeaders the outer headers are written as Latin-1 ahead of the body
				// and HeaderList is emptied. Otherwise they stay out of the output and are parsed
				// into HeaderList for the caller.
				if (IncludeHeaders)
				{
					OutputStream.Write(ByteSegments.Latin1Bytes(encoder.GetHeaders()));
					HeaderList.Clear();
				}
				else
				{
					ParseHeaders(encoder.GetHeaders());
				}
				int count = 0;
                byte[] buffer = new byte[65536];
				// Copies in 64 KiB chunks until Read returns 0 or less, then closes both streams;
				// FinishStreams still runs afterwards for owned streams.
				while ((count = InputStream.Read(buffer)) > 0)
				{
					OutputStream.Write(buffer, 0, count);
				}
				InputStream.Close();
				OutputStream.Close();
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(220, "Unable to encrypt stream (" + EngineException.Describe(ex, true) + ").");
			}
		}
		
		/// <summary>
		/// Requires a signing certificate with a private key. MimeTree is rebuilt with two parts:
		/// part 0 gets a text/plain iso-8859-1 default when HeaderList is empty and HeaderList's
		/// headers otherwise, and its header text becomes ContentHeader. The encoder gets the
		/// signer, RecipientCertificate as second signer, the detached flag, the timestamp choice,
		/// the digest OID and the certificate-inclusion options.
		/// </summary>
		public void  SignContent()
		{
			if (UseCryptoApi)
			{
				GetEventSink().Sign();
				return ;
			}
			CheckDigitalId();
			MimeTree.DoAction(5);
			MimeTree.SetBoundary("");
			MimeTree.GetParts().Add(new MimePart());
			MimeTree.GetParts().Add(new MimePart());
			if (HeaderList.Size() == 0)
			{
				MimeTree.GetPart(0).SetEncodingIndex(0);
				MimeTree.GetPart(0).SetContentType("text/plain");
				MimeTree.GetPart(0).ParseContentType("charset=\"iso-8859-1\"");
			}
			else
			{
				MimeTree.GetPart(0).SetEncodingIndex(3);
				MimeTree.GetPart(0).ParseHeaderText(BuildHeaders());
			}
			ContentHeader = MimeTree.GetPart(0).GetHeaderText();
			// Zeroed on each signing path, so ComputeHash does nothing until the code is set
			// again.
			HashAlgorithmCode = 0;
			MimeEncoder encoder = new MimeEncoder(syncRoot);
			encoder.SetSkipBase64(SkipBase64Encoding);
			encoder.SetSigner(SigningCertificate);
			encoder.SetSecondSigner(RecipientCertificate);
			encoder.SetDetached(DetachedSignature);
			encoder.SetSignedAttributes(GenerateTimestamp);
			encoder.SetDigestOid(DigestAlgorithm);
			encoder.SetIncludeCertificate(IncludeCertificate);
			encoder.SetIncludeChain(IncludeChain);
			InputStream = encoder.Encode(InputStream, false, false, true, this.IncludeInternalHeaders?ContentHeader:"", this.ApplyBase64Encoding, 0);
			try
			{
				if (IncludeHeaders)
				{
					OutputStream.Write(ByteSegments.Latin1Bytes(encoder.GetHeaders()));
					HeaderList.Clear();
				}
				else
				{
					ParseHeaders(encoder.GetHeaders());
				}
				int count = 0;
                byte[] buffer = new byte[65536];
				while ((count = InputStream.Read(buffer)) > 0)
				{
					OutputStream.Write(buffer, 0, count);
				}
				InputStream.Close();
				OutputStream.Close();
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(220, "Unable to encrypt stream (" + EngineException.Describe(ex, true) + ").");
			}
		}
		
		/// <summary>
		/// Header defaults differ from EncryptContent. With no headers it adds 7bit; with headers
		/// but no "Content-Transfer-Encoding" (a case-sensitive search of GetHeadersText) it
		/// appends an 8bit one, so a lone "Content-Type: text/html" gains
		/// "Content-Transfer-Encoding: 8bit". ContentHeader is embedded whatever
		/// IncludeInternalHeaders says.
		/// </summary>
		public void  EncryptAndSignContent()
		{
			if (UseCryptoApi)
			{
				GetEventSink().SignAndEncrypt();
				return ;
			}
			if (HeaderList.Size() == 0)
			{
				HeaderList.Add(new HeaderValue("Content-Type", "text/plain; charset=\"iso-8859-1\""));
				HeaderList.Add(new HeaderValue("Content-Transfer-Encoding", "7bit"));
			}
			else
			{
				if (GetHeadersText().IndexOf("Content-Transfer-Encoding") < 0)
				{
					HeaderList.Add(new HeaderValue("Content-Transfer-Encoding", "8bit"));
				}
			}
			ContentHeader = BuildHeaders();
			// Recipients are checked after the headers are added, so a failure here leaves the
			// added headers in HeaderList.
			CheckRecipients();
			HashAlgorithmCode = 0;
			MimeEncoder encoder = new MimeEncoder(syncRoot);
			encoder.SetSkipBase64(SkipBase64Encoding);
			encoder.SetSigner(SigningCertificate);
			encoder.SetSecondSigner(RecipientCertificate);
			encoder.SetDetached(DetachedSignature);
			encoder.SetCipher(CipherOid, KeySize);
			encoder.SetSignedAttributes(GenerateTimestamp);
			encoder.SetDigestOid(DigestAlgorithm);
			encoder.SetIncludeCertificate(IncludeCertificate);
			encoder.SetIncludeChain(IncludeChain);
			encoder.SetRecipients(Recipients);
			InputStream = encoder.Encode(InputStream, true, false, true, ContentHeader, this.ApplyBase64Encoding, 0);
			try
			{
				if (IncludeHeaders)
				{
					OutputStream.Write(ByteSegments.Latin1Bytes(encoder.GetHeaders()));
					HeaderList.Clear();
				}
				else
				{
					ParseHeaders(encoder.GetHeaders());
				}
				int count = 0;
                byte[] buffer = new byte[65536];
				while ((count = InputStream.Read(buffer)) > 0)
				{
					OutputStream.Write(buffer, 0, count);
				}
				InputStream.Close();
				OutputStream.Close();
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(220, "Unable to encrypt stream (" + EngineException.Describe(ex, true) + ").");
			}
		}
		
		/// <summary>
		/// With IncludeHeaders, ReadInput first moves the header block from InputStream into
		/// HeaderList, so the verifier receives the headers as text and the body as a stream.
		/// SigningCertificate is passed as the own certificate. Afterwards HeaderList gets the
		/// inner entity headers, and SetAlgorithm records the cipher found, which also recomputes
		/// KeySize.
		/// </summary>
		public void  DecryptContent()
		{
			if (UseCryptoApi)
			{
				GetEventSink().Decrypt();
				return ;
			}
			if (IncludeHeaders)
			{
				ReadInput();
			}
			SignatureVerifier verifier = new SignatureVerifier(component, syncRoot, OutputStream);
			verifier.SetDecrypt(true);
			verifier.SetOwnCertificate(SigningCertificate);
			verifier.SetVerifyCertificate(VerifyCertificate);
			verifier.SetRecipientCert(RecipientCert);
			verifier.SetRecipientCertFile(RecipientCertFile);
			verifier.SetParseInternalHeaders(ParseInternalHeaders);
			verifier.Decode(BuildHeaders(), InputStream);
			ParseHeaders(verifier.GetEntityHeaders());
			SetAlgorithm(verifier.GetAlgorithm());
		}
		
		/// <summary>
		/// Offers ExtraCertificates and the current SignerCertificate as candidates, then replaces
		/// SignerCertificate, VerifiedCertificates and SmimeCapabilities with what the verifier
		/// found. Every failure is rethrown as LookupException. An EngineException keeps code 201
		/// and any other code becomes 196; other exceptions get 196.
		/// </summary>
		public void  VerifyContent()
		{
			if (UseCryptoApi)
			{
				GetEventSink().Verify();
				return ;
			}
			if (IncludeHeaders)
			{
				ReadInput();
			}
			try
			{
				SignatureVerifier verifier = new SignatureVerifier(component, syncRoot, OutputStream);
				verifier.SetVerify(true);
				verifier.SetCandidates(CollectCertificates());
				verifier.SetParseInternalHeaders(ParseInternalHeaders);
				verifier.Decode(BuildHeaders(), InputStream);
				ParseHeaders(verifier.GetEntityHeaders());
				SignerCertificate = verifier.GetSignerCertificate();
				VerifiedCertificates = verifier.GetChain();
				SmimeCapabilities = verifier.GetCapabilities();
			}
			catch (EngineException ex)
			{
				int code = ex.GetCode();
				if (code != 201)
					code = 196;
				throw new LookupException(ex, code, "Unable to verify signature: " + EngineException.MessageOf(ex));
			}
			catch (System.Exception ex)
			{
				throw new LookupException(ex, 196, "Unable to verify signature: " + EngineException.MessageOf(ex));
			}
		}
		
		/// <summary>
		/// ExtraCertificates come first, then SignerCertificate; the list is empty when neither is
		/// set.
		/// </summary>
		private ObjectList CollectCertificates()
		{
			ObjectList list = new ObjectList();
			if (ExtraCertificates != null && ExtraCertificates.Size() > 0)
				list.AppendAll(ExtraCertificates);
			if (SignerCertificate != null)
				list.Add(SignerCertificate);
			return list;
		}
		
		/// <summary>
		/// Checks for a private-key certificate before reading anything, then runs one verifier
		/// with both decrypt and verify on. Errors propagate as thrown, without the LookupException
		/// wrapping of VerifyContent, and SmimeCapabilities is not updated.
		/// </summary>
		public void  DecryptAndVerifyContent()
		{
			if (UseCryptoApi)
			{
				GetEventSink().DecryptAndVerify();
				return ;
			}
			CheckDigitalId();
			if (IncludeHeaders)
			{
				ReadInput();
			}
			SignatureVerifier verifier = new SignatureVerifier(component, syncRoot, OutputStream);
			verifier.SetDecrypt(true);
			verifier.SetVerify(true);
			verifier.SetOwnCertificate(SigningCertificate);
			verifier.SetRecipientCert(RecipientCert);
			verifier.SetRecipientCertFile(RecipientCertFile);
			verifier.SetCandidates(CollectCertificates());
			verifier.Decode(BuildHeaders(), InputStream);
			ParseHeaders(verifier.GetEntityHeaders());
			SignerCertificate = verifier.GetSignerCertificate();
			VerifiedCertificates = verifier.GetChain();
		}
		
		/// <summary>
		/// Reads byte by byte up to and including the first blank line, leaving the body in
		/// InputStream. After each LF it checks the next byte: another LF ends the block, and so
		/// does a CR followed by LF. So "A: 1\r\n\r\nbody" stops after the second CRLF, as does "A:
		/// 1\n\nbody". End of stream also ends the loop, and the collected bytes are parsed into
		/// HeaderList.
		/// </summary>
		public void  ReadInput()
		{
			try
			{
				ByteBuffer buffer = new ByteBuffer();
				int value = 0;
				while ((value = InputStream.ReadByte()) > - 1)
				{
					buffer.AppendByte((int) (System.Byte) value);
					if (value == 10)
					{
						value = InputStream.ReadByte();
						if (value > - 1) buffer.AppendByte((int) (System.Byte) value);
						if (value == 13)
						{
							value = InputStream.ReadByte();
							if (value > - 1) buffer.AppendByte((int) (System.Byte) value);
							if (value == 10)
								break;
						}
						else if (value == 10)
						{
							break;
						}
					}
				}
				ParseHeaders(buffer.Decode());
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(0, "Error reading data:" + EngineException.MessageOf(ex));
			}
		}
		
		/// <summary>
		/// With UseCryptoApi, every operation except 8 hands stream setup to the sink. Otherwise an
		/// unset input reads from Message and an unset output is an in-memory buffer, and the
		/// ownership flags record which ones were created here; caller-set streams are used as they
		/// are.
		/// </summary>
		protected internal void  PrepareStreams()
		{
			if (UseCryptoApi && Operation != 8)
			{
				GetEventSink().PrepareStreams();
				return ;
			}
			OwnsInputStream = OwnsOutputStream = false;
			if (InputStream == null)
			{
				InputStream = new ByteArrayStream(Message);
				OwnsInputStream = true;
			}
			if (OutputStream == null)
			{
				OutputStream = new MemoryOutputStream();
				OwnsOutputStream = true;
			}
		}
		
		/// <summary>
		/// Closes and drops only the streams PrepareStreams created. For an owned output, Message
		/// becomes its bytes except under operation 8, so after Encrypt with no streams set,
		/// GetMessage returns the encrypted result.
		/// </summary>
		protected internal void  FinishStreams()
		{
			if (UseCryptoApi && Operation != 8)
			{
				GetEventSink().Cleanup();
				return ;
			}
			try
			{
				if (OwnsInputStream)
				{
					InputStream.Close();
					InputStream = null;
				}
				if (OwnsOutputStream)
				{
					if (Operation != 8)
					{
						Message = ((MemoryOutputStream) OutputStream).ToArray();
					}
					OutputStream.Close();
					OutputStream = null;
				}
			}
			catch (System.IO.IOException ex)
			{
				throw new EngineException(0, "Error writing data (" + EngineException.Describe(ex, true) + ").");
			}
		}
		
		/// <summary>
		/// Needs a certificate that holds a private key; signing and decrypting check this first.
		/// </summary>
		protected internal void  CheckDigitalId()
		{
			if (SigningCertificate == null || !SigningCertificate.HasPrivateKey())
			{
				throw new EngineException(222, "No digital id was specified.");
			}
		}
		
		/// <summary>
		/// Counts recipients whose PEM text is non-empty, casting each item to CertificateHandle; a
		/// count of zero throws.
		/// </summary>
		protected internal void  CheckRecipients()
		{
			int count = 0;
			int index = 0;
			while (index < Recipients.Size())
			{
                if (((CertificateHandle) Recipients.ItemAt(index)).GetPem().Length > 0)
					count++;
				index++;
			}
			if (count == 0)
			{
				throw new EngineException(199, "An encryption certificate was not specified.");
			}
		}
		
		/// <summary>
		/// Forwards to the owner only when it implements ISmimeComponent; otherwise the event is
		/// dropped, as in the two methods below.
		/// </summary>
		public override void  FireError(int code, System.String  message)
		{
			if (component != null)
			{
				component.FireError(code, message);
			}
		}
		
		public void  FireRecipientInfo(System.String  issuer, System.String  serialNumber, System.String  details)
		{
			if (component != null)
			{
				component.FireRecipientInfo(issuer, serialNumber, details);
			}
		}
		
		public void  FireSignerCertInfo(System.String  issuer, System.String  serialNumber)
		{
			if (component != null)
			{
				component.FireSignerCertInfo(issuer, serialNumber);
			}
		}
		
		/// <summary>
		/// Looks up the named header's value, unfolds its continuation lines and trims the result.
		/// </summary>
		public static System.String  ExtractText(ObjectList headers, System.String  name)
		{
			return BufferHelper.TrimmedOrEmpty(HeaderBlock.Unfold(HeaderBlock.GetValueOf(headers, name)));
		}
	}
}
