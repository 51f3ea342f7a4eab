/*
 * Presents a read-only stream of known length whose bytes are copied on demand from a source
 * stream into a local temp file. Read and Seek widen the requested span to whole BufferSize blocks
 * and ask the subclass to make sure that span is in the temp file. Data is then served from the
 * temp file at its own position. Close closes both streams and deletes the temp file.
 */
using System;
using System.IO;
using System.Linq;
using MediaManager.Utils;

namespace MediaManager.IO
{
  /// <summary>
  /// Downloads a stream chunk by chunk when needed (by reading from stream or seeking)
  /// For streams that support seek -> use TempStreamWrapper_CanSeek, TempStreamWrapper_NoSeek class for the rest.
  /// </summary>
  abstract class TempStreamWrapper : StreamWrapper
  {
    protected readonly Stream localStream;
    private readonly string tempFile;
    private long length;
    protected long originalStreamPosition;
    public int BufferSize { get; set; } = 1024 * 10; // 10kb

    /// <summary>
    /// The length is passed in rather than read from the source; Length and seeks from End use it.
    /// </summary>
    public TempStreamWrapper(Stream originalStream, long length) : base(originalStream)
    {
      this.length = length;

      tempFile = Path.GetTempFileName();

      localStream = new FileStream(tempFile, FileMode.Create, FileAccess.ReadWrite);
    }

    public override bool CanWrite => false;

    protected abstract void OnAssureLocalStream(long start, int count);

    /// <summary>
    /// This is the temp file's position; each subclass tracks the source's position on its own.
    /// </summary>
    public override long Position { get { return localStream.Position; } set { localStream.Position = value; } }
    public override long Length => length;

    public override void Flush()
    {
      localStream.Flush();
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      AssureLocalStream(localStream.Position, count);

      return localStream.Read(buffer, offset, count);
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      long position;

      switch (origin)
      {
        case SeekOrigin.Begin: position = offset; break;
        case SeekOrigin.Current: position = localStream.Position + offset; break;
        case SeekOrigin.End: position = length + offset; break;
        default: throw new NotSupportedException($"SeekOrigim '{origin}' is not supported");
      }

      AssureLocalStream(position, 0);

      return localStream.Seek(position, SeekOrigin.Begin);
    }

    public override void Close()
    {
      base.Close();
      originalStream.Close();
      localStream.Close();

      File.Delete(tempFile);
    }

    private void AssureLocalStream(long start, int count)
    {
      var end = start + count;

      // expand boundries to buffer size
      var p = BufferSize;

      start = start / p * p;
      // With BufferSize 10240, start 15000 and count 100 give end 15100. Start becomes 10240 and
      // count becomes min(20480, Length) - 10240, so one block is clipped at Length.
      count = (int) (Math.Min(end / p * p + p, Length) - start);

      OnAssureLocalStream(start, count);
    }
  }
}
