using System.Collections.Generic;
using System.Linq;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View model of an album. An album belongs to one artist to use, so its artist and year are
    /// taken from its files.
    /// </summary>
    public class AlbumVm : EntityGroupVm
    {
        public AlbumVm(Album album)
            : base(album)
        {
        }

        public new Album Entity => (Album)base.Entity;

        public string Name => Entity.Name;

        /// <summary>
        /// The artist to use of the album's files, or null while the album has no file.
        /// </summary>
        public ArtistVm Artist => Files.Select(f => f.ArtistToUse).FirstOrDefault(a => a != null);

        /// <summary>
        /// The latest year found on the album's files, or 0.
        /// </summary>
        public int Year => Files.Select(f => f.Entity.Year).DefaultIfEmpty(0).Max();

        public override string ToString()
        {
            return Name;
        }
    }
}
