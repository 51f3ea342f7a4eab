using System.Collections.Generic;
using MediaManager.Model;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View model of a category of the Movies/Audiobooks/Other tab. A main category stands for
    /// one whole media type; the other categories are the media type's files of one artist to use
    /// (a series, an author...).
    /// </summary>
    public class CategoryVm : EntityGroupVm, IMediaFilesFilter
    {
        public CategoryVm(Category category, bool isMainCategory = false)
            : base(category)
        {
            IsMainCategory = isMainCategory;
        }

        public new Category Entity => (Category)base.Entity;

        public MediaTypes MediaType => Entity.MediaType;

        /// <summary>
        /// True for the category that holds every file of its media type.
        /// </summary>
        public bool IsMainCategory { get; }

        /// <summary>
        /// The category's name; a main category, which has none, is named after its media type.
        /// </summary>
        public string Name => string.IsNullOrEmpty(Entity.Name) ? MediaType.ToString() : Entity.Name;

        /// <summary>
        /// A main category passes every file of its media type, any other only its own files.
        /// </summary>
        public bool Pass(MediaFileVm file)
        {
            if (file == null)
                return false;
            return IsMainCategory ? file.MediaType == MediaType : file.Category == this;
        }

        IEnumerable<FileVm> IFilesProvider.Files => Files;

        public override string ToString()
        {
            return Name;
        }
    }
}
