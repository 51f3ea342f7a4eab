// Stand-in for the maker's older utility library: its XML helper hands on to BelsaTra.Utils.XmlSerializerHelper.
using System;
using System.IO;
using System.Xml.Serialization;

namespace RapidSolution.Utils
{
    public static class XmlSerializerHelper
    {
        /// <summary>
        /// Returns the object as XML text, knowing the extra types given; null gives null.
        /// </summary>
        public static string SerializeAsText(object obj, Type[] extraTypes)
        {
            if (obj == null)
            {
                return null;
            }
            using (var writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType(), extraTypes ?? Type.EmptyTypes).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Reads an object from XML text; empty or invalid text gives a new, empty object.
        /// </summary>
        public static T DeserializeFromText<T>(string text, bool traceErrors = true) where T : new()
        {
            return BelsaTra.Utils.XmlSerializerHelper.DeserializeFromText<T>(text, traceErrors);
        }
    }
}
