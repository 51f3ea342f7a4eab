/*
 * XML form of a rule attribute, with each property stored as an XML attribute. The name defaults
 * to the alias, as in RuleAttribute. The parameterless constructor lets XmlSerializer create
 * instances.
 */
using System.Xml.Serialization;


namespace MediaManager.Reorganize.Xml
{
    public class XmlDefaultAttribute
    {
        public XmlDefaultAttribute()
        {
        }

        public XmlDefaultAttribute(string alias, string fallbackValue = null, string stringFormat = null, string name = null)
        {
            name = name ?? alias;

            Name = name;
            Alias = alias;
            StringFormat = stringFormat;
            FallbackValue = fallbackValue;
        }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Alias { get; set; }

        [XmlAttribute]
        public string StringFormat { get; set; }

        [XmlAttribute]
        public string FallbackValue { get; set; }
    }
}
