// The first commit imports these view model namespaces (TabMusic/MusicTabBusinessLogic.cs,
// TabMae/MaeTabVm.cs) but takes no type from them; they are declared so the imports resolve.
namespace MediaManager.ViewModel.Rows
{
}

namespace MediaManager.ViewModel.Devices
{
}
