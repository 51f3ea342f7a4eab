using System;

namespace MediaManager.Model
{
    /// <summary>
    /// Flags of a file; the values are the ones the collection service exchanges.
    /// </summary>
    [Flags]
    public enum FlagTypes
    {
        None = 0,
        Hidden = 1,
        Search = 2,
        AudioCapable = 4,
        VideoCapable = 8
    }
}
