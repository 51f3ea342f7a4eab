using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace MediaManager.Model
{
    /// <summary>
    /// A recorded stream kept for the audio cutter, with the tracks cut from it. The tracks are a
    /// set of their own in the store and refer to the stream by its id.
    /// </summary>
    public class ACStreamStorage : EntityBase
    {
        [XmlIgnore]
        public List<ACTrackStorage> Tracks { get; } = new List<ACTrackStorage>();

        /// <summary>
        /// Makes the tracks of <paramref name="target"/> those of this stream: a track both have is
        /// merged into the target's instance, a new track is moved to the target, and the target's
        /// tracks this stream no longer has are taken out and returned in
        /// <paramref name="removedTracks"/>.
        /// </summary>
        public void MergeTracksTo(ACStreamStorage target, out List<ACTrackStorage> removedTracks)
        {
            var sourceTracks = Tracks.ToList();
            removedTracks = target.Tracks.Where(t => !sourceTracks.Any(s => Equals(s.Identifier, t.Identifier))).ToList();

            var mergedTracks = new List<ACTrackStorage>();
            foreach (var sourceTrack in sourceTracks)
            {
                var targetTrack = target.Tracks.FirstOrDefault(t => Equals(t.Identifier, sourceTrack.Identifier));
                if (targetTrack == null)
                {
                    targetTrack = sourceTrack;
                }
                else
                {
                    sourceTrack.MergeTo(targetTrack);
                }

                targetTrack.ACStreamStorage = target;
                mergedTracks.Add(targetTrack);
            }

            target.Tracks.Clear();
            target.Tracks.AddRange(mergedTracks);
        }

        /// <summary>
        /// The store id once the stream is stored; before that the stream itself, so that new
        /// streams never share a key.
        /// </summary>
        protected override object ComputeIdentifier()
        {
            return Id != 0 ? (object)Id : this;
        }
    }
}
