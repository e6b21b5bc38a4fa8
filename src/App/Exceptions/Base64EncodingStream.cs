/*
 * Wraps a source stream and yields its bytes base64-encoded on read, with CRLF after every 76
 * output characters. FillBuffer reads up to 196608 source bytes at a time and encodes each whole
 * 3-byte group into the output buffer. The 0 to 2 leftover bytes are kept in remainder and placed
 * ahead of the next read. ReadByte and ReadBlock drain the output buffer and refill it when it
 * runs out.
 */
using System.IO;

namespace App.Exceptions
{
internal sealed class Base64EncodingStream : MessageStreamAdapter
{
  /// <summary>
  /// Large enough for a full 196608-byte input, which encodes to 262144 characters, plus one CRLF
  /// per 76 characters.
  /// </summary>
  private byte[] output = new byte[327680];

  private int position = 0;

  private int length = 0;

  /// <summary>
  /// Characters on the current output line; the count carries over between refills, so line breaks
  /// stay every 76 characters across buffers.
  /// </summary>
  private int lineLength = 0;

  private MessageStreamAdapter source = null;

  private byte[] remainder = new byte[0];
  private static char[] alphabet;



  static Base64EncodingStream()
  {
    alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/".ToCharArray();
  }


  public Base64EncodingStream(MessageStreamAdapter source)
  {
    this.source = source;
  }



  public override int ReadBlock(byte[] buffer, int offset, int count)
  {
    // Returns -1 only when not even one byte is available; an IOException after the first byte
    // ends the read with what was already gathered.
    int value = ReadByte();
    if (value == -1)
    {
      return -1;
    }

    buffer[offset] = (byte)value;
    int read = 1;
    try
    {
      while (read < count)
      {
        value = ReadByte();
        if (value == -1)
        {
          break;
        }

        buffer[offset + read] = (byte)value;
        read++;
      }

    }
    catch (IOException)
    {
    }

    return read;
  }



  public override int Read(byte[] buffer)
  {
    return ReadBlock(buffer, 0, buffer.Length);
  }

  public override int ReadByte()
  {
    if (this.position >= length)
    {
      FillBuffer();
      // length stays 0 only when the source gave nothing and no leftover bytes remained, which
      // marks the end of the encoded stream.
      if (length == 0)
      {
        return -1;
      }

    }

    return output[this.position++];
  }

  public override void Close()
  {
    source.Close();
  }

  private void FillBuffer()
  {
    byte[] input = new byte[196608];

    // Copy any leftover bytes into current buffer
    ArrayCopier.Copy(this.remainder, 0, input, 0, this.remainder.Length);

    // Read next buffer
    int readLength = System.Math.Max(0, source.ReadBlock(input, this.remainder.Length, input.Length - this.remainder.Length));
    int currentLength = readLength + this.remainder.Length;
    this.position = length = 0;
    // Example: 10 bytes on hand give 3 groups (12 characters) and a 1-byte remainder.
    int groupCount = currentLength / 3;

    // Save any remainder
    this.remainder = new byte[currentLength % 3];
    ArrayCopier.Copy(input, currentLength - this.remainder.Length, this.remainder, 0, this.remainder.Length);

    for (int i = 0; i < groupCount; i++)
    {
      int index = i * 3;
      // Each 3-byte group becomes four 6-bit indexes into the alphabet; for example "Man" encodes
      // to "TWFu".
      output[length++] = (byte)alphabet[(input[index] >> 2) & 0x3f];
      output[length++] = (byte)alphabet[((input[index] << 4) & 0x30) + ((input[index + 1] >> 4) & 0x0f)];
      output[length++] = (byte)alphabet[((input[index + 1] << 2) & 0x3c) + ((input[index + 2] >> 6) & 0x03)];
      output[length++] = (byte)alphabet[input[index + 2] & 0x3f];
      lineLength += 4;
      if (lineLength == 76)
      {
        output[length++] = ClientContext.Cr[0];
        output[length++] = ClientContext.Lf[0];
        lineLength = 0;
      }
    }

    // If no more data and there are leftover bytes, encode them (possibly adding padding)
    if (currentLength < 3 && this.remainder.Length > 0)
    {
      if (this.remainder.Length == 1)
      {
        output[length++] = (byte)alphabet[(this.remainder[0] >> 2) & 0x3f];
        output[length++] = (byte)alphabet[(this.remainder[0] << 4) & 0x30];
        output[length++] = (byte)'=';
        output[length++] = (byte)'=';
      }
      else if (this.remainder.Length == 2)
      {
        output[length++] = (byte)alphabet[(this.remainder[0] >> 2) & 0x3f];
        output[length++] = (byte)alphabet[((this.remainder[0] << 4) & 0x30) + ((this.remainder[1] >> 4) & 0x0f)];
        output[length++] = (byte)alphabet[(this.remainder[1] << 2) & 0x3c];
        output[length++] = (byte)'=';
      }

      this.remainder = new byte[0];
      lineLength += 4;
      if (lineLength == 76)
      {
        output[length++] = ClientContext.Cr[0];
        output[length++] = ClientContext.Lf[0];
        lineLength = 0;
      }
    }
  }
}
}
