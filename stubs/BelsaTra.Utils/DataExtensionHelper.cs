// Stand-in for the maker's extended-data helper: attaches named values to objects or paths, in memory.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Keeps extra named values for any object. Texts (such as file paths) are matched by value,
    /// ignoring case; other objects by reference, and their values go when the object goes.
    /// </summary>
    public static class DataExtensionHelper
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, Dictionary<string, object>> textData =
            new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConditionalWeakTable<object, Dictionary<string, object>> objectData =
            new ConditionalWeakTable<object, Dictionary<string, object>>();

        public static void SetExtendedData(this object target, string key, object value)
        {
            lock (sync)
            {
                GetValues(target, true)[key] = value;
            }
        }

        /// <summary>
        /// Returns the stored value, or the default when there is none or it has another type.
        /// </summary>
        public static T GetExtendedData<T>(this object target, string key, T defaultValue)
        {
            lock (sync)
            {
                var values = GetValues(target, false);
                return values != null && values.TryGetValue(key, out var value) && value is T typed ? typed : defaultValue;
            }
        }

        private static Dictionary<string, object> GetValues(object target, bool create)
        {
            if (target == null)
            {
                return create ? new Dictionary<string, object>() : null;
            }
            if (target is string text)
            {
                if (!textData.TryGetValue(text, out var values) && create)
                {
                    values = new Dictionary<string, object>();
                    textData[text] = values;
                }
                return values;
            }
            if (create)
            {
                return objectData.GetValue(target, _ => new Dictionary<string, object>());
            }
            return objectData.TryGetValue(target, out var found) ? found : null;
        }
    }
}
