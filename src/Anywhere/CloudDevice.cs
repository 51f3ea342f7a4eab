/*
 * A device that keeps the cloud collection it was created from and sets no other properties.
 */
using jData.usermedia.collections;
using MediaManager.Model;

namespace MediaManager.Anywhere
{
    class CloudDevice : Device
    {
        private readonly CloudCollection cloudCollection;

        public CloudDevice(CloudCollection cloudCollection)
        {
            this.cloudCollection = cloudCollection;
        }
    }
}
