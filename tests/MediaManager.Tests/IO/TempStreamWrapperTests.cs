using System.IO;
using System.Linq;
using MediaManager.IO;
using Xunit;

namespace MediaManager.Tests.IO
{
	/// <summary>
	/// The stream a portable device's file is read through when only parts of it are needed: the
	/// data is fetched into a temp file as far as a read or seek needs it.
	/// </summary>
	public class TempStreamWrapperTests
	{
		[Fact]
		public void ASeekFromTheEndLandsAtTheOffsetOfTheWholeFileBeforeItIsFetched()
		{
			var bytes = Enumerable.Range(0, 50000).Select(i => (byte)(i % 251)).ToArray();
			using (var stream = new TempStreamWrapper_NoSeek(new MemoryStream(bytes), bytes.Length))
			{
				Assert.Equal(20000, stream.Seek(-30000, SeekOrigin.End));
				Assert.Equal(bytes[20000], stream.ReadByte());
			}
		}
	}
}
