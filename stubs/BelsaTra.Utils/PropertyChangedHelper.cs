// Stand-in for the maker's property-changed helpers: run an action when given properties of an object change.
using System;
using System.ComponentModel;
using System.Linq;

namespace BelsaTra.Utils
{
    public static class PropertyChangedHelper
    {
        /// <summary>
        /// Runs the action whenever one of the named properties changes, and also when the source
        /// reports that all its properties changed (empty name).
        /// </summary>
        public static void IfPropertyChanged(this INotifyPropertyChanged source, Action action, params string[] propertyNames)
        {
            source.PropertyChanged += (s, e) =>
            {
                if (string.IsNullOrEmpty(e.PropertyName) || propertyNames.Contains(e.PropertyName))
                {
                    action();
                }
            };
        }

        /// <summary>
        /// Runs the action only when one of the named properties itself is reported changed.
        /// </summary>
        public static void IfSpecificPropertyChanged(this INotifyPropertyChanged source, Action action, params string[] propertyNames)
        {
            source.PropertyChanged += (s, e) =>
            {
                if (propertyNames.Contains(e.PropertyName))
                {
                    action();
                }
            };
        }
    }
}
