namespace MediaManager.Model
{
    /// <summary>
    /// How a recorded track was cut with the help of audio fingerprints. The module itself reads
    /// no values of it; it keeps the info with its recording details (<see cref="AutoripInfo"/>).
    /// </summary>
    public class FingerprintCutInfo : MediaFileInfo
    {
    }
}
