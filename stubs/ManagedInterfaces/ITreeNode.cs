// Stand-in for the host program's interface of a node in a displayed tree.
namespace ManagedInterfaces
{
    public interface ITreeNode
    {
        ITreeNode Parent { get; }
    }
}
