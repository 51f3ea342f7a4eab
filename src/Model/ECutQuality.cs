namespace MediaManager.Model
{
    /// <summary>
    /// How well the start and end of a recorded track were cut.
    /// </summary>
    public enum ECutQuality
    {
        Undefined = 0,
        Poor = 1,
        Moderate = 2,
        Professional = 3
    }
}
