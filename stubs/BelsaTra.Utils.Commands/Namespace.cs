// Stand-in for the maker's command helpers: the module imports the namespace but uses nothing from it.
namespace BelsaTra.Utils.Commands
{
}
