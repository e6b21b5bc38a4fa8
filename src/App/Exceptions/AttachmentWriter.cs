/*
 * Receives one MIME part's body through the Write methods and buffers it in 64 KiB blocks. On each
 * flush it copies the raw bytes to an optional capture file, then sends them to one of three
 * places: a caller-supplied stream, a file under the save directory, or an in-memory stream. The
 * bytes are decoded first when the part is base64, or quoted-printable with bBin set. The
 * constructor parses the part headers, derives a sanitized file name and extension, reserves a
 * unique file, opens the capture file and reports the chosen name to an SmimeCallback. Close must
 * be called to flush the last partial block; for in-memory output it also keeps the bytes in the
 * data field.
 */
using System;
using System.IO;

namespace App.Exceptions
{
internal sealed class AttachmentWriter : MessageStreamAdapter
{
  /// <summary>
  /// Highest suffix GetUniqueFileName tries; when every candidate is taken it still returns the
  /// name ending in -duplicate-1000.
  /// </summary>
  private const int MAX_UNIQUE = 1000;

  private FileOpener captureStream = null;
  private MessageStreamAdapter output = null;
  private int count = 0;
  /// <summary>
  /// Raw, still-encoded bytes collect here until FlushBuffer runs; count is how many of them are
  /// filled.
  /// </summary>
  private byte[] buffer = new byte[65536];
  private String contentType = "";
  private String savedFileName = "";
  private String dispositionFileName = "";
  private Base64Encoder base64Decoder = null;
  private QuotedPrintableDecoder quotedPrintableDecoder = null;
  /// <summary>
  /// Holds the part body after Close when output went to memory, and stays empty otherwise.
  /// </summary>
  private byte[] data = new byte[0];

  public AttachmentWriter(string strSaveDir, string headers, bool bBin,
          string strCaptureFile, MessageStreamAdapter s, ISmimeComponent cb)
  {
    ObjectList hdrList = new ObjectList();

    HeaderBlock.ParseHeaders(hdrList, headers);
    // The header value is lowered, so the encoding match ignores case; quoted-printable content is
    // only decoded when bBin is true and passes through unchanged otherwise.
    string strCTE = SecureMailer.ExtractText(hdrList, "Content-Transfer-Encoding").ToLower();
    if (strCTE.Equals("base64"))
    {
      base64Decoder = new Base64Encoder();
    }
    else
    {
      if (bBin && strCTE.Equals("quoted-printable"))
      {
        quotedPrintableDecoder = new QuotedPrintableDecoder();
      }
    }

    contentType = SecureMailer.ExtractText(hdrList, "Content-Type").ToLower();

    bool bNullDispo = false;
    bool bDispoDiff = false;
    bool bDupFile = false;
    string strRawDispoFilename, strDispoFilename;
    strRawDispoFilename = GetDispositionFileName(SecureMailer.ExtractText(hdrList, "Content-Disposition"));
    // These three flags are only reported to the callback: the part gave no file name, sanitizing
    // changed the name, and a suffix was added to avoid a clash.
    bNullDispo = ByteSegments.IsEmpty(strRawDispoFilename);
    strDispoFilename = strRawDispoFilename;
    strRawDispoFilename = SanitizeFileName(strRawDispoFilename);
    if (!bNullDispo)
    {
      bDispoDiff = !strDispoFilename.Equals(strRawDispoFilename);
    }

    if (strSaveDir.Length > 0)
    {
      FileReference file = new FileReference(strSaveDir);

      file.CreateDirectories();
    }

    string baseFile, extension;
    baseFile = extension = "";
    // Default extension used when the disposition gives no name; the first match wins, so a type
    // containing both x12 and xml gets .x12.
    if (contentType.IndexOf("x12") > -1)
    {
      extension = ".x12";
    }
    else if (contentType.IndexOf("edifact") > -1)
    {
      extension = ".edifact";
    }
    else if (contentType.IndexOf("xml") > -1)
    {
      extension = ".xml";
    }
    else
    {
      extension = ".edi";
    }

    if (strRawDispoFilename != null && !strRawDispoFilename.Equals(""))
    {
      int index = 0;
      // The extension starts at the first dot, so "invoice.tar.gz" gives base "invoice" and
      // extension ".tar.gz"; a name without a dot gets no extension at all.
      if ((index = strRawDispoFilename.IndexOf(".")) != -1)
      {
        baseFile = Path.Combine(strSaveDir, ByteSegments.Slice(strRawDispoFilename, 0, index));
        extension = ByteSegments.Slice(strRawDispoFilename, index);
      }
      else
      {
        baseFile = Path.Combine(strSaveDir, strRawDispoFilename);
        extension = "";
      }
    }
    else
    {
      // Without a disposition name the base is a generated unique name, and the content-type
      // extension picked above is kept.
      baseFile = Path.Combine(strSaveDir, MailboxNameEncoder.UniqueName(""));
    }

    dispositionFileName = strRawDispoFilename;
    if (contentType.ToLower().IndexOf("application/ediint-cert-exchange+xml") > -1)
    {
      dispositionFileName = "";
      strSaveDir = "";

      // Slip through the filter for certificates,
      // they just happen to be embedded.
      cb = null;
      s = null;
    }

    // A supplied stream takes priority over saving; with neither a stream nor a save directory the
    // body is kept in memory.
    if (s != null)
    {
      output = s;
    }
    else if (!strSaveDir.Equals(""))
    {
      // Save content to file
      try
      {
        savedFileName = GetUniqueFileName(baseFile, extension);
        output = new FileOpener(savedFileName);
        // True when GetUniqueFileName had to add a -duplicate-N suffix.
        bDupFile = !savedFileName.Equals(baseFile + extension);
      }
      catch (Exception e)
      {
        throw new EngineException(304, EngineException.MessageOf(e));
      }
    }
    else
    {
      output = new MemoryOutputStream();
    }

    // Save raw bytes to file
    try
    {
      if (strCaptureFile.Length > 0)
      {
        try
        {
          captureStream = new FileOpener(strCaptureFile, false);
        }
        catch (Exception e)
        {
          throw new EngineException(304, EngineException.MessageOf(e));
        }
      }

      if (cb != null && cb is SmimeCallback)
      {
        ((SmimeCallback)cb).OnSaveAttachment(dispositionFileName, contentType, bNullDispo, bDispoDiff, bDupFile);
      }
    }
    catch (EngineException e)
    {
      // A failed capture-file open or callback undoes the setup: both streams are closed, ignoring
      // IO errors, and the reserved file is deleted before the error is rethrown.
      try
      {
        output.Close();
      }
      catch (IOException ex) { }
      try
      {
        if (captureStream != null)
          captureStream.Close();
      }
      catch (IOException e2) { }

      try
      {
        if (!ByteSegments.IsEmpty(savedFileName))
        {
          FileReference file = new FileReference(savedFileName);
          if (file.Exists())
            file.Delete();
        }
      }
      catch (Exception e1) { }
      throw e;
    }
  }

