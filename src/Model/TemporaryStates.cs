using System;

namespace MediaManager.Model
{
    /// <summary>
    /// States of a file while work on it is pending or running, for example a background job or a
    /// recording. They are stored, so pending work resumes after a restart.
    /// </summary>
    [Flags]
    public enum TemporaryStates
    {
        None = 0,
        Processing = 1 << 0,
        MarkedForDeletion = 1 << 1,
        CopiedFileEntry = 1 << 2,
        RecordingInProgress = 1 << 4,
        DuringFileDeletion = 1 << 5,
        Rescanning = 1 << 6,
        ToBeCopied = 1 << 7,
        ToBeDeleted = 1 << 8,
        ToBeEdited = 1 << 9,
        ToBeReordered = 1 << 10,
        ToBeRescanned = 1 << 11,
        ToBeSynced = 1 << 12,
        ToBeTagged = 1 << 13
    }
}
