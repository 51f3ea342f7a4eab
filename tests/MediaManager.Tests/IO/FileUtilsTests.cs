/*
 * Checks that AssureValidName swaps each character Windows forbids in names for an underscore and
 * turns null into an empty string.
 */
using MediaManager.Utils;
using Xunit;

namespace MediaManager.Tests.IO
{
	public class FileUtilsTests
	{
		[Fact]
		public void NamesLoseTheCharactersWindowsDoesNotAllow()
		{
			Assert.Equal("AC_DC_ Live.", "AC/DC: Live.".AssureValidName());
			Assert.Equal("a_b_c", FileUtils.AssureValidName("a?b*c"));
			Assert.Equal("", FileUtils.AssureValidName(null));
		}
	}
}
