// Stand-in for the host's base class of bindable view models: raises PropertyChanged for the properties it is told about.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ManagedInterfaces
{
    public class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for each given property, or for the calling property when none
        /// is given.
        /// </summary>
        public void Notify([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }

        public void Notify(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                OnPropertyChanged(propertyName);
            }
        }

        /// <summary>
        /// Tells the bindings that every property may have changed.
        /// </summary>
        public void NotifyAll()
        {
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged for the calling property; returns false
        /// when the value was already equal and nothing changed.
        /// </summary>
        protected bool SetAndNotify<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged for each given property.
        /// </summary>
        protected bool SetAndNotify<T>(ref T field, T value, params string[] propertyNames)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            Notify(propertyNames);
            return true;
        }

        /// <summary>
        /// Called after PropertyChanged has been raised for the property.
        /// </summary>
        protected virtual void AfterPropertyChanged(string propertyName)
        {
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            AfterPropertyChanged(propertyName);
        }
    }
}
