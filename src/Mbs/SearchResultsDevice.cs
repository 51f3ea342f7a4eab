/*
 * A read-only device that holds search results under a fixed id. It is typed as MTP and resolves
 * every path to the single plugin root folder that its constructor adds.
 */
using MediaManager.Model;
using BelsaTra.Utils;

namespace MediaManager.Mbs
{
	public class SearchResultsDevice : Device
	{
		public const string ID = "?searchresult?";
		public SearchResultsDevice()
		{
			Id = ID;
			Name = GUIUtils.GetStringResource("SearchResults_DeviceName");
			Type = DeviceTypes.Mtp;
			var newInputFolder = new RootDirectory(@"\\sresult:", RootDirectory.Types.Plugin);
			OtherInputFolders.Add(newInputFolder);
		}
		public override bool IsReadOnly
		{
			get
			{
				return true;
			}
		}
		internal override RootDirectory GetRootDirectory(NormalizedString path)
		{
			return OtherInputFolders[0];
		}
	}
}
