// Stand-in for the host program's editable-data helpers: an object's properties offered for editing in the host's views.
using System;
using System.ComponentModel;

namespace ManagedInterfaces.EditableItems
{
    /// <summary>
    /// One editable property of an object; the views bind to Value.
    /// </summary>
    public interface IEditableProperty<TValue> : INotifyPropertyChanged
    {
        TValue Value { get; set; }
        bool IsEditable { get; }

        /// <summary>
        /// Tells the views that the value has changed in the object.
        /// </summary>
        void Notify();
    }

    /// <summary>
    /// How a property is read, written and whether it may be edited; shared by all objects of a type.
    /// </summary>
    public class EditablePropertyTemplate<TTarget, TValue>
    {
        public EditablePropertyTemplate(Func<TTarget, TValue> getter, Action<TTarget, TValue> setter, Func<TTarget, bool> canEdit)
        {
            Getter = getter;
            Setter = setter;
            CanEdit = canEdit;
        }

        public Func<TTarget, TValue> Getter { get; }
        public Action<TTarget, TValue> Setter { get; }
        public Func<TTarget, bool> CanEdit { get; }
    }

    /// <summary>
    /// The editable properties of one object.
    /// </summary>
    public class EditableData<TTarget>
    {
        public EditableData(TTarget target)
        {
            Target = target;
        }

        public TTarget Target { get; }

        protected IEditableProperty<TValue> NewEditablePropety<TValue>(EditablePropertyTemplate<TTarget, TValue> template)
        {
            return new EditableProperty<TValue>(Target, template);
        }

        private class EditableProperty<TValue> : IEditableProperty<TValue>
        {
            private readonly TTarget target;
            private readonly EditablePropertyTemplate<TTarget, TValue> template;

            public EditableProperty(TTarget target, EditablePropertyTemplate<TTarget, TValue> template)
            {
                this.target = target;
                this.template = template;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public TValue Value
            {
                get { return template.Getter(target); }
                set
                {
                    // A value that may not be edited is kept as it is.
                    if (!IsEditable)
                        return;

                    template.Setter(target, value);
                    Notify();
                }
            }

            public bool IsEditable => template.Setter != null && (template.CanEdit?.Invoke(target) ?? true);

            public void Notify()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEditable)));
            }
        }
    }
}
