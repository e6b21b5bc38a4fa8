/*
 * Streams a multipart/signed body: the opening boundary line, then the source's bytes unchanged,
 * then a detached S/MIME signature part named smime.p7s and the closing boundary. FillBuffer is a
 * small state machine (0 boundary, 1 content, 4 done) that refills one buffer, which ReadByte and
 * ReadBlock drain. The signature is built only after the source is exhausted, from the digest the
 * source returns, so the whole content must be read before the final part appears. The static
 * helpers build the CMS SignedData for one or two signers.
 */
using System;
using System.Text;

namespace App.Exceptions
{
internal sealed class SignatureMimePartStream : MessageStreamAdapter
{
  private bool binaryEncoding;
  private bool includeAttributes;
  private bool includeCertificates;

  private InnerStream source = null;

  /// <summary>
  /// Selects the digest through the numbers BuildDigestAlgorithm accepts (1 to 6); 0 means the
  /// source is not asked for a digest.
  /// </summary>
  private int hashAlgorithm = 0;

  private bool includeChain = true;

  private int length = 0;

  private byte[] buffer = null;

  private int position = 0;

  private string boundary = "";

  private int state = 0;

  private CertificateHandle certificate = null;

  private CertificateHandle secondaryCertificate = null;

  internal SignatureMimePartStream(InnerStream c, String strBoundary, bool binary, bool attributes, bool certificates,
   bool chain, int hash, CertificateHandle sc, CertificateHandle sSC)
  {
    this.source = c;
    // Stored with its leading dashes; the closing delimiter appends two more.
    this.boundary = "--" + strBoundary;
    this.binaryEncoding = binary;
    this.includeAttributes = attributes;
    this.includeCertificates = certificates;
    this.includeChain = chain;
    this.hashAlgorithm = hash;
    this.certificate = sc;
    this.secondaryCertificate = sSC;
  }



  public override int ReadByte()
  {
    if (position >= length)
    {
      FillBuffer();
      if (length == 0)
      {
        return -1;
      }

    }

    return buffer[position++];
  }

  public override int Read(byte[] d)
  {
    return ReadBlock(d, 0, d.Length);
  }

  public override int ReadBlock(byte[] d, int e, int len)
  {
    int i = 0;
    while (i < len)
    {
      if (position >= length)
      {
        FillBuffer();
      }

      int h;
      // length is 0 only after the signature part has been sent, which ends the copy loop.
      if (length <= 0)
      {
        break;
      }

      h = System.Math.Min(len - i, length - position);
      ArrayCopier.Copy(buffer, position, d, e + i, h);
      i += h;
      position += h;
    }

    return i;
  }

  public override int Available()
  {
    // Counts buffered bytes plus what the source reports, so the signature part still to come is
    // not included.
    int dataLeft = length - position + this.source.Available();
    return dataLeft > 0 ? dataLeft : 0;
  }

  public override void Close()
  {
    this.source.Close();
  }

  private void FillBuffer()
  {
    length = position = 0;
    switch (state)
    {

    case 0:
    {
      buffer = ByteSegments.Latin1Bytes(boundary + "\r\n");
      length = buffer.Length;
      state = 1;
      return;
    }

    case 1:
    {
      buffer = new byte[65536];

      // A read of 0 or less ends the content and falls through to build the signature part in this
      // same call.
      length = this.source.Read(buffer);
      if (length > 0)
      {
        return;
      }

      state = 3;
      break;
    }

    // State 3 also leads to the signature part; state 4 and any other value leave length 0, which
    // readers treat as end of stream.
    case 3:
      break;

    default:
      return;
    }

    ByteBuffer part = new ByteBuffer();

    part.Append(ClientContext.CrLf);
    part.AppendText(boundary);
    part.Append(ClientContext.CrLf);

    part.AppendText("Content-Type: application/pkcs7-signature; " +
        " \tname=\"smime.p7s\"\r\n");
    part.AppendText("Content-Disposition: attachment; filename=\"smime.p7s\"\r\n");
    if (binaryEncoding)
    {
      part.AppendText("Content-Transfer-Encoding: binary\r\n\r\n");
    }
    else
    {
      part.AppendText("Content-Transfer-Encoding: base64\r\n\r\n");
    }

    // Encode & sign as ".p7s" attachment
    byte[] bSignedData = null;
    // With hash 0 the signer gets null data, and BuildDigestAlgorithm then rejects 0, so Sign
    // throws error 194.
    if (hashAlgorithm != 0)
    {
      bSignedData = this.source.GetDigest();
    }

    byte[] bSig = SignData(bSignedData);
    // Base64 mode writes the DER signature through ToBase64; binary mode writes the DER bytes
    // unchanged.
    part.Append(binaryEncoding ? bSig : ByteSegments.ToBase64(bSig, 0, bSig.Length, true));
    part.Append(ClientContext.CrLf);
    part.AppendText(boundary + "--");
    part.Append(ClientContext.CrLf);
    buffer = part.ToArray();
    length = buffer.Length;
    state = 4;
  }

