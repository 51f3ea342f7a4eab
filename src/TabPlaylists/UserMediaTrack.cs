/*
 * A user playlist entry's track whose device is found lazily: from its media file if it has one,
 * otherwise by matching the entry's device id.
 */
using System.Linq;
using ManagedInterfaces;
using MediaManager.Model;
using MediaManager.ViewModel;

namespace MediaManager.TabPlaylists
{
  public class UserMediaTrack: MediaTrack
  {
    private DeviceVm device;

    public UserMediaTrack(PlaylistEntry entry)
    {
      Entry = entry;
    }

    public PlaylistEntry Entry { get; }

    public DeviceVm Device
    {
      get
      {
        // A found device is cached, but a null result is looked up again on the next read.
        if (this.device == null)
        {
          if (MediaFile != null)
            this.device = this.MediaFile.Device;
          else if (!string.IsNullOrEmpty(Entry.DeviceId))
          {
            this.device = MoManager.Instance.DeviceManager.Vm.AllDevices.FirstOrDefault(d => 
              d.Device.MbsId == this.Entry.DeviceId);
          }
        }

        return this.device;
      }
    }
  }
}
