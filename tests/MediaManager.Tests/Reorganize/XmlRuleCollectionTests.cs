/*
 * Tests the rules file: an old (version 1) Rules.xml is written, loaded into a rule collection and
 * saved again. User rules must survive that round trip as custom rules in their original text, and
 * texts that cannot name a file must load as invalid rules.
 */
using System.IO;
using System.Linq;
using MediaManager.Model;
using MediaManager.Reorganize;
using MediaManager.Reorganize.Xml;
using MediaManager.Tests.Config;
using Xunit;

namespace MediaManager.Tests.Reorganize
{
	/// <summary>
	/// The rules as they are kept in Rules.xml in the data folder.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class XmlRuleCollectionTests : DataFolderTestBase
	{
		/// <summary>
		/// From the assertions below: Queen becomes QUEEN, Bijou becomes bijou, and an empty artist
		/// becomes Nobody. When the year is 0, "(1991)" and the space before it disappear.
		/// </summary>
		private const string MyRuleText = @"{Artist:AA?Nobody}\{Album} (?{Year}?)| - {Title:aa}";

		/// <summary>
		/// Writes a version 1 file with the default attributes and the built-in "Artist - Title"
		/// rule, followed by the given rules.
		/// </summary>
		private static void SaveOldRulesFile(params XmlRule[] rules)
		{
			var old = new XmlRuleCollection { Version = 1, DefaultAttributes = XmlRuleCollection.Defaults.Attributes.ToList() };
			old.Rules.Add(new XmlRule(RuleTypes.Music, "Artist - Title", "{Artist} - {Title}"));
			old.Rules.AddRange(rules);
			old.Save();
		}

		[Fact]
		public void AUserRuleOfAnOldFileIsParsedKeptAsCustomAndWrittenBackAsItWasWritten()
		{
			SaveOldRulesFile(new XmlRule(RuleTypes.Music, "Mine", MyRuleText));

			var rules = XmlRuleCollection.Load().ToRuleCollection();

			var mine = Assert.Single(rules.CustomRules);
			Assert.Equal("Mine", mine.Name);
			// The loaded collection also holds the built-in rule "Artist\Album\nr Title", which
			// the old file did not list.
			Assert.NotNull(rules[@"Artist\Album\nr Title"]);
			var file = new MediaFile { Artist = "Queen", Album = "Innuendo", Year = 1991, PureTitle = "Bijou" };
			Assert.Equal(Path.Combine("QUEEN", "Innuendo (1991) - bijou"), mine.GetPath(file));
			file.Artist = null;
			file.Year = 0;
			Assert.Equal(Path.Combine("Nobody", "Innuendo - bijou"), mine.GetPath(file));

			XmlRuleCollection.FromRuleCollection(rules).Save();
			var saved = XmlRuleCollection.Load();

			Assert.Equal(rules.Select(r => r.Name), saved.Rules.Select(r => r.Name));
			Assert.Equal(MyRuleText, saved.Rules.Single(r => r.Name == "Mine").Text);
			// Built-in rules are written back in the braces syntax.
			Assert.Equal("{Artist} - {Album} - {TrackNumber}{Title}", saved.Rules.Single(r => r.Name == "Artist - Album - nr Title").Text);
		}

		[Fact]
		public void RulesThatCannotNameAFileAreLoadedAsInvalid()
		{
			// Each text fails in its own way: an unknown attribute, braces that do not match, an
			// unknown format, an empty text, or text without any attribute.
			var texts = new[] { "{Nope} - {Title}", "{Artist - {Title}", "}{Title}{", "{Title:xyz}", "", "same name for all" };
			SaveOldRulesFile(texts.Select((t, i) => new XmlRule(RuleTypes.All, "Bad" + i, t)).ToArray());

			var rules = XmlRuleCollection.Load().ToRuleCollection();

			var file = new MediaFile { Artist = "Queen", PureTitle = "Bijou" };
			for (var i = 0; i < texts.Length; i++)
			{
				var rule = rules["Bad" + i];
				Assert.Null(rule.GetPath(file));
				Assert.False(rule.IsValid, texts[i]);
				Assert.False(string.IsNullOrEmpty(rule.ErrorMessage), texts[i]);
			}
			// An invalid rule keeps its text exactly as it was written.
			Assert.Equal("}{Title}{", rules["Bad2"].InvalidText);
			// The invalid rules do not stop the valid rule next to them from naming the file.
			Assert.Equal("Queen - Bijou", rules["Artist - Title"].GetPath(file));
		}
	}
}
