using System.Collections.Generic;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View model of a music genre.
    /// </summary>
    public class GenreVm : EntityGroupVm
    {
        public GenreVm(Genre genre)
            : base(genre)
        {
        }

        /// <summary>
        /// By normalized name; genres without a name come last.
        /// </summary>
        public static IComparer<GenreVm> DefaultComparer { get; } =
            Comparer<GenreVm>.Create((x, y) => ComparerHelper.CompareDefaultLast(x, y, g => g?.Entity.NormalizedName));

        public new Genre Entity => (Genre)base.Entity;

        public string Name => Entity.Name;

        public override string ToString()
        {
            return Name;
        }
    }
}
