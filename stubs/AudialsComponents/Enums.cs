// Stand-in for the host program's enumerations that the module stores or passes on (only the members it names).
namespace AudialsComponents
{
    public enum EnumAudialsFeatures
    {
        filter_music_videos
    }

    /// <summary>
    /// How a recording was converted; kept as the host's number.
    /// </summary>
    public enum EConversionResults
    {
    }

    /// <summary>
    /// How a recording was captured; kept as the host's number.
    /// </summary>
    public enum ERecordingMethod
    {
    }

    /// <summary>
    /// How well a movie name was recognized; read from the host's text.
    /// </summary>
    public enum EMovieNameQualityType
    {
    }

    /// <summary>
    /// Outcome of checking the credentials of a storage plugin.
    /// </summary>
    public enum PluginCheckResults
    {
        Success,
        AccountExpired,
        WebDavInvalidServer
    }
}
