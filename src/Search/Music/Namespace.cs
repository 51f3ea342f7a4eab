// Data/MoData.cs imports this namespace but uses nothing from it, so only the namespace is
// declared.
namespace MediaManager.Search.Music
{
}
