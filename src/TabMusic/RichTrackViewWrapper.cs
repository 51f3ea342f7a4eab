/*
 * Specializes DeviceCollectionWrapper to MediaFileVm items shown as IRichViewItem, passing the
 * music tab, device and TrackRichView to its base.
 */
using MediaManager.DeviceConfig;
using MediaManager.ViewModel;

namespace MediaManager.TabMusic
{
    public class RichTrackViewWrapper : DeviceCollectionWrapper<MediaFileVm, IRichViewItem>
    {
        internal RichTrackViewWrapper(MusicTabVm musicTabVm, DeviceVm device, TrackRichView trackRichView) : base(musicTabVm, device, trackRichView) { }

    }
}
