using System.Collections.Generic;
using System.Linq;
using MediaManager.ViewModel;
using Xunit;

namespace MediaManager.Tests.ViewModel
{
	public class ComparerHelperTests
	{
		[Fact]
		public void DefaultValuesGoFirstOrLast()
		{
			var values = new List<int> { 3, 0, 1, 2 };

			Assert.Equal(new[] { 0, 1, 2, 3 }, values.OrderBy(v => v, Comparer<int>.Create((x, y) => ComparerHelper.CompareDefaultFirst(x, y))).ToArray());
			Assert.Equal(new[] { 1, 2, 3, 0 }, values.OrderBy(v => v, Comparer<int>.Create((x, y) => ComparerHelper.CompareDefaultLast(x, y))).ToArray());
		}

		[Fact]
		public void KeysAreComparedWithTheGivenDefault()
		{
			var names = new[] { "b", null, "", "A" };

			var sorted = names.OrderBy(n => n, Comparer<string>.Create((x, y) => x.CompareDefaultLast(y, s => s))).ToArray();

			Assert.Equal("A", sorted[0]);
			Assert.Equal("b", sorted[1]);
			Assert.True(string.IsNullOrEmpty(sorted[2]) && string.IsNullOrEmpty(sorted[3]));
			Assert.True(ComparerHelper.CompareDefaultLast(5, 7, i => i, -1) < 0);
			Assert.True(ComparerHelper.CompareDefaultLast(-1, 7, i => i, -1) > 0);
			Assert.True(ComparerHelper.CompareDefaultFirst(-1, 7, i => i, -1) < 0);
		}

		[Fact]
		public void CompareForNullPutsNullsLastAndLeavesSetValuesToTheCaller()
		{
			Assert.Null(ComparerHelper.CompareForNull(1, 2));
			Assert.Equal(0, ComparerHelper.CompareForNull(null, null));
			Assert.Equal(1, ComparerHelper.CompareForNull(null, 2));
			Assert.Equal(-1, ComparerHelper.CompareForNull(1, null));
		}
	}
}
