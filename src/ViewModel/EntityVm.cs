using ManagedInterfaces;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View model of one entity of the data store (a file, genre, artist, album or category).
    /// </summary>
    public abstract class EntityVm : BindableObject
    {
        protected EntityVm(EntityBase entity)
        {
            Entity = entity;
        }

        /// <summary>
        /// The wrapped entity; derived view models give it its own type.
        /// </summary>
        public EntityBase Entity { get; }

        /// <summary>
        /// Tells the bindings that any property may have changed, after the entity was updated.
        /// </summary>
        public virtual void NotifyUpdated()
        {
            Notify(string.Empty);
        }

        public override string ToString()
        {
            return Entity?.ToString() ?? base.ToString();
        }
    }
}
