using MediaManager.Utils;
using Xunit;

namespace MediaManager.Tests.Utils
{
	/// <summary>
	/// Proposed names for new playlists, compared with the existing names in normalized form.
	/// </summary>
	public class NameHelperTests
	{
		[Fact]
		public void ANewNameGetsTheFirstFreeCounter()
		{
			Assert.Equal("Mix 1", NameHelper.GetProposedName("Mix", new string[0]));
			Assert.Equal("Mix 3", NameHelper.GetProposedName("Mix", new[] { "Mix", "mix 1 ", "MIX 2" }));
		}

		[Fact]
		public void WithoutCounterIfPossibleTheBareNameComesFirst()
		{
			Assert.Equal("Mix", NameHelper.GetProposedName("Mix", new[] { "Mix 1" }, true));
			Assert.Equal("Mix 2", NameHelper.GetProposedName("Mix", new[] { " mix" }, true));
		}
	}
}
