namespace MediaManager.Model
{
    /// <summary>
    /// The question how files are to be reorganized, and its answer.
    /// </summary>
    public class ReorganizeCollectionMessage
    {
        public enum DialogResult
        {
            Cancel,

            /// <summary>
            /// After the rules set for the device.
            /// </summary>
            CurrentSettings,

            /// <summary>
            /// After the rule the user selected.
            /// </summary>
            SelectedRule
        }
    }
}
