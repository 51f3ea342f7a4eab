// Stand-in for the maker's MVVM dialog helpers: the module imports the namespace but uses nothing from it.
namespace BelsaTra.Mvvm.Dialogs
{
}
