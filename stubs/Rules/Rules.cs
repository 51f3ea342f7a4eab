// Stand-in for the host's rules library; the module uses none of its types.
namespace Rules
{
}
