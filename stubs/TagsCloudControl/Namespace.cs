// Stand-in for the host's tags cloud control: the module imports the namespace but uses nothing from it.
namespace TagsCloudControl
{
}
