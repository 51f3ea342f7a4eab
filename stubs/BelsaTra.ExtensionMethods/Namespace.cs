// Stand-in for the maker's extension methods: the module imports the namespace but uses nothing from it.
namespace BelsaTra.ExtensionMethods
{
}
