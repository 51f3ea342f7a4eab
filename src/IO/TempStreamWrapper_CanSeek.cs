/*
 * Fetches only the requested blocks from a seekable source and records which byte ranges of the
 * temp file are filled, so each part is copied once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MediaManager.IO
{
  class TempStreamWrapper_CanSeek : TempStreamWrapper
  {
    /// <summary>
    /// Sorted, merged ranges already written to the temp file.
    /// </summary>
    private List<Range> downloadedRanges = new List<Range>();

    public TempStreamWrapper_CanSeek(Stream originalStream, long length) : base(originalStream, length)
    {
    }

    protected override void OnAssureLocalStream(long start, int count)
    {
      var range = new Range(start, count);

      var list = downloadedRanges;

      foreach (var r in list.ToList())
      {
        if (r.Contains(range))
          return; // already downloaded

        if (range.Contains(r))
          list.Remove(r); // integrated in larger range
        else if (range.IntersectsWith(r)) // start and/or end in that range
        {
          // Overlap at the front cuts off the part already held. For example, with [0,20480) held
          // and [10240,30720) asked, dif is 10240 and the range becomes [20480,30720); the merge
          // below joins it into [0,30720).
          if (r.Start < range.Start)
          {
            var dif = (int) (r.End - range.Start);

            range.Start = r.End;
            range.Count -= dif;
          }
          else
          {
            // Overlap at the back shortens the range so it ends where the held range starts.
            var dif = (int) (range.End - r.Start);
            range.Count -= dif;
          }
        }
      }

      // A negative count is not stored; its End lies before Start, so the copy loop below does
      // nothing.
      if (range.IsValid)
        list.Add(range);

      list.Sort();

      for (var i = 0; i < list.Count - 1; i++) // integerate adjecent ranges
      {
        if (list[i].End >= list[i + 1].Start) // ranges are adjecent?
        {
          list[i] = new Range(list[i].Start, list[i].Count + list[i + 1].Count);
          list.RemoveAt(i + 1);
          i--;
        }
      }

      // download missing data:

      var oldPos = localStream.Position;

      originalStream.Seek(range.Start, SeekOrigin.Begin);
      localStream.Seek(range.Start, SeekOrigin.Begin);

      var buffer = new byte[BufferSize];

      // Copies whole buffers, so the temp file may receive a little more than the range. A short
      // read before Length means the source ended early.
      while (localStream.Position < range.End)
      {
        var read = originalStream.Read(buffer, 0, buffer.Length);

        localStream.Write(buffer, 0, read);

        if (read < buffer.Length && localStream.Position < Length)
          throw new IOException("Cannot read data from original stream");
      }

      // Restores the position that Read and Seek read from after this returns.
      localStream.Position = oldPos;
    }

    private struct Range : IComparable<Range>
    {
      public Range(long start, int count) : this()
      {
        Start = start;
        Count = count;
      }

      public long Start { get; set; }
      public int Count { get; set; }
      public long End => Start + Count;
      public bool IsValid => Count >= 0;

      public int CompareTo(Range other)
      {
        return Start.CompareTo(other.Start);
      }

      public bool IntersectsWith(Range other)
      {
        return (Start >= other.Start && Start < other.End) || (End >= other.Start && End < other.End);
      }

      public bool Contains(Range other)
      {
        return Start <= other.Start && End >= other.End;
      }
    }
  }
}