  public byte[] SignData(byte[] d)
  {
    return Sign(d, certificate, hashAlgorithm, includeAttributes, includeCertificates, includeChain, secondaryCertificate);
  }

  /// <summary>
  /// Builds a DER ContentInfo of type signedData whose encapsulated data content is marked absent,
  /// which makes the signature detached; data is the content digest. When secondarySC is given, a
  /// second signer uses the same digest algorithm, and its certificates join the same set.
  /// </summary>
  public static byte[] Sign(byte[] data, CertificateHandle sc, int iAlgID, bool bAttributes, bool bCertificates, bool bChain, CertificateHandle secondarySC)
  {
    try
    {
      CertificateHolder cert = ParseCertificate(sc);
      CertificateHolder secondaryCert = secondarySC == null ? null : ParseCertificate(secondarySC);
      DigestAlgorithm digestAlg = BuildDigestAlgorithm(iAlgID);
      SignerInfo signerInfo = BuildSignerInfo(data, digestAlg, bAttributes, cert, sc);
      SignerInfo secondarySignerInfo = secondarySC == null ? null : BuildSignerInfo(data, digestAlg, bAttributes, secondaryCert, secondarySC);

      SignedData signedData = new SignedData();
      signedData.Version.Value = 1;
      signedData.DigestAlgs.Add(digestAlg);
      signedData.EncapContent.ContentType.Oid = "1.2.840.113549.1.7.1";
      signedData.EncapContent.Content.Inner = new NullParameters();
      signedData.EncapContent.Content.SetPresent(false);

      if (bCertificates)
      {
        CertificateSet certificates = new CertificateSet();
        AddCertificates(certificates, sc, cert, bChain);
        if (secondarySC != null)
        {
          AddCertificates(certificates, secondarySC, secondaryCert, bChain);
        }

        signedData.Certificates = certificates;
      }

      // Certificates are included or left out as a whole according to bCertificates.
      signedData.Certificates.SetPresent(bCertificates);
      signedData.SignerInfos.Add(signerInfo);
      if (secondarySC != null)
      {
        signedData.SignerInfos.Add(secondarySignerInfo);
      }

      ContentInfo smime = new ContentInfo();
      smime.ContentType.Oid = "1.2.840.113549.1.7.2";
      smime.Content.Inner = signedData;
      return smime.ToDer();
    }
    catch (Exception e)
    {
      // Engine errors pass through unchanged; any other failure becomes error 220 with its
      // message.
      if (e is EngineException)
      {
        throw (EngineException)e;
      }

      throw new EngineException(220, "Unable to prepare signature: " + EngineException.MessageOf(e));
    }
  }

  /// <summary>
  /// Returns a SignerInfo that names the signer by issuer and serial number and holds an RSA
  /// signature over a DigestInfo. With bAttributes, data goes into the message-digest attribute,
  /// and the signed digest covers the DER attributes instead of the content.
  /// </summary>
  public static SignerInfo BuildSignerInfo(byte[] data, DigestAlgorithm digestAlg, bool bAttributes, CertificateHolder cert, CertificateHandle sc)
  {
    SignerInfo signerInfo = new SignerInfo();

    if (bAttributes)
    {
      signerInfo.SignedAttrs.SetPresent(true);

      // The three attributes added are content type with value data, signing time set to the
      // current time, and message digest holding data.
      Attribute contentTypeAttribute = new Attribute();
      contentTypeAttribute.Type.Oid = "1.2.840.113549.1.9.3";
      AttributeType contentType = new AttributeType();
      contentType.Oid = "1.2.840.113549.1.7.1";
      contentTypeAttribute.Values.Add(contentType);
      signerInfo.SignedAttrs.Add(contentTypeAttribute);

      Attribute signingTimeAttribute = new Attribute();
      signingTimeAttribute.Type.Oid = "1.2.840.113549.1.9.5";
      SigningTimeValue dateTime = new SigningTimeValue();
      dateTime.SetNow();
      signingTimeAttribute.Values.Add(dateTime);
      signerInfo.SignedAttrs.Add(signingTimeAttribute);

      Attribute digestAttribute = new Attribute();
      digestAttribute.Type.Oid = "1.2.840.113549.1.9.4";
      MessageDigestValue digestOctetString = new MessageDigestValue();
      digestOctetString.Octets = data;
      digestAttribute.Values.Add(digestOctetString);
      signerInfo.SignedAttrs.Add(digestAttribute);

      byte[] attrBytes = signerInfo.SignedAttrs.ToDer();
      attrBytes[0] = (byte)0x31; // SET instead of implicit [0]

      // Calculate digest of SignedAttrbutes, instead of the usual contentDigest
      data = ComputeDigest(attrBytes, digestAlg.Algorithm.Oid);
    }

    // The digest is wrapped with its algorithm identifier before signing, as PKCS #1 v1.5
    // signatures expect.
    SignedAttributes digestInfo = new SignedAttributes();
    digestInfo.DigestAlg.Algorithm = digestAlg.Algorithm;
    digestInfo.Digest.Octets = data;

    byte[] sigData = Signer.Sign(digestInfo.ToDer(), sc.GetPrivateKey(), sc.GetRsaKey(), true);

    signerInfo.Version.Value = 1;
    signerInfo.SignerId.Issuer = cert.TbsCertificate.Issuer;
    signerInfo.SignerId.SerialNumber = cert.TbsCertificate.SerialNumber;
    signerInfo.DigestAlg = digestAlg;
    // The signature algorithm is always recorded as rsaEncryption.
    signerInfo.SignatureAlg.Algorithm.Oid = "1.2.840.113549.1.1.1";
    signerInfo.Signature.Octets = sigData;
    return signerInfo;
  }

