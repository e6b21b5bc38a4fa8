/*
 * Streams the source wrapped in a BER-encoded CMS ContentInfo of type compressed data, with the
 * zlib compression algorithm identifier. The constructor encodes the empty structure once and
 * splits it at the content offset into prefix and suffix. FillBuffer then emits the prefix, the
 * compressor's output as a series of OCTET STRING segments, and the suffix. When contentType is
 * not empty, its Latin-1 text is compressed first, ahead of the source bytes.
 */
using System;

namespace App.Exceptions
{
internal sealed class SignedContentStream : MessageStreamAdapter
{
  private int length;

  private MessageStreamAdapter source = null;

  private byte[] buffer = new byte[0];

  private int position = 0;

  private byte[] prefix = null;

  private byte[] suffix = null;

  private int state = 0;

  private string contentType = "";

  private Digester digester = null;



  internal SignedContentStream(MessageStreamAdapter source, string contentType)
  {
    this.source = source;
    this.contentType = contentType;
    MimeEnvelope obj = new MimeEnvelope();
    obj.CompressionAlg.Algorithm.Oid = "1.2.840.113549.1.9.16.3.8";
    obj.CompressionAlg.Parameters.SetPresent(false);
    obj.Content.Content.Inner = new AlgorithmNull();
    obj.Content.ContentType.Oid = "1.2.840.113549.1.7.1";
    ContentInfo cms = new ContentInfo();
    cms.Content.Inner = obj;
    cms.ContentType.Oid = "1.2.840.113549.1.9.16.1.9";
    EncodedData bytes = cms.ToBer();
    prefix = ByteSegments.SubArray(bytes.Encoding, 0, bytes.ContentOffset);
    suffix = ByteSegments.SubArray(bytes.Encoding, bytes.ContentOffset, bytes.Encoding.Length - bytes.ContentOffset);
    digester = new Digester();
  }



  public override int ReadByte()
  {
    // A state can leave the buffer empty when compression yields nothing, so filling repeats until
    // bytes arrive; the end is signalled by length -1, not 0.
    while (position >= length)
    {
      FillBuffer();
      if (length < 0)
      {
        return -1;
      }

    }

    return buffer[position++];
  }

  public override int Read(byte[] b)
  {
    return ReadBlock(b, 0, b.Length);
  }

  public override int ReadBlock(byte[] b, int d, int g)
  {
    int h = 0;
    while (h < g)
    {
      if (position >= length)
      {
        FillBuffer();
      }

      int i;
      if (length < 0)
      {
        break;
      }

      i = System.Math.Min(g - h, length - position);
      ArrayCopier.Copy(buffer, position, b, d + h, i);
      h += i;
      this.position += i;
    }

    return h;
  }

  public override int Available()
  {
    // After the end, length is -1, so the sum is clamped at 0.
    int dataLeft = length - position + source.Available();
    return dataLeft > 0 ? dataLeft : 0;
  }

  public override void Close()
  {
    source.Close();
  }

  private void FillBuffer()
  {
    length = position = 0;

    switch (state)
    {
    case 0:
      {
        buffer = ByteSegments.CopyOf(prefix);
        length = buffer.Length;

        if (contentType.Length > 0)
        {
          state = 1;
        }
        else
        {
          state = 2;
        }

        break;
      }

    case 1:
      {
        state = 2;
        // State 2 is set first, so an empty compressed chunk simply moves on to the source data.
        byte[] chunk = digester.Compress(ByteSegments.Latin1Bytes(contentType));
        if (chunk.Length > 0)
        {
          // Six bytes cover the largest header WriteOctetStringHeader writes: the tag, the
          // length-of-length byte and four length bytes.
          buffer = new byte[chunk.Length + 6];
          int j = WriteOctetStringHeader(buffer, chunk.Length);
          ArrayCopier.Copy(chunk, 0, buffer, j, chunk.Length);
          length = chunk.Length + j;
        }

        break;
      }

    case 2:
      {
        var hold = new byte[65536];
        var read = source.Read(hold);
        byte[] chunk;
        if (read > 0)
        {
          chunk = digester.Compress(hold, 0, read);
        }
        else
        {
          // Finish drains whatever the compressor still holds once the source returns 0 or less.
          chunk = digester.Finish();
          state = 3;
        }

        if (chunk.Length > 0)
        {
          buffer = new byte[chunk.Length + 6];
          int j = WriteOctetStringHeader(buffer, chunk.Length);
          ArrayCopier.Copy(chunk, 0, buffer, j, chunk.Length);
          length = chunk.Length + j;
        }

        break;
      }
    case 3:
      {
        buffer = ByteSegments.CopyOf(this.suffix);
        length = buffer.Length;
        state = 4;
        break;
      }

    case 4:
      {
        buffer = new byte[0];
        // -1 tells ReadByte and ReadBlock that the stream has ended.
        length = -1;
        break;
      }
    }
  }

  /// <summary>
  /// Writes an OCTET STRING tag and definite length and returns the header size. Lengths under 128
  /// take one byte; 300 (0x012C) needs two, giving 04 82 01 2C and a return of 4.
  /// </summary>
  private static int WriteOctetStringHeader(byte[] target, int contentLength)
  {
    int i = 0;
    target[i++] = (byte)0x04; // OCTET STRING.
    if (contentLength < 128)
    {
      target[i++] = (byte)contentLength;
    }
    else
    {
      int octetLen = 0;
      for (int bits = 0; bits < 4; bits++)
      {
        if ((contentLength >> (8 * bits)) > 0)
        {
          octetLen = bits + 1;
        }
      }

      target[i++] = (byte)(octetLen | 0x80);
      for (int j = octetLen; j > 0; j--)
      {
        target[i++] = (byte)((contentLength >> (8 * (j - 1))) & 0xff);
      }
    }

    return i;
  }
}
}
