// ViewModel/CommandsCenterBase.cs imports this namespace of the data store but uses nothing from
// it, so only the namespace is declared.
namespace MediaManager.EF.Extensions
{
}
