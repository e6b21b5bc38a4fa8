using System.IO;

namespace App.Exceptions {

internal sealed class PassthroughStream : Stream {

  private Stream inner;
  internal static char[] delimiterChars;

  public PassthroughStream(Stream inputstream) {
    inner = inputstream;
  }

  public override bool CanRead {
    get {
      return inner.CanRead;
    }
  }

  public override bool CanSeek {
    get {
      return inner.CanSeek;
    }
  }

  public override bool CanWrite {
    get {
      return inner.CanWrite;
    }
  }

  public override void Flush() {
    inner.Flush();
  }

  public override long Length {
    get {
      return inner.Length;
    }
  }

  public override long Position {
    get {
      return inner.Position;
    }
    set {
      inner.Position = value;
    }
  }

  public override int Read(byte[] abyte0, int i, int j) {
    return inner.Read(abyte0, i, j);
  }

  public override long Seek(long l, SeekOrigin seekorigin) {
    return inner.Seek(l, seekorigin);
  }

  public override void SetLength(long l) {
    inner.SetLength(l);
  }

  public override void Write(byte[] abyte0, int i, int j) {
    inner.Write(abyte0, i, j);
  }

  public override void Close() {
    base.Close();
    if (inner != null) {
      inner.Close();
    }
  }
}
}
