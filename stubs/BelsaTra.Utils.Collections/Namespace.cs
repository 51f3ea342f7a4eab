// Stand-in for the maker's collection helpers: the module imports the namespace but uses nothing from it.
namespace BelsaTra.Utils.Collections
{
}
