using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using GalaSoft.MvvmLight.Messaging;

namespace MediaManager.Model
{
    /// <summary>
    /// Base of everything the data store keeps. <see cref="Id"/> is the store's key (given on
    /// insert); <see cref="Identifier"/> is the key the in-memory dictionaries use and is derived
    /// from the entity's values (a name, a path, ...).
    /// </summary>
    public abstract class EntityBase
    {
        private static readonly ConcurrentDictionary<Type, PropertyInfo[]> storedProperties = new ConcurrentDictionary<Type, PropertyInfo[]>();

        private int id;
        private object identifier;

        /// <summary>
        /// While false (during a bulk load) an attached entity whose identifier changes sends no
        /// message; the dictionaries are rebuilt afterwards.
        /// </summary>
        public static bool TrackIdentifierChanges { get; set; } = true;

        /// <summary>
        /// Compares entities by their <see cref="Identifier"/>, so a stored entity and a newly
        /// read one for the same file (or name) are equal.
        /// </summary>
        public static IdentifierEqualityComparer IdentifierComparer { get; } = new IdentifierEqualityComparer();

        /// <summary>
        /// Key of the entity in the data store; 0 until it is stored.
        /// </summary>
        public int Id
        {
            get => id;
            set
            {
                id = value;
                UpdateIdentifier();
            }
        }

        /// <summary>
        /// Key of the entity in the in-memory dictionaries.
        /// </summary>
        [XmlIgnore]
        public object Identifier => identifier ?? (identifier = ComputeIdentifier());

        /// <summary>
        /// True while the entity is kept in one of the in-memory dictionaries.
        /// </summary>
        [XmlIgnore]
        public bool IsAttached { get; set; }

        protected abstract object ComputeIdentifier();

        /// <summary>
        /// Called by the setters of the values the identifier is made of. When the identifier of an
        /// attached entity changes, an <see cref="IdentifierChangedMessage"/> tells the dictionary
        /// holding it to move it to the new key.
        /// </summary>
        protected void UpdateIdentifier()
        {
            var oldIdentifier = identifier;
            if (oldIdentifier == null)
            {
                // Not computed yet, so nobody can hold the entity under an old key.
                return;
            }

            var newIdentifier = ComputeIdentifier();
            if (Equals(oldIdentifier, newIdentifier))
            {
                return;
            }

            identifier = newIdentifier;

            if (IsAttached && TrackIdentifierChanges)
            {
                Messenger.Default.Send(new IdentifierChangedMessage(this, oldIdentifier, newIdentifier));
            }
        }

        public virtual void OnAttached()
        {
        }

        public virtual void OnDetached()
        {
        }

        /// <summary>
        /// Copies the stored values of this entity into <paramref name="target"/>, an entity of the
        /// same type kept under the same identifier. The target keeps its own <see cref="Id"/>, so
        /// references to it stay valid and the store updates the existing row.
        /// </summary>
        public virtual void MergeTo(EntityBase target)
        {
            if (target == null || ReferenceEquals(target, this))
            {
                return;
            }

            if (!target.GetType().IsInstanceOfType(this))
            {
                throw new ArgumentException($"Cannot merge {GetType().Name} into {target.GetType().Name}", nameof(target));
            }

            foreach (var property in GetStoredProperties(target.GetType()))
            {
                var value = property.GetValue(this);
                if (IsMerged(property, value))
                {
                    property.SetValue(target, value);
                }
            }
        }

        /// <summary>
        /// Whether <see cref="MergeTo"/> copies the value of a stored property. All values are
        /// copied unless a derived type says otherwise.
        /// </summary>
        protected virtual bool IsMerged(PropertyInfo property, object value)
        {
            return true;
        }

        /// <summary>
        /// The values the store keeps: public properties with a public getter and setter that are
        /// not marked [XmlIgnore], without <see cref="Id"/>.
        /// </summary>
        protected static PropertyInfo[] GetStoredProperties(Type type)
        {
            return storedProperties.GetOrAdd(type, t => t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0)
                .Where(p => p.Name != nameof(Id) && !p.IsDefined(typeof(XmlIgnoreAttribute), true))
                .ToArray());
        }

        /// <summary>
        /// Equality by <see cref="Identifier"/>. It is a comparer for files as well, so that
        /// set operations on files (Except, Intersect) keep the file type.
        /// </summary>
        public sealed class IdentifierEqualityComparer : IEqualityComparer<EntityBase>, IEqualityComparer<FileBase>
        {
            public bool Equals(EntityBase x, EntityBase y)
            {
                if (ReferenceEquals(x, y))
                {
                    return true;
                }

                return x != null && y != null && object.Equals(x.Identifier, y.Identifier);
            }

            public int GetHashCode(EntityBase obj)
            {
                return obj?.Identifier?.GetHashCode() ?? 0;
            }

            public bool Equals(FileBase x, FileBase y)
            {
                return Equals((EntityBase)x, y);
            }

            public int GetHashCode(FileBase obj)
            {
                return GetHashCode((EntityBase)obj);
            }
        }
    }
}
