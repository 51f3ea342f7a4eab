/*
 * For sources that cannot seek, fills the temp file strictly from the front, reading forward until
 * the requested end is covered.
 */
using System.IO;
using MediaManager.Utils;

namespace MediaManager.IO
{
  class TempStreamWrapper_NoSeek : TempStreamWrapper
  {
    public TempStreamWrapper_NoSeek(Stream originalStream, long length) : base(originalStream, length)
    {
    }

    protected override void OnAssureLocalStream(long start, int count)
    {
      var end = start + count;

      // Skipped when the data is already there, or when the end lies past Length, as after a seek
      // beyond the end.
      if (localStream.Length >= end || Length < end)
        return; // already downloaded

      var oldPos = localStream.Position;

      // Appends where the source has reached; originalStreamPosition counts all bytes read so far.
      localStream.Position = originalStreamPosition;

      var buffer = new byte[BufferSize];

      while (localStream.Length < end) // simple and stupid method
      {
        var read = originalStream.Read(buffer, 0, buffer.Length);

        originalStreamPosition += read;

        localStream.Write(buffer, 0, read);

        if (read < buffer.Length && originalStreamPosition < Length)
          throw new IOException("Cannot read data from original stream");
      }

      localStream.Position = oldPos;
    }
  }
}
