// Stand-in for the host's cover manager: the module imports the namespace but uses nothing from it.
namespace CoverManager
{
}
