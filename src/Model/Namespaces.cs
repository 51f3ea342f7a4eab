// Namespaces of the model that first-commit files import but that hold no types of their own.
namespace MediaManager.Model.Interfaces
{
}

namespace MediaManager.Model.Subscriptions
{
}

namespace MediaManager.Model.ModelExtensions
{
}

namespace MediaManager.Model.CmfMigrationFromCF
{
}
