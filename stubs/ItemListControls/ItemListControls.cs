// Stand-in for the host's item list controls library; the module uses none of its types.
namespace ItemListControls
{
}
