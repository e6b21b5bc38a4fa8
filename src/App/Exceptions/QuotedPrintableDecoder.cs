/*
 * Decodes quoted-printable text that arrives in arbitrary blocks. Each DecodeBlock call puts the
 * bytes left from the previous call in front of the new ones, decodes what it can, and keeps any
 * escape sequence cut off by the block end in carry for the next call.
 */
namespace App.Exceptions
{
internal sealed class QuotedPrintableDecoder
{
  internal byte[] carry = new byte[0];

  public QuotedPrintableDecoder()
  {
  }

  public byte[] DecodeBlock(byte[] bData, int iOffset, int iCount)
  {
    byte[] data = new byte[this.carry.Length + iCount];
    ArrayCopier.Copy(this.carry, 0, data, 0, this.carry.Length);
    ArrayCopier.Copy(bData, iOffset, data, this.carry.Length, iCount);

    ByteBuffer baos = new ByteBuffer();

    byte[] buf = new byte[2];
    int ch;
    int start = 0;
    while (start < data.Length)
    {
      int pos = start;
      ch = data[pos++];

      // Each pass decodes one unit beginning at start; breaking out leaves start at that unit, so
      // the whole unfinished sequence goes into carry.
      if (ch == '=')
      {
        if (pos >= data.Length)
        {
          break;
        }

        ch = data[pos++];
        // A second '=' must be followed by CRLF, after which the next byte is taken as the first
        // hex digit.
        if (ch == '=')
        {
          if (pos + 2 >= data.Length)
          {
            break;
          }

          if (data[pos++] == '\r' && data[pos++] == '\n')
          {
            ch = data[pos++];
          }
          else
          {
            throw new EngineException(1, "Protocol error.");
          }
        }

        buf[0] = (byte)ch;
        if (pos >= data.Length)
        {
          break;
        }

        buf[1] = (byte)data[pos++];
        // An '=' followed by CRLF is a soft line break and produces no output.
        if (buf[0] == '\r' && buf[1] == '\n')
        {
          start = pos;
          continue;
        }

        if ((buf[0] >= '0' && buf[0] <= '9') ||
            (buf[0] >= 'A' && buf[0] <= 'F') || (buf[0] >= 'a' && buf[0] <= 'f'))
        {
          if (buf[1] < '0' || buf[1] > '9')
            if (buf[1] < 'A' || buf[1] > 'F')
              if (buf[1] < 'a' || buf[1] > 'f')
              {
                throw new EngineException(1, "Protocol error.");
              }

          // Digits subtract '0', uppercase letters '7' and lowercase letters 'W', so "=4a" gives
          // 0x40 | 10 = 0x4A.
          ch = (byte)(((buf[0] - ((buf[0] > '`') ? 'W' : ((buf[0] > '@') ? '7' : '0')))
                & 0xf) << 4) | (buf[1] - ((buf[1] > '`') ? 'W' : ((buf[1] > '@') ? '7' : '0'))
                & 0xf);

          baos.AppendByte((byte)ch);
        }
        else
        {
          throw new EngineException(1, "Protocol error.");
        }
      }
      else
      {
        baos.AppendByte((byte)ch);
      }

      start = pos;
    }

    this.carry = ByteSegments.SubArray(data, start, data.Length - start);
    return baos.ToArray();
  }
}
}
