/*
 * Turns a media file into a path string by joining the texts of a rule's ordered attribute list,
 * and keeps those rules, together with name-only group headers, in a collection. A Rule caches its
 * validation result. Any change to its name or attribute list clears that cache and raises
 * ValidationRequired. GetPath validates lazily and returns null for an invalid rule.
 * RuleCollection keeps a plain list for order and a normalized-name dictionary for lookup. The
 * dictionary is rebuilt each time the Rules property is reassigned, which is how Add, Remove and
 * Hide publish their changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.Reorganize.Xml;
using MediaManager.Utils;
 using BelsaTra.Utils;
 
namespace MediaManager.Reorganize
{
    public class Rule:BindableObject
    {
        /// <summary>
        /// Ordered parts of the path; GetPath emits their texts in this order.
        /// </summary>
        private readonly ObservableCollection<IRuleAttribute> ruleAttributes = new ObservableCollection<IRuleAttribute>() ;
        private RuleTypes type = RuleTypes.All;
        private string name;
        private bool isHidden;


        /// <summary>
        /// Creates a group header: IsGroup is set and no listener is attached to the attribute
        /// list, so edits to that list never clear the validation cache.
        /// </summary>
        public Rule(string name)
        {
            IsGroup = true;
            Name = name;
        }

        public Rule(RuleTypes type,string name)
        {
            Type = type;
            Name = name;
            // Any add, remove or move in the attribute list clears the cached validation result
            // and raises ValidationRequired.
            ruleAttributes.CollectionChanged+= (s,e)=>NotifyValidationRequired();
        }

        public event EventHandler ValidationRequired;

        public ObservableCollection<IRuleAttribute> RuleAttributes => ruleAttributes;

        public RuleTypes Type
        {
            get { return type; }
            set { SetAndNotify(ref type, value); }
        }

        public string Name
        {
            get { return name; }
            set
            {
                // Invalidates only when SetAndNotify reports that the name actually changed.
                if (SetAndNotify(ref name, value))
                    NotifyValidationRequired();
            }
        }

        public bool IsHidden
        {
            get { return isHidden; }
            set { SetAndNotify(ref isHidden, value); }
        }

        public bool IsGroup { get; set; }

        public bool IsCustom { get; internal set; }


        public Rule Clone
        {
            get
            {
                // The initializer writes backing fields directly, so no property notifications
                // fire on the new rule. The copy receives the same attribute references, not new
                // attribute objects.
                var rule = new Rule(type, name)
                {
                    invalidText = invalidText,
                    isValid = isValid,
                    errorMessage = errorMessage,
                    IsCustom = IsCustom,
                };
                ruleAttributes.ForEach(rule.ruleAttributes.Add);
                return rule;
            }
        }

        private string invalidText;
        public string InvalidText
        {
            get { return invalidText; }
            set { SetAndNotify(ref invalidText, value); }
        }

        /// <summary>
        /// Null means not validated since the last change. The getter reports null as false, so an
        /// unvalidated rule reads as invalid until Validate runs.
        /// </summary>
        private bool? isValid;
        public bool IsValid
        {
            get { return isValid ?? false; }
            set { SetAndNotify(ref isValid, value); }
        }

        private string errorMessage;
        public string ErrorMessage
        {
            get { return errorMessage; }
            set { SetAndNotify(ref errorMessage, value); }
        }

        public void Validate(bool force)
        {
            // Without force, a cached true or false result is reused; only null triggers a fresh
            // check.
            if (!force && isValid.HasValue)
                return;
            try
            {
                // OnValidate writes the errorMessage field straight through its out parameter,
                // bypassing the setter, so the ErrorMessage notification has to be raised by hand.
                IsValid = OnValidate(out errorMessage);
                Notify(nameof(ErrorMessage));
            }
            catch (Exception e)
            {
                // Any exception thrown during the checks marks the rule invalid, with the
                // exception text as its message.
                ErrorMessage = e.Message;
                IsValid = false;
            }
        }

        /// <summary>
        /// Checks run in order: a non-empty name, then at least one attribute of type
        /// RuleAttribute, then the attributes' own error messages. The first failure supplies the
        /// message.
        /// </summary>
        private bool OnValidate(out string errorMessage)
        {
            if (string.IsNullOrEmpty(name))
            {
                errorMessage = GUIUtils.GetStringResource("RuleEditor_Error_MissingRuleName");
                return false;
            }
            if (!ruleAttributes.OfType<RuleAttribute>().Any())
            {
                errorMessage = GUIUtils.GetStringResource("RuleEditor_Error_MissingFileAttribute");
                return false;
            }
            // Picks the first non-empty attribute error; the rule is valid only when no attribute
            // reports one.
            errorMessage = ruleAttributes.Select(a => a.ErrorMessage).NotNullOrEmpty().FirstOrDefault();
            return errorMessage == null;
        }

        private void NotifyValidationRequired()
        {
            // Clearing the field, rather than setting IsValid, makes the next Validate(false)
            // recheck without raising a property notification.
            isValid = null;
            ValidationRequired?.Invoke(this, EventArgs.Empty);
        }

        public string GetPath(FileBase file)
        {
            // Uses the cached result when present, so repeated calls for many files validate only
            // once.
            Validate(false);
            if (!IsValid)
                return null;
            var path = new List<string>();
            // Pairs each attribute with its text for this file. ToDictionary throws if two entries
            // compare equal, so each attribute must appear only once.
            var list = ruleAttributes.ToDictionary(a => a, a => a.GetText(file)).ToList();
            for (var i = 0; i < list.Count; i++)
            {
                var attr = list[i];
                if (attr.Key is TextOnlyAttribute ta)
                {
                    // An optional-start text is dropped when nothing precedes it or the previous
                    // attribute produced empty text. Example: for Artist, " - " (optional start),
                    // Title and a file with no artist, only the title remains.
                    if (ta.IsOptionalStart)
                    {
                        if (i == 0)
                            continue;
                        if (string.IsNullOrEmpty(list[i - 1].Value))
                            continue;
                    }
                    // An optional-end text is dropped when it is last or the next attribute's text
                    // is empty. Both checks read the neighbours' raw text, even when that
                    // neighbour was itself dropped.
                    if (ta.IsOptionalEnd)
                    {
                        if (i == list.Count - 1)
                            continue;
                        if (string.IsNullOrEmpty(list[i + 1].Value))
                            continue;
                    }
                }
                path.Add(attr.Value);
            }
            // The joined string goes through FileUtils.AssureValidPath, and an empty result comes
            // back as null, the same as for an invalid rule.
            return FileUtils.AssureValidPath(string.Join("", path)).ToNullIfEmpty();
        }

        /// <summary>
        /// Normalizes the attribute list in place. It walks a snapshot while removing from the live
        /// collection, and each removal clears the validation cache. nextTextOnly is true only
        /// right after a text-only attribute. nextSaveValue is true once any text, value or plain
        /// separator has appeared since the last directory separator.
        /// </summary>
        public void Cleanup()
        {
            var nextTextOnly = false;
            var nextSaveValue = false;
            IRuleAttribute prevAttr = null;
            foreach (var attr in ruleAttributes.ToList())
            {
                switch (attr)
                {
                    case TextOnlyAttribute _:
                        nextTextOnly = true;
                        nextSaveValue = true;
                        break;
                    case SeparatorAttribute separator:
                        if (separator.IsDirectorySeparator)
                        {
                            // A directory separator opening an empty folder is removed, and a
                            // plain separator just before it is collapsed into it.
                            if (!nextSaveValue)
                                ruleAttributes.Remove(attr);
                            if (prevAttr is SeparatorAttribute prevSeparator && !prevSeparator.IsDirectorySeparator)
                                ruleAttributes.Remove(prevAttr);
                            nextTextOnly = false;
                            nextSaveValue = false;
                        }
                        else
                        {
                            // A plain separator survives here only when the attribute just before
                            // it is text-only.
                            if (!nextTextOnly)
                                ruleAttributes.Remove(attr);
                            nextTextOnly = false;
                            nextSaveValue = true;
                        }
                        break;
                    case RuleAttribute _:
                        // A plain separator right before a value attribute is removed. If it was
                        // already removed, Remove does nothing. Example: Directory, Artist,
                        // Separator, Title becomes Artist, Title.
                        if (prevAttr is SeparatorAttribute separatorBefore && !separatorBefore.IsDirectorySeparator)
                            ruleAttributes.Remove(prevAttr);
                        nextTextOnly = false;
                        nextSaveValue = true;
                        break;
                }
                // prevAttr advances to every visited attribute, including ones just removed.
                prevAttr = attr;
            }
            // At most one trailing separator, directory or plain, is stripped after the walk.
            if (ruleAttributes.LastOrDefault() is SeparatorAttribute)
                ruleAttributes.RemoveAt(ruleAttributes.Count - 1);
        }

        public override bool Equals(object obj)
        {
            // When base.Equals does not match, rules are equal if Name and IsGroup match, so a
            // rule and a group header with the same name stay distinct. GetHashCode uses the same
            // two values.
            if (base.Equals(obj))
                return true;
            var other = obj as Rule;
            return other != null && other.Name == Name && other.IsGroup == IsGroup;
        }

        public override int GetHashCode()
        {
            return HashCodeHelper.BuildHashCode(Name, IsGroup);
        }
    }
    public class RuleCollection:BindableObject,IEnumerable<Rule>
    {
        /// <summary>
        /// Lookup index keyed by normalized name and rebuilt from the list on each Rules
        /// assignment; with duplicate names the later rule wins.
        /// </summary>
        private readonly Dictionary<NormalizedString, Rule> allRules = new Dictionary<NormalizedString, Rule>();
        private List<Rule> rules = new List<Rule>();
        public List<Rule> Rules
        {
            get { return rules; }
            set
            {
                // The index is rebuilt only when SetAndNotify reports a change, which is why
                // ForceNotifyRules assigns a fresh copy.
                if (!SetAndNotify(ref rules, value)) return;
                allRules.Clear();
                value.ForEach(r => allRules[r.Name.ToNormalizedString()] = r);
            }
        }

        /// <summary>
        /// Returns null for a null or empty name and for names not in the index. The index lags the
        /// list after an Add with notify set to false.
        /// </summary>
        public Rule this[string ruleName]
            => !string.IsNullOrEmpty(ruleName) && allRules.TryGetValue(ruleName.ToNormalizedString(),
                   out Rule result)
                   ? result
                   : null;

        public IEnumerable<Rule> CustomRules
        {
            get
            {
                // Custom rules are the non-group entries after the custom group header, up to the
                // next group or the end. With no header, FindIndex gives -1, index becomes 0 and
                // nothing is yielded.
                var index = rules.FindIndex(r => r.IsGroup && r.Name == XmlRuleCollection.Defaults.CustomGroupName) + 1;
                if (index <= 0)
                    yield break;
                while (index < rules.Count && !rules[index].IsGroup)
                    yield return rules[index++];
            }
        }

        public void Add(Rule rule, bool notify = true)
        {
            // A rule is flagged custom whenever the custom group header exists anywhere in the
            // list, although the rule itself is appended at the end.
            if (rules.FindIndex(r => r.IsGroup && r.Name == XmlRuleCollection.Defaults.CustomGroupName) >= 0)
                rule.IsCustom = true;
            rules.Add(rule);
            // With notify false the index is not rebuilt, so the indexer does not find the rule
            // until Rules is reassigned, for example by ForceNotifyRules.
            if (notify)
                ForceNotifyRules();
        }

        public void Remove(Rule rule)
        {
            // List.Remove uses Rule.Equals, so it removes the first entry with the same name and
            // group flag, not necessarily this instance.
            rules.Remove(rule);
            ForceNotifyRules();
        }

        public void Hide(Rule rule)
        {
            if (rule == null)
                return;
            // Hiding keeps the rule in both the list and the index; only its flag changes before
            // the collection re-notifies.
            rule.IsHidden = true;
            ForceNotifyRules();
        }

        public void LoadFromOther(RuleCollection other)
        {
            // Replaces this collection's list with the one produced by converting the other
            // collection to its XML form and back.
            Rules = XmlRuleCollection.FromRuleCollection(other).ToRuleCollection().Rules;
        }

        internal void ForceNotifyRules()
        {
            // Assigns a new list object holding the same rules so the setter's change check
            // passes. Code holding the previous Rules list keeps a stale copy.
            Rules = rules.ToList();
        }

        public IEnumerator<Rule> GetEnumerator()
        {
            return rules.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return rules.GetEnumerator();
        }

        /// <summary>
        /// Loaded from the XML store when RuleCollection's static members are first touched.
        /// </summary>
        public static RuleCollection Instance { get; } = XmlRuleCollection.Load().ToRuleCollection();

        public List<XmlDefaultAttribute> DefaultAttributes { get; set; } = new List<XmlDefaultAttribute>();

        /// <summary>
        /// The command's Save always writes the shared Instance, not the collection that exposes
        /// the command.
        /// </summary>
        public System.Windows.Input.ICommand SaveCommand { get; } = new ManagedInterfaces.RelayCommand(Save);
        public static void Save()
        {
            XmlRuleCollection.FromRuleCollection(Instance).Save();
        }

    }
}
