// Stand-in for the maker's drawing helpers: the module imports the namespace but uses nothing from it.
namespace BelsaTra.Drawing
{
}