  /// <summary>
  /// Maps hash numbers to OIDs as ComputeDigest names them: 1 SHA-1, 2 MD5, 3 SHA-224, 4 SHA-256, 5
  /// SHA-384, 6 SHA-512; any other number throws 194.
  /// </summary>
  public static DigestAlgorithm BuildDigestAlgorithm(int iAlgID)
  {
    DigestAlgorithm digestAlg = new DigestAlgorithm();
    if (iAlgID == 1)
    {
      digestAlg.Algorithm.Oid = "1.3.14.3.2.26";
    }
    else if (iAlgID == 2)
    {
      digestAlg.Algorithm.Oid = "1.2.840.113549.2.5";
    }
    else if (iAlgID == 4)
    {
      digestAlg.Algorithm.Oid = "2.16.840.1.101.3.4.2.1";
    }
    else if (iAlgID == 5)
    {
      digestAlg.Algorithm.Oid = "2.16.840.1.101.3.4.2.2";
    }
    else if (iAlgID == 6)
    {
      digestAlg.Algorithm.Oid = "2.16.840.1.101.3.4.2.3";
    }
    else if (iAlgID == 3)
    {
      digestAlg.Algorithm.Oid = "2.16.840.1.101.3.4.2.4";
    }
    else
    {
      throw new EngineException(194, "Unrecognized hash algorithm.");
    }

    return digestAlg;
  }

  /// <summary>
  /// Parses the handle's encoded bytes into a certificate structure; a failure becomes error 10280
  /// naming the issuer and serial number.
  /// </summary>
  public static CertificateHolder ParseCertificate(CertificateHandle sc)
  {
    CertificateHolder certSender = new CertificateHolder();
    try
    {
      certSender.SetEncoded(sc.GetEncoded());
    }
    catch (Exception)
    {
      throw new EngineException(10280, "Unable to parse certificate." + "(Issuer=" +
        sc.GetIssuer() + ", SerialNum=" + sc.GetSerialNumber() + ")");
    }

    return certSender;
  }

  /// <summary>
  /// Adds the signer certificate and, when includeChain is true and the handle returns a chain,
  /// every chain element after the first.
  /// </summary>
  public static void AddCertificates(CertificateSet certSign, CertificateHandle sc, CertificateHolder certSender,
   bool includeChain)
  {
    CertificateEntry signerCert = new CertificateEntry();
    signerCert.Certificate = certSender;
    certSign.Add(signerCert);

    CertificateHandle[] certChain = includeChain ? sc.GetChain() : null;
    if (certChain != null)
    {
      for (int i = 1; i < certChain.Length; i++)
      {
        CertificateEntry certificatePart = new CertificateEntry();
        CertificateHolder certChainEl = ParseCertificate(certChain[i]);
        certificatePart.Certificate = certChainEl;
        certSign.Add(certificatePart);
      }
    }
  }

  /// <summary>
  /// Hashes the bytes with the algorithm named by the OID; unknown OIDs throw 220, and a
  /// CryptographicException is rewrapped as an engine error.
  /// </summary>
  private static byte[] ComputeDigest(byte[] contentBytes, String digestAlgOID)
  {
    string hashAlgName = "";

    if (digestAlgOID.Equals("1.2.840.113549.2.5"))
    {
      hashAlgName = "md5";
    }
    else if (digestAlgOID.Equals("1.3.14.3.2.26"))
    {
      hashAlgName = "sha1";
    }
    else if (digestAlgOID.Equals("2.16.840.1.101.3.4.2.1"))
    {
      hashAlgName = "sha-256";
    }
    else if (digestAlgOID.Equals("2.16.840.1.101.3.4.2.2"))
    {
      hashAlgName = "sha-384";
    }
    else if (digestAlgOID.Equals("2.16.840.1.101.3.4.2.3"))
    {
      hashAlgName = "sha-512";
    }
    else if (digestAlgOID.Equals("2.16.840.1.101.3.4.2.4"))
    {
      hashAlgName = "sha-224";
    }
    else
    {
      throw new EngineException(220, "Unable to compute message digest.");
    }

    try
    {
      return HashComputer.ComputeHash2(hashAlgName, contentBytes);
    }
    catch (System.Security.Cryptography.CryptographicException e)
    {
      throw new EngineException(e);
    }
  }
}
}
