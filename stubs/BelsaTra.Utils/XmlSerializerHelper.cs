// Stand-in for the maker's XML serialization helper: reads and writes objects with XmlSerializer, to files or strings.
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace BelsaTra.Utils
{
    public static class XmlSerializerHelper
    {
        /// <summary>
        /// Writes the object to the file as XML, creating the folder when needed. Extra types are
        /// the derived types that may occur inside the object.
        /// </summary>
        public static void Serialize(string path, object obj, Type[] extraTypes = null)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(folder);
            var serializer = extraTypes == null ? new XmlSerializer(obj.GetType()) : new XmlSerializer(obj.GetType(), extraTypes);
            using (var stream = File.Create(path))
            {
                serializer.Serialize(stream, obj);
            }
        }

        /// <summary>
        /// Reads the file; a missing or unreadable file gives a new, empty object. Errors are traced
        /// when traceErrors is set.
        /// </summary>
        public static T Deserialize<T>(string path, bool traceErrors = true) where T : new()
        {
            if (!File.Exists(path))
            {
                return new T();
            }
            try
            {
                using (var stream = File.OpenRead(path))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                if (traceErrors)
                {
                    Trace.TraceError($"XmlSerializerHelper: cannot read {path}: {e}");
                }
                return new T();
            }
        }

        /// <summary>
        /// Returns the object as XML text; null gives null.
        /// </summary>
        public static string SerializeAsText(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            using (var writer = new StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Reads an object from XML text; empty or invalid text gives a new, empty object. Errors
        /// are traced when traceErrors is set.
        /// </summary>
        public static T DeserializeFromText<T>(string text, bool traceErrors = true) where T : new()
        {
            if (string.IsNullOrEmpty(text))
            {
                return new T();
            }
            try
            {
                using (var reader = new StringReader(text))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception e)
            {
                if (traceErrors)
                {
                    Trace.TraceError($"XmlSerializerHelper: cannot read {typeof(T).Name}: {e}");
                }
                return new T();
            }
        }
    }
}
