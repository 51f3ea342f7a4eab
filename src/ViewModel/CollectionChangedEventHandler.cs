namespace MediaManager.ViewModel
{
    /// <summary>
    /// Event handler for any event, in which the collection changes (lists e.g.)
    /// </summary>
    /// <param name="sender">The instance of the object, that is send the event</param>
    /// <param name="e">Event args describing the changes in the event</param>
    public delegate void CollectionChangedEventHandler(object sender, CollectionChangedEventArgs e);
}
