/*
 * Holds the XML form of the renaming rules, saved as Rules.xml in the app data folder, and
 * converts it to and from RuleCollection. Load deserializes the file, runs the migrations, and
 * saves again if any of them changed something. Rule text is parsed into attributes. A braced
 * entry has the form {Alias:format?fallback}, plain text becomes a text attribute, and "|" or "\"
 * becomes a separator. Writing rules back leaves out any format or fallback that equals the
 * default, so a load followed by a save keeps the text short. The Defaults class supplies the
 * built-in attributes, the rules and the three group header rules that split the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using MediaManager.Config;
using BelsaTra.Utils;

namespace MediaManager.Reorganize.Xml
{
    [XmlRoot("RuleCollection")]
    public class XmlRuleCollection
    {
        /// <summary>
        /// Files with Version 1 or lower get RunMigration1. Version is an int, so a file without
        /// the element deserializes as 0 and is migrated too.
        /// </summary>
        public const int LatestVersion = 2; // increase this value when updating the rule settings so that it could be upgraded when the app is used

        public int Version { get; set; }

        /// <summary>
        /// XmlElement without a wrapper puts each entry as a repeated DefaultAttribute element
        /// directly under the root.
        /// </summary>
        [XmlElement("DefaultAttribute")]
        public List<XmlDefaultAttribute> DefaultAttributes { get; set; } = new List<XmlDefaultAttribute>();

        [XmlElement("Rule")]
        public List<XmlRule> Rules { get; set; } = new List<XmlRule>();

        #region Conversion Methods

        /// <summary>
        /// Converts the XmlRuleCollection into RuleCollection
        /// </summary>
        public RuleCollection ToRuleCollection()
        {
            var ruleCollection = new RuleCollection()
            {
                DefaultAttributes = DefaultAttributes
            };

            // The flag carries over between loop passes. Each group rule resets it, so every
            // non-group rule that follows the custom group header, up to the next header, is
            // marked custom.
            var isCustomGroup = false;

            foreach (var xmlRule in Rules)
            {
                Rule rule;
                if (xmlRule.IsGroup)
                {
                    rule = new Rule(xmlRule.Name);
                    isCustomGroup = xmlRule == Defaults.CustomGroupRule;
                }
                else
                {
                    rule = new Rule(xmlRule.Type, xmlRule.Name)
                    {
                        IsCustom = isCustomGroup,
                        IsHidden = xmlRule.IsHidden
                    };

                    // A rule whose text fails to parse is still added. It is marked invalid and
                    // keeps its raw text and error, so the user's text is not lost.
                    var ruleAttributes = TryGetAttributes(ruleCollection, xmlRule.Text, out var ruleError);

                    if (ruleAttributes != null)
                        ruleAttributes.ForEach(rule.RuleAttributes.Add);
                    else
                    {
                        rule.IsValid = false;
                        rule.ErrorMessage = ruleError;
                        rule.InvalidText = xmlRule.Text;
                    }
                }

                ruleCollection.Add(rule, false);
            }

            // Called once after all rules are added with false, rather than once per Add.
            ruleCollection.ForceNotifyRules();

            return ruleCollection;
        }

        public static XmlRuleCollection FromRuleCollection(RuleCollection ruleCollection)
        {
            var doc = new XmlRuleCollection
            {
                Version = LatestVersion,
                DefaultAttributes = ruleCollection.DefaultAttributes
            };

            // Group rules are written too, with IsGroup set, so the header order in the list
            // survives a round trip.
            doc.Rules.AddRange(ruleCollection.Select(r => new XmlRule
            {
                IsGroup = r.IsGroup,
                IsHidden = r.IsHidden,
                Name = r.Name,
                Type = r.Type,
                Text = GetXmlRuleText(r, ruleCollection)
            }));

            return doc;
        }

        /// <summary>
        /// Rebuilds rule text from the parsed attributes, the reverse of TryGetAttributes. Format
        /// and fallback are compared with the default attribute found by a case-insensitive alias,
        /// and they are written only when they differ. For example, Artist with the localized
        /// "Unknown Artist" fallback becomes just "{Artist}".
        /// </summary>
        private static string GetXmlRuleText(Rule rule, RuleCollection ruleCollection)
        {
            var sb = new StringBuilder();

            foreach (var ruleAttribute in rule.RuleAttributes)
            {
                switch (ruleAttribute)
                {
                    case RuleAttribute attr:
                        var alias = attr.Alias;
                        var stringFormat = attr.StringFormat;
                        var fallbackValue = attr.FallbackValue;
                        var defaultRuleAttribute = ruleCollection.DefaultAttributes.FirstOrDefault(a => string.Equals(alias, a.Alias, StringComparison.OrdinalIgnoreCase));

                        sb.Append("{");

                        sb.Append(alias);

                        if (stringFormat != null && stringFormat != defaultRuleAttribute?.StringFormat) // skip the default
                            sb.Append(":" + stringFormat);

                        // Parsing stores the localized default fallback, so it must be compared
                        // localized here as well. Otherwise it would be written out as if it were
                        // a user value.
                        if (fallbackValue != null && fallbackValue != GetLocalizedFallbackValue(defaultRuleAttribute?.FallbackValue)) // skip the default
                            sb.Append("?" + fallbackValue);

                        sb.Append("}");

                        break;

                    case TextOnlyAttribute attr:
                        // A "?" before or after the text marks an optional start or end.
                        if (attr.IsOptionalStart)
                            sb.Append("?");

                        sb.Append(attr.Text);

                        if (attr.IsOptionalEnd)
                            sb.Append("?");

                        break;

                    case SeparatorAttribute attr:
                        sb.Append(attr.IsDirectorySeparator ? "\\" : "|");
                        break;
                }
            }

            // First, every run of separators collapses to one, and to "\" if the run holds a
            // backslash: "{A}|\|{B}" becomes "{A}\{B}". Next, "|{" becomes "{" and "}|" becomes
            // "}", so "|{Artist}|" becomes "{Artist}". Last, any leading or trailing separators
            // are trimmed.
            return
                Regex.Replace( // removes redundant empty curly braces {}
                    Regex.Replace( // removes redundant separation characters before or within curly braces
                        Regex.Replace( // removes multiple successive separation characters
                            sb.ToString(), @"[|\\]+", m => m.Value.Contains(@"\") ? @"\" : "|"), @"\|\{", "{"), @"\}\|", "}")
                    .Trim(@"\|".ToCharArray());
        }

        /// <summary>
        /// Converts the rule text to list of rule attributes
        /// </summary>
        private static List<IRuleAttribute> TryGetAttributes(RuleCollection ruleCollection, string ruleText, out string errorMessage)
        {
            errorMessage = null;
            var ruleAttributes = new List<IRuleAttribute>();

            // Empty or null text fails with a localized message and never reaches the regex.
            if (string.IsNullOrEmpty(ruleText))
            {
                errorMessage = GUIUtils.GetStringResource("RuleEditor_Error_MissingRuleText");
                return null;
            }

            // This only checks that the counts match, not nesting or order. "}{" passes here and
            // is caught by the position check below.
            if (ruleText.Count(c => c == '{') != ruleText.Count(c => c == '}'))
            {
                errorMessage = "Curly braces don't match";
                return null;
            }

            // Groups 1 to 3 are alias, optional ":format" and optional "?fallback", none of which
            // may contain ':', '?' or braces. Group 4 is a run of literal text or a single
            // separator. The second alternative is optional, so the regex can also match an empty
            // string.
            var regex = new Regex(@"{([^:?{}]+)(:[^:?{}]*)?(\?[^:?{}]*)?}|([^{}|\\]+|\||\\)?", RegexOptions.Compiled);

            try
            {
                var prevPos = 0;
                foreach (Match m in regex.Matches(ruleText)) // Matches all attributes in the Rule string
                {
                    // Matches must follow one another with no gap. An index past prevPos means
                    // skipped characters. For "{}", the empty match at index 0 is followed by one
                    // at index 1, so the error reports position 0.
                    if (!m.Success || m.Index > prevPos)
                    {
                        errorMessage = $"Invalid rule text at position {prevPos}";
                        return null;
                    }

                    prevPos += m.Length;

                    // Empty matches, such as the one at the end of the text, leave this null and
                    // add nothing.
                    IRuleAttribute newAttr = null;

                    if (m.Groups[1].Success) // m is Attribute: "Artist", String Format: "U", Fallback Value: "Unknown Artist"
                    {
                        var alias = m.Groups[1].Value;
                        var stringFormat = m.Groups[2].Success ? m.Groups[2].Value.TrimStart(':') : null;
                        var fallbackValue = m.Groups[3].Success ? m.Groups[3].Value.TrimStart('?') : null;

                        var defaultRuleAttribute = ruleCollection.DefaultAttributes.FirstOrDefault(a => string.Equals(alias, a.Alias, StringComparison.OrdinalIgnoreCase));
                        // A default attribute's name is used first, then a file attribute lookup.
                        // An alias known to neither fails the whole rule with a localized message.
                        var name = defaultRuleAttribute?.Name ?? FileAttribute.GetFileAttribute(alias)?.Name;

                        if (name == null)
                        {
                            errorMessage = string.Format(GUIUtils.GetStringResource("RuleEditor_Error_AttributeNotFound_StringFormat"), alias);
                            return null;
                        }

                        // A missing format or fallback is taken from the default attribute, and
                        // the default fallback is localized.
                        newAttr = new RuleAttribute(alias, fallbackValue ?? GetLocalizedFallbackValue(defaultRuleAttribute?.FallbackValue), stringFormat ?? defaultRuleAttribute?.StringFormat, name);
                    }
                    else if (m.Groups[4].Success) // m is either Text Only {?something?} or Separator {"|" or "\"}
                    {
                        if (m.Groups[4].Value == "|")
                            newAttr = new SeparatorAttribute(false);
                        else if (m.Groups[4].Value == @"\")
                            newAttr = new SeparatorAttribute(true);
                        else
                            newAttr = new TextOnlyAttribute(m.Groups[4].Value);
                    }
                    
                    if (newAttr != null)
                    {
                        ruleAttributes.Add(newAttr);

                        // The attribute is added before its validity is checked, but a null return
                        // discards the list anyway.
                        if (!newAttr.IsValid)
                        {
                            errorMessage = newAttr.ErrorMessage;
                            return null;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception during parsing becomes the rule's error message instead of
                // stopping the load.
                errorMessage = exception.Message;
                return null;
            }

            return ruleAttributes;
        }

        /// <summary>
        /// Turns the English default fallback texts used in Defaults.Attributes into localized
        /// strings. Any other value, null included, is returned unchanged through the default case.
        /// </summary>
        private static string GetLocalizedFallbackValue(string fallbackValue)
        {
            string resourceKey;
            switch (fallbackValue)
            {
                 case "Unknown Genre": resourceKey = nameof(MediaManager.Resources.TabMusic_UnknownGenre); break;
                 case "Unknown Artist": resourceKey = nameof(MediaManager.Resources.TabMusic_UnknownArtist); break;
                 case "Unknown Album": resourceKey = nameof(MediaManager.Resources.TabMusic_UnknownAlbum); break;
                 case "Untitled": resourceKey = nameof(MediaManager.Resources.Rule_FallbackValue_Title); break;
                 case "Unknown TV Series": resourceKey = nameof(MediaManager.Resources.Rule_FallbackValue_Series); break;
                 case "Unknown Station": resourceKey = nameof(MediaManager.Resources.Rule_FallbackValue_Station); break;
                 case "Unknown Podcast": resourceKey = nameof(MediaManager.Resources.Rule_FallbackValue_Podcast); break;
                 case "Unknown Author": resourceKey = nameof(MediaManager.Resources.Rule_FallbackValue_Author); break;
                 case "Unknown Category": resourceKey = nameof(MediaManager.Resources.Rule_FallbackValue_Category); break;
                 default: return fallbackValue;
            }

            return GUIUtils.GetStringResource(resourceKey);
        }

        #endregion

        #region File Management

        /// <summary>
        /// Built on each access, so it follows the current AppDataFolder setting.
        /// </summary>
        private static string RulePath => Path.Combine(MoSettings.Instance.AppDataFolder, "Rules.xml");

        public static XmlRuleCollection Load()
        {
            var ruleCollection = XmlSerializerHelper.Deserialize<XmlRuleCollection>(RulePath);
            // The migrated result is written back right away, so the next load sees the updated
            // file.
            if (ruleCollection.RunAllMigrations())
                ruleCollection.Save();

            return ruleCollection;
        }

        public void Save()
        {
            XmlSerializerHelper.Serialize(RulePath, this);
        }

        #endregion

        #region Migrations

        private bool RunAllMigrations()
        {
            // If either list is empty, both are replaced with the defaults and no other migration
            // runs. The defaults hold no custom group header, and RunFinalMigration adds one on a
            // later load.
            if (DefaultAttributes.Count == 0 || Rules.Count == 0) // Overwrite the rules with defaults since there are no rules!
            {
                DefaultAttributes.Clear();
                Rules.Clear();
                DefaultAttributes.AddRange(Defaults.Attributes);
                Rules.AddRange(Defaults.Rules);
                Version = LatestVersion;
                return true;
            }

            var saveRequired = false;

            if (Version <= 1)
            {
                RunMigration1();
                saveRequired = true;
            }

            // The final migration runs on every load with data, after the versioned one.
            saveRequired |= RunFinalMigration();

            return saveRequired;
        }

        /// <summary>
        /// Sorts all non-group rules into three groups, each starting with its default header.
        /// Existing group rules are dropped and replaced by the default headers. Rules whose name
        /// matches a default take that default's type and go to the subfolder group if their text
        /// has a backslash, otherwise to the flat group. All other rules become type All and go
        /// under the custom header.
        /// </summary>
        private void RunMigration1()
        {
            // "Station" was confused with "Source", this set the Name value back to "Station"
            var station = DefaultAttributes.FirstOrDefault(a => a.Alias == "Station");
            if (station != null)
                station.Name = "Station";

            var flatGroupRules = new List<XmlRule> { Defaults.FlatGroupRule };
            var subfolderGroupRules = new List<XmlRule> { Defaults.SubfolderGroupRule };
            var customGroupRules = new List<XmlRule> { Defaults.CustomGroupRule };

            var rules = Rules;
            foreach (var rule in rules)
            {
                if (rule.IsGroup)
                    continue;

                // Repairs two default rules by name, and only when their text matches the exact
                // value given.
                if (rule.Name == "Station - Rectime" && rule.Text == "{Station} - {Title}")
                    rule.Text = "{Station} - {DateTime}";

                // This is "{Series} (?{SeasonNumber}? x ?{EpisodeNumber}?)| - {Title}" corrected
                if (rule.Name == "Series (s_no x e_no) - Title")
                    rule.Text = "{Series} (?{SeasonNumber}? x ?{EpisodeNumber}?)| - {Title}";

                var defaultRule = Defaults.Rules.FirstOrDefault(r => r.Name == rule.Name);
                if (defaultRule != null)
                {
                    rule.Type = defaultRule.Type;
                    
                    if (rule.Text.Contains('\\'))
                        subfolderGroupRules.Add(rule);
                    else
                        flatGroupRules.Add(rule);
                }
                else // the rule was created by the user
                {
                    rule.Type = RuleTypes.All;
                    customGroupRules.Add(rule);
                }
            }

            rules.Clear();
            rules.AddRange(flatGroupRules);
            rules.AddRange(subfolderGroupRules);
            // The list starts with the header, so the custom group is added only if it holds at
            // least one user rule.
            if (customGroupRules.Count > 1)
                rules.AddRange(customGroupRules);

            Version = LatestVersion;
        }

        /// <summary>
        /// Adds any default attribute whose alias is missing, matched case-sensitively here. It
        /// swaps existing group headers for the shared default instances in place, appends a custom
        /// header if there is none, and inserts any default rule whose name is missing. Only the
        /// added attributes and rules make it report that a save is needed.
        /// </summary>
        private bool RunFinalMigration()
        {
            var saveRequired = false;

            //Add all missing Default Attributes
            var missingDefaultAttributes = Defaults.Attributes
                .Where(a => DefaultAttributes.All(existing => existing.Alias != a.Alias)).ToList();

            DefaultAttributes.AddRange(missingDefaultAttributes);

            saveRequired |= missingDefaultAttributes.Count > 0;

            var rules = Rules;

            var flatGroupIndex = rules.FindIndex(r => r.IsGroup && r.Name == Defaults.FlatGroupName);
            var subfolderGroupIndex = rules.FindIndex(r => r.IsGroup && r.Name == Defaults.SubfolderGroupName);
            var customGroupIndex = rules.FindIndex(r => r.IsGroup && r.Name == Defaults.CustomGroupName);

            if (flatGroupIndex != -1)
                rules[flatGroupIndex] = Defaults.FlatGroupRule;
            else
                flatGroupIndex = rules.Count;

            if (subfolderGroupIndex != -1)
                rules[subfolderGroupIndex] = Defaults.SubfolderGroupRule;
            else
                subfolderGroupIndex = rules.Count;

            if (customGroupIndex != -1)
                rules[customGroupIndex] = Defaults.CustomGroupRule;
            else
            {
                rules.Add(Defaults.CustomGroupRule);
                customGroupIndex = rules.Count - 1;
            }

            var missingRules = Defaults.Rules.Where(r => rules.All(existing => existing.Name != r.Name)).ToList();
            saveRequired |= missingRules.Count > 0;

            // Backslash rules go in before the custom header, and flat rules go in before the
            // subfolder header. The custom inserts come first because they lie later in the list,
            // so the lower subfolder index is still correct. For example, [FLAT, A, SUB, B,
            // CUSTOM] with a missing X containing "\" and a missing Y becomes [FLAT, A, Y, SUB, B,
            // X, CUSTOM].
            missingRules.Where(r => r.Text.Contains('\\')).ForEach(r => rules.Insert(customGroupIndex++, r));
            missingRules.Where(r => !r.Text.Contains('\\')).ForEach(r => rules.Insert(subfolderGroupIndex++, r));

            return saveRequired;
        }

        #endregion

        #region Defaults

        public static class Defaults
        {
            public const string FlatGroupName = "FLAT FOLDER RULES";
            public const string SubfolderGroupName = "RULES WITH SUBFOLDERS";
            public const string CustomGroupName = "CUSTOM RULES";

            #region Attributes

            /// <summary>
            /// The nine non-null fallbacks here are exactly the strings GetLocalizedFallbackValue
            /// localizes, so changing one means changing its switch case as well.
            /// </summary>
            public static XmlDefaultAttribute[] Attributes { get; } =
            {
                new XmlDefaultAttribute("Genre", "Unknown Genre", null, null),
                new XmlDefaultAttribute("Artist", "Unknown Artist", null, null),
                new XmlDefaultAttribute("Album", "Unknown Album", null, null),
                new XmlDefaultAttribute("Title", "Untitled", null, null),
                new XmlDefaultAttribute("TrackNumber", null, "0 ", null),
                new XmlDefaultAttribute("Year", null, null, null),
                new XmlDefaultAttribute("FileName", null, null, null),
                new XmlDefaultAttribute("Playlist", null, null, null),
                new XmlDefaultAttribute("Series", "Unknown TV Series", null, "Artist"),
                new XmlDefaultAttribute("SeasonNumber", null, null, null),
                new XmlDefaultAttribute("EpisodeNumber", null, null, null),
                new XmlDefaultAttribute("Station", "Unknown Station", null, null),
                new XmlDefaultAttribute("Podcast", "Unknown Podcast", null, "Artist"),
                new XmlDefaultAttribute("Author", "Unknown Author", null, "Artist"),
                new XmlDefaultAttribute("Category", "Unknown Category", null, "Artist"),
                new XmlDefaultAttribute("Source", null, null, "Source"),
                new XmlDefaultAttribute("DateTime", null, "system date time", "StartDateTime"),
                new XmlDefaultAttribute("EndDateTime", null, "system date time", null),
                new XmlDefaultAttribute("Date", null, "system date", "StartDateTime"),
                new XmlDefaultAttribute("EndDate", null, "system date", "EndDateTime"),
                new XmlDefaultAttribute("Time", null, "system time", "StartDateTime"),
                new XmlDefaultAttribute("EndTime", null, "system time", "EndDateTime")
            };

            #endregion

            #region Rules

            /// <summary>
            /// These are group rules that serve as separators for rules in settings window
            /// </summary>
            public static XmlRule FlatGroupRule { get; } = new XmlRule(FlatGroupName);

            /// <summary>
            /// Single shared instances. ToRuleCollection compares against CustomGroupRule, and the
            /// migrations place these same objects in Rules.
            /// </summary>
            public static XmlRule SubfolderGroupRule { get; } = new XmlRule(SubfolderGroupName);

            public static XmlRule CustomGroupRule { get; } = new XmlRule(CustomGroupName);

            /// <summary>
            /// Every flat rule comes after the flat header and has no backslash, and every rule
            /// after the subfolder header has one. The migrations rely on this same backslash test
            /// to decide where a rule goes.
            /// </summary>
            public static XmlRule[] Rules { get; } =
            {
                FlatGroupRule,
                new XmlRule(RuleTypes.All, "Artist - Title", "{Artist} - {Title}"),
                new XmlRule(RuleTypes.All, "Title", "{Title}"),
                new XmlRule(RuleTypes.Music, "Artist - Album - nr Title", "{Artist} - {Album} - {TrackNumber}{Title}"),
                new XmlRule(RuleTypes.Music, "Artist - Album - Title", "{Artist} - {Album} - {Title}"),
                new XmlRule(RuleTypes.Music, "Year Artist - Title", "{Year} {Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Artist - Title - Date Time", "{Artist} - {Title} - ?{DateTime}"),
                new XmlRule(RuleTypes.Music, "Date Time Artist - Title", "{DateTime}? {Artist} - {Title}"),
                new XmlRule(RuleTypes.Entertainment, "Series (s_no x e_no) - Title", "{Series} (?{SeasonNumber}? x ?{EpisodeNumber}?)| - {Title}"),
                new XmlRule(RuleTypes.Entertainment, "Station - Rectime", "{Station} - {DateTime}"),
                new XmlRule(RuleTypes.Entertainment, "Podcast - Episode", "{Podcast} - {Title}"),
                new XmlRule(RuleTypes.Entertainment, "Author - Title", "{Author} - {Title}"),
                SubfolderGroupRule,
                new XmlRule(RuleTypes.Music, "Artist\\Title", @"{Artist}\{Title}"),
                new XmlRule(RuleTypes.Music, "Artist\\Artist - Title", @"{Artist}\{Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Artist\\Album\\nr Title", @"{Artist}\{Album}\{TrackNumber}{Title}"),
                new XmlRule(RuleTypes.Music, "Artist\\Album\\nr Artist - Title", @"{Artist}\{Album}\{TrackNumber}{Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Artist\\Album\\Artist - Title", @"{Artist}\{Album}\{Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Artist\\Year\\Artist - Title", @"{Artist}\{Year}\{Artist} - {Title}"),
                new XmlRule(RuleTypes.All, "Genre\\Artist - Title", @"{Genre}\{Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Genre\\Artist\\Album\\nr Title", @"{Genre}\{Artist}\{Album}\{TrackNumber}{Title}"),
                new XmlRule(RuleTypes.Music, "Genre\\Year\\Artist - Title", @"{Genre}\{Year}\{Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Album\\Artist - Title", @"{Album}\{Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Artist - Album\\nr Artist - Title", @"{Artist} - {Album}\{TrackNumber}{Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Artist - Album\\nr Title", @"{Artist} - {Album}\{TrackNumber}{Title}"),
                new XmlRule(RuleTypes.Music, "Date\\Artist - Title", @"{Date}\{Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Date\\Time - EndTime", @"{Date}\{Time}? - ?{EndTime}"),
                new XmlRule(RuleTypes.Music, "Date\\Time Artist - Title", @"{Date}\{Time}? {Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Station\\Artist - Title", @"{Station}\{Artist} - {Title}"),
                new XmlRule(RuleTypes.Music, "Station\\Title", @"{Station}\{Title}"),
                new XmlRule(RuleTypes.Entertainment, "Category\\Title", @"{Category}\{Title}")
            };

            #endregion
        }

        #endregion
    }
}