  public override void WriteByte(int value)
  {
    // The buffer is flushed only when full and before the new byte is stored, so up to 65536 bytes
    // wait until Flush or Close.
    if (count >= buffer.Length)
    {
      FlushBuffer();
    }

    buffer[count++] = (byte)value;
  }

  public override void Write(byte[] data)
  {
    Write(data, 0, data.Length);
  }

  public override void Write(byte[] data, int offset, int length)
  {
    int i = 0;
    while (i < length)
    {
      if (count >= buffer.Length)
      {
        this.FlushBuffer();
      }

      // Copies as much as fits: with 65000 bytes buffered and a 2000-byte write, 536 go in, the
      // buffer flushes, then the remaining 1464 follow.
      int c = System.Math.Min(buffer.Length - count, length - i);
      ArrayCopier.Copy(data, offset, buffer, count, c);
      count += c;
      offset += c;
      i += c;
    }

  }

  private void FlushBuffer()
  {
    // The capture file gets the bytes exactly as received, before any decoding.
    if (captureStream != null)
    {
      captureStream.Write(buffer, 0, count);
    }

    if (base64Decoder != null)
    {
      output.Write(base64Decoder.Decode(buffer, 0, count));
    }
    else if (quotedPrintableDecoder != null)
    {
      // The quoted-printable decoder holds back an escape sequence cut off at the end of this
      // block and prepends it to the next one.
      output.Write(quotedPrintableDecoder.DecodeBlock(buffer, 0, count));
    }
    else
    {
      output.Write(buffer, 0, count);
    }

    count = 0;
  }

  public override void Flush()
  {
    FlushBuffer();
    if (captureStream != null)
    {
      captureStream.Flush();
    }

    output.Flush();
  }

  public override void Close()
  {
    try
    {
      // Errors from the final flush are swallowed so the underlying streams still get closed.
      Flush();
    }
    catch (Exception e)
    {
    }

    if (output is MemoryOutputStream)
    {
      // The in-memory bytes are copied out before the stream is closed.
      data = ((MemoryOutputStream)output).ToArray();
    }

    if (captureStream != null)
    {
      captureStream.Close();
    }

    output.Close();
  }

  private string GetDispositionFileName(string disposition)
  {
    // Text before the first semicolon is the disposition type and is dropped; a value with no
    // semicolon, or starting with one, is parsed whole.
    int index = disposition.IndexOf(";");
    if (index > 0)
    {
      disposition = ByteSegments.Slice(disposition, index + 1);
    }

    ObjectList hdrs = ContentParameter.ParseParameters(disposition);
    return ContentParameter.FindValue(hdrs, "filename");
  }

  private string GetUniqueFileName(string dir, string ext)
  {
    // The first argument is the path without extension; each candidate is created on disk so the
    // name stays reserved until the writer opens it.
    string filename = dir + ext;
    FileReference file = new FileReference(filename);
    if (!file.Exists() && file.CreateFile())
    { //file did not exist and was created
      return filename;
    }

    // Tries base-duplicate-1 through base-duplicate-1000 in order; if none can be created the last
    // candidate is returned anyway.
    for (int a = 1; a <= MAX_UNIQUE; a++)
    {
      filename = dir + "-duplicate-" + a + ext;
      file = new FileReference(filename);
      if (!file.Exists() && file.CreateFile())
        break;
    }

    return filename;
  }

  private string SanitizeFileName(string strIn)
  {
    StringBuilderWrapper buf = new StringBuilderWrapper();
    buf.Append(strIn);
    // Keeps only the text after the last slash or backslash, then removes ? < > : * | and double
    // quotes; for example "..\dir/a?b.txt" becomes "ab.txt".
    int a = buf.LastIndexOf('\\');
    int b = buf.LastIndexOf('/');

    int index = a > b ? a : b;
    if (index >= 0)
      buf.RemoveFirst(index + 1);

    buf.Replace("?", "");
    buf.Replace("<", "");
    buf.Replace(">", "");
    buf.Replace(":", "");
    buf.Replace("*", "");
    buf.Replace("|", "");
    buf.Replace("\"", "");

    return buf.GetText();
  }
}
}
