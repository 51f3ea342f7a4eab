using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using ManagedInterfaces.EditableItems;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// The editable tags of one or more media files (Target is the first of them), as the
    /// properties dialog shows them. A value is the files' common value (empty when they differ).
    /// In edit mode changes are only kept here, until CopyModifiedPropertiesTo writes them to
    /// another instance; otherwise they are written to every file and saved.
    /// </summary>
    public class MoEditableData : EditableData<MediaFile>
    {
        private readonly List<MediaFileVm> files;
        private readonly List<IMoEditableProperty> properties = new List<IMoEditableProperty>();

        public MoEditableData(IEnumerable<MediaFileVm> files)
            : this(files?.Where(f => f != null).ToList() ?? new List<MediaFileVm>())
        {
        }

        private MoEditableData(List<MediaFileVm> files)
            : base(files.FirstOrDefault()?.Entity)
        {
            this.files = files;
            Subtitles = AddProperty(nameof(Subtitles), f => f.Video.Subtitles, (f, v) => f.Video.Subtitles = v);
        }

        /// <summary>
        /// While true, changed values are kept here and not written to the files.
        /// </summary>
        public bool IsInEditMode { get; set; }

        /// <summary>
        /// The subtitle files of a video, as stored text.
        /// </summary>
        public IEditableProperty<string> Subtitles { get; }

        /// <summary>
        /// A new instance over the same files, with nothing modified.
        /// </summary>
        public MoEditableData Clone()
        {
            return new MoEditableData(files.ToList());
        }

        /// <summary>
        /// Sets every value modified here on the other instance's property of the same name.
        /// </summary>
        public void CopyModifiedPropertiesTo(MoEditableData target)
        {
            if (target == null)
                return;

            foreach (var property in properties.Where(p => p.IsModified))
            {
                target.properties.FirstOrDefault(p => p.Name == property.Name)?.SetValueFrom(property);
            }
        }

        /// <summary>
        /// Tells the views to read every value again.
        /// </summary>
        public void NotifyIsModified()
        {
            properties.ForEach(p => p.Notify());
        }

        private IEditableProperty<string> AddProperty(string name, Func<MediaFile, string> getter, Action<MediaFile, string> setter)
        {
            var property = new MoEditableProperty<string>(this, name, getter, setter);
            properties.Add(property);
            return property;
        }

        /// <summary>
        /// Writes a value to every file and has the files saved.
        /// </summary>
        private void WriteToFiles<TValue>(Action<MediaFile, TValue> setter, TValue value)
        {
            var entities = files.Select(f => f.Entity).ToArray();
            if (entities.Length == 0)
                return;

            foreach (var entity in entities)
                setter(entity, value);

            Messenger.Default.Send(
                new DataUpdateMessage(entities.Cast<EntityBase>().ToArray()) { SaveToDataBase = DataUpdateMessage.SaveMode.Soon },
                MessengerTokens.DataUpdate);
        }

        private interface IMoEditableProperty
        {
            string Name { get; }
            bool IsModified { get; }
            void SetValueFrom(IMoEditableProperty source);
            void Notify();
        }

        private class MoEditableProperty<TValue> : IEditableProperty<TValue>, IMoEditableProperty
        {
            private readonly MoEditableData owner;
            private readonly Func<MediaFile, TValue> getter;
            private readonly Action<MediaFile, TValue> setter;
            private TValue modifiedValue;

            public MoEditableProperty(MoEditableData owner, string name, Func<MediaFile, TValue> getter, Action<MediaFile, TValue> setter)
            {
                this.owner = owner;
                Name = name;
                this.getter = getter;
                this.setter = setter;
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public string Name { get; }

            public bool IsModified { get; private set; }

            public TValue Value
            {
                get
                {
                    if (IsModified)
                        return modifiedValue;

                    var values = owner.files.Select(f => getter(f.Entity)).Distinct().Take(2).ToList();
                    return values.Count == 1 ? values[0] : default(TValue);
                }
                set
                {
                    if (!IsEditable)
                        return;

                    if (owner.IsInEditMode)
                    {
                        modifiedValue = value;
                        IsModified = true;
                    }
                    else
                    {
                        owner.WriteToFiles(setter, value);
                    }
                    Notify();
                }
            }

            /// <summary>
            /// The subtitles are those of one video, so they are edited only with a single file.
            /// </summary>
            public bool IsEditable => owner.files.Count == 1;

            public void SetValueFrom(IMoEditableProperty source)
            {
                if (source is MoEditableProperty<TValue> typedSource)
                    Value = typedSource.Value;
            }

            public void Notify()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsEditable)));
            }
        }
    }
}
