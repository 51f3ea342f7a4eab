namespace MediaManager.Model
{
    /// <summary>
    /// A file of a collection that is no media file (no audio or video stream found, empty, or not
    /// readable).
    /// </summary>
    public class OtherFile : FileBase
    {
    }
}
