namespace MediaManager.Model
{
    /// <summary>
    /// Sent when the identifier of an attached entity changes, so that the dictionary holding it
    /// moves it from <see cref="OldIdentifier"/> to <see cref="NewIdentifier"/>.
    /// </summary>
    public class IdentifierChangedMessage
    {
        public IdentifierChangedMessage(EntityBase entity, object oldIdentifier, object newIdentifier)
        {
            Entity = entity;
            OldIdentifier = oldIdentifier;
            NewIdentifier = newIdentifier;
        }

        public EntityBase Entity { get; }

        public object OldIdentifier { get; }

        public object NewIdentifier { get; }
    }
}
