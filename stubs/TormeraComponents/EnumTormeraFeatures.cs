// Stand-in for the host program's list of licensed features (only the ones the module asks about).
namespace TormeraComponents
{
    public enum EnumTormeraFeatures
    {
        GooglePlayMusic,
        MusicTaggingClient,
        MovieTaggingClient,
        ReorganiseFiles
    }
}
