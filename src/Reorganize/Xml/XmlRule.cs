/*
 * XML form of a rule, with each property stored as an XML attribute. Built from a name only, it is
 * a group; otherwise it holds a rule type, a name and its text. The DefaultValue marks let
 * XmlSerializer leave out Type when it is All and the flags when they are false.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;


namespace MediaManager.Reorganize.Xml
{
    public class XmlRule
    {
        #region Construction

        public XmlRule()
        {
        }

        public XmlRule(string name)
        {
            IsGroup = true;
            Name = name;
        }

        public XmlRule(RuleTypes type, string name, string text)
        {
            Type = type;
            Name = name;
            Text = text;
        }

        #endregion //Construction

        #region Properties

        [XmlAttribute]
        [DefaultValue(RuleTypes.All)]
        public RuleTypes Type { get; set; } = RuleTypes.All;

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Text { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsGroup { get; set; }

        [XmlAttribute]
        [DefaultValue(false)]
        public bool IsHidden { get; set; }

        #endregion //Properties
    }
}
