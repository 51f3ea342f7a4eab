// Stand-in for the host's song identification model; the module uses none of its types.
namespace SongID.Model
{
}
