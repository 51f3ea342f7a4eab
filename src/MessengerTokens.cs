namespace MediaManager
{
    /// <summary>
    /// Tokens that tell apart messages of the same type sent through the messenger.
    /// </summary>
    public static class MessengerTokens
    {
        /// <summary>
        /// Entities changed and are to be saved and shown again (DataUpdateMessage).
        /// </summary>
        public static readonly object DataUpdate = new object();

        /// <summary>
        /// Files were added to the collection.
        /// </summary>
        public static readonly object AddFiles = new object();

        /// <summary>
        /// Files are about to be deleted (DeleteFilesMessage).
        /// </summary>
        public static readonly object DeleteFiles = new object();

        /// <summary>
        /// The properties editor is to be opened (EditPropertiesMessage).
        /// </summary>
        public static readonly object EditProperties = new object();

        /// <summary>
        /// An object changed and its listeners are to refresh.
        /// </summary>
        public static readonly object Notify = new object();
    }
}
