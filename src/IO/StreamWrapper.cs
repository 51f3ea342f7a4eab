/*
 * Position, Length and the Can flags are read from the wrapped stream on each call, so the wrapper
 * keeps no copy that could drift from it; a subclass overrides only the members whose behavior it
 * changes.
 */
using System.IO;

namespace MediaManager.IO
{
  /// <summary>
  /// A stream that hands every call on to the stream it wraps; subclasses override what they
  /// change.
  /// </summary>
  abstract class StreamWrapper : Stream
  {
    protected readonly Stream originalStream;

    protected StreamWrapper(Stream originalStream)
    {
      this.originalStream = originalStream;
    }

    public override bool CanRead => originalStream.CanRead;
    public override bool CanSeek => originalStream.CanSeek;
    public override bool CanWrite => originalStream.CanWrite;
    public override long Length => originalStream.Length;
    public override long Position { get { return originalStream.Position; } set { originalStream.Position = value; } }

    public override void Flush()
    {
      originalStream.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      return originalStream.Read(buffer, offset, count);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      return originalStream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
      originalStream.SetLength(value);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      originalStream.Write(buffer, offset, count);
    }

    /// <summary>
    /// The wrapped stream is closed first, then base.Close disposes the wrapper, so closing the
    /// wrapper also releases the stream it wraps.
    /// </summary>
    public override void Close()
    {
      originalStream.Close();
      base.Close();
    }
  }
}
