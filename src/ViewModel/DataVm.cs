/*
 * Mirrors the entities of a MoData store as view models. Files, genres, artists, albums and
 * categories each get a view model, and every media file sits in the groups it belongs to. The
 * constructor loads the store's current entities under syncRoot and only then subscribes to its
 * changes, so the handler always finds filled dictionaries. Each change is turned, under the same
 * lock, into OnAdded, OnRemoved, OnUpdated or OnReset. These keep the dictionaries, AllFiles and
 * each group's file set in step, and SafeUpdateObservableList then passes the result on to the
 * bindings. The Get…Vm lookups let media file view models find or create their groups.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using ManagedInterfaces;
using MediaManager.Data;
using MediaManager.DeviceConfig;
using MediaManager.Model;
using MediaManager.SpecializedCollections;
using MediaManager.Utils;

namespace MediaManager.ViewModel
{
    /// <summary>
    /// View models of everything the data store holds. It follows the store's CollectionChanged:
    /// added files join AllFiles and their genre, artist, album and category, removed files leave
    /// them, and updated files are taken out and put back so every view regroups them.
    /// </summary>
    public class DataVm : BindableObject
    {
        /// <summary>
        /// Serializes the initial load and every change handler; the lookup methods do not take it
        /// and rely on the concurrent dictionaries instead.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly DeviceConfigVm deviceConfig;
        /// <summary>
        /// A file's view model is found only through the very same entity instance; another
        /// instance with equal data gets a view model of its own.
        /// </summary>
        private readonly ConcurrentDictionary<FileBase, FileVm> files = new ConcurrentDictionary<FileBase, FileVm>(new ReferenceComparer<FileBase>());
        private readonly ConcurrentDictionary<Genre, GenreVm> genres = new ConcurrentDictionary<Genre, GenreVm>(new ReferenceComparer<Genre>());
        private readonly ConcurrentDictionary<Artist, ArtistVm> artists = new ConcurrentDictionary<Artist, ArtistVm>(new ReferenceComparer<Artist>());
        private readonly ConcurrentDictionary<Album, AlbumVm> albums = new ConcurrentDictionary<Album, AlbumVm>(new ReferenceComparer<Album>());
        /// <summary>
        /// Keyed by Category.Identifier with the default comparer rather than by instance, so GetVm
        /// must also check that the stored view model wraps the category asked for.
        /// </summary>
        private readonly ConcurrentDictionary<object, CategoryVm> categories = new ConcurrentDictionary<object, CategoryVm>();
        /// <summary>
        /// Filled only here in the constructor and never cleared, so main categories outlive
        /// OnReset, and GetVm never returns them because it looks only in categories.
        /// </summary>
        private readonly Dictionary<MediaTypes, CategoryVm> mainCategories = new Dictionary<MediaTypes, CategoryVm>();

        internal DataVm(MoData data, DeviceConfigVm deviceConfig)
        {
            Data = data;
            this.deviceConfig = deviceConfig;
            AllFiles = new OutputCollection<FileVm> { DebugName = "All Files" };

            // Every media type of the Movies/Audiobooks/Other tab has its main category from the
            // start, so the tab can build its tree before any file is loaded.
            foreach (MediaTypes mediaType in Enum.GetValues(typeof(MediaTypes)).Cast<MediaTypes>().Distinct().Where(t => t.IsMae()))
            {
                // Main categories are kept apart from the found ones, so they never collide with a
                // category identifier.
                mainCategories[mediaType] = new CategoryVm(new Category(mediaType, (NormalizedString)null), true);
            }

            lock (syncRoot)
            {
                // The current entities pass through the same OnAdded as a later Add event, groups
                // before files.
                OnAdded(data.AllEntities.ToList());
            }
            data.CollectionChanged += OnDataCollectionChanged;
        }

        internal MoData Data { get; }

        /// <summary>
        /// Every file of the loaded collections; media files are MediaFileVm.
        /// </summary>
        public OutputCollection<FileVm> AllFiles { get; }

        public IEnumerable<GenreVm> AllGenres => genres.Values;

        public IEnumerable<ArtistVm> AllArtists => artists.Values;

        public IEnumerable<AlbumVm> AllAlbums => albums.Values;

        /// <summary>
        /// The main categories followed by the categories found in the files.
        /// </summary>
        public IEnumerable<CategoryVm> AllCategories => mainCategories.Values.Concat(categories.Values);

        /// <summary>
        /// The view model of a file, genre, artist, album or category of the store, or null when it
        /// has none (yet).
        /// </summary>
        public EntityVm GetVm(EntityBase entity)
        {
            switch (entity)
            {
                case FileBase file:
                    return files.TryGetValue(file, out var fileVm) ? fileVm : null;
                case Genre genre:
                    return genres.TryGetValue(genre, out var genreVm) ? genreVm : null;
                case Artist artist:
                    return artists.TryGetValue(artist, out var artistVm) ? artistVm : null;
                case Album album:
                    return albums.TryGetValue(album, out var albumVm) ? albumVm : null;
                case Category category:
                    // A category whose identifier is taken by an earlier instance yields null: the
                    // dictionary holds the first one, and its Entity differs.
                    return categories.TryGetValue(category.Identifier, out var categoryVm) && categoryVm.Entity == category ? categoryVm : null;
                default:
                    return null;
            }
        }

        #region Lookups for the media files

        internal GenreVm GetGenreVm(NormalizedString name)
        {
            // A null name returns null without asking the store; a genre the store knows but that
            // has no view model yet (its Add event not handled) gets one here.
            var genre = name == null ? null : Data.GetGenre(name);
            return genre == null ? null : genres.GetOrAdd(genre, g => new GenreVm(g));
        }

        internal ArtistVm GetArtistVm(NormalizedString name)
        {
            var artist = name == null ? null : Data.GetArtist(name);
            return artist == null ? null : artists.GetOrAdd(artist, a => new ArtistVm(a));
        }

        internal AlbumVm GetAlbumVm(NormalizedString artistName, NormalizedString albumName)
        {
            // Only the album name must be present; a null artist name is passed on to the store as
            // is.
            var album = albumName == null ? null : Data.GetAlbum(artistName, albumName);
            return album == null ? null : albums.GetOrAdd(album, a => new AlbumVm(a));
        }

        internal CategoryVm GetCategoryVm(MediaTypes mediaType, NormalizedString name)
        {
            // Files without an artist to use stay outside the named categories.
            if (name == null || !mediaType.IsMae())
                return null;
            // Finds a category only when IdentifierUtils produces the same key as the category's
            // own Identifier.
            return categories.TryGetValue(IdentifierUtils.GetIdentifier(mediaType, name), out var category) ? category : null;
        }

        internal CategoryVm GetMainCategoryVm(MediaTypes mediaType)
        {
            return mainCategories.TryGetValue(mediaType, out var category) ? category : null;
        }

        internal DeviceVm GetDeviceVm(Device device)
        {
            if (device == null)
                return null;
            // Compares by Device instance over a snapshot of the device list; null when the config
            // or its device list is missing.
            return deviceConfig?.AllDevices?.ToList().FirstOrDefault(d => d.Device == device);
        }

        #endregion

        #region Following the data

        private void OnDataCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            try
            {
                lock (syncRoot)
                {
                    switch (e.Action)
                    {
                        case NotifyCollectionChangedAction.Add:
                            OnAdded(e.NewItems.OfType<EntityBase>().ToList());
                            break;
                        case NotifyCollectionChangedAction.Remove:
                            OnRemoved(e.OldItems.OfType<EntityBase>().ToList());
                            break;
                        case NotifyCollectionChangedAction.Replace:
                            // Old items that are also among the new ones are updates, not
                            // removals. Example: old {A, B}, new {B, C} removes A, updates B, and
                            // C, having no view model, is added by OnUpdated.
                            if (e.OldItems != null)
                                OnRemoved(e.OldItems.OfType<EntityBase>().Except(e.NewItems.OfType<EntityBase>()).ToList());
                            OnUpdated(e.NewItems.OfType<EntityBase>().ToList());
                            break;
                        case NotifyCollectionChangedAction.Reset:
                            OnReset();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed change is logged and dropped; the view models may then lag behind the
                // store until a later change or reset.
                MoManager.Logger.Error("Error while updating the view models after a data change", ex);
            }

            // Runs outside the lock, after every action, so the changes made to AllFiles reach the
            // observable list even after an error.
            AllFiles.SafeUpdateObservableList();
        }

        private void OnAdded(IList<EntityBase> entities)
        {
            // Groups first, so the files of the same batch find them.
            var categoryAdded = false;
            foreach (var entity in entities)
            {
                switch (entity)
                {
                    case Genre genre:
                        // GetOrAdd keeps an existing view model, so an entity reported twice is
                        // harmless.
                        genres.GetOrAdd(genre, g => new GenreVm(g));
                        break;
                    case Artist artist:
                        artists.GetOrAdd(artist, a => new ArtistVm(a));
                        break;
                    case Album album:
                        albums.GetOrAdd(album, a => new AlbumVm(a));
                        break;
                    case Category category:
                        // A category whose identifier is already known keeps the earlier view
                        // model, yet still counts as added.
                        categories.GetOrAdd(category.Identifier, _ => new CategoryVm(category));
                        categoryAdded = true;
                        break;
                }
            }

            var newFiles = new List<FileVm>();
            foreach (var file in entities.OfType<FileBase>())
            {
                var isNew = false;
                // Media files are list view models, since any of them can be shown in the
                // Movies/Audiobooks/Other list (a file's media type can change).
                var fileVm = files.GetOrAdd(file, f =>
                {
                    // Set only when the factory runs, so a file already known is skipped and never
                    // enters AllFiles or its groups twice.
                    isNew = true;
                    return f is MediaFile mediaFile ? new MediaFileListVm(mediaFile, this) : new FileVm(f, this);
                });
                if (!isNew)
                    continue;

                if (fileVm is MediaFileVm mediaFileVm)
                    JoinGroups(mediaFileVm);
                newFiles.Add(fileVm);
            }

            // All new files go in as one batch, so the views get one addition per change.
            AllFiles.Add(newFiles.ToArray());

            // A category reported after its files: those files are regrouped now.
            if (categoryAdded && newFiles.Count == 0)
            {
                // Only media files still without a category that could have one are taken, and
                // OnUpdated then takes them out and puts them back so RefreshGroups can find the
                // new category.
                OnUpdated(files.Values.OfType<MediaFileVm>()
                    .Where(f => f.Category == null && f.MediaType.IsMae() && f.Entity.NormalizedArtistToUse != null)
                    .Select(f => (EntityBase)f.Entity)
                    .ToList());
            }
        }

        private void OnRemoved(IList<EntityBase> entities)
        {
            var removedFiles = new List<FileVm>();
            foreach (var entity in entities)
            {
                switch (entity)
                {
                    case FileBase file:
                        if (files.TryRemove(file, out var fileVm))
                        {
                            removedFiles.Add(fileVm);
                            if (fileVm is MediaFileVm mediaFileVm)
                                LeaveGroups(mediaFileVm);
                        }
                        break;
                    case Genre genre:
                        genres.TryRemove(genre, out _);
                        break;
                    case Artist artist:
                        artists.TryRemove(artist, out _);
                        break;
                    case Album album:
                        albums.TryRemove(album, out _);
                        break;
                    case Category category:
                        categories.TryRemove(category.Identifier, out _);
                        break;
                }
            }

            AllFiles.Remove(removedFiles.ToArray());
        }

        private void OnUpdated(IList<EntityBase> entities)
        {
            // A file without a view model yet is taken as added.
            var unknownFiles = entities.OfType<FileBase>().Where(f => !files.ContainsKey(f)).Cast<EntityBase>().ToList();
            if (unknownFiles.Count > 0)
                OnAdded(unknownFiles);

            var updatedFiles = entities.OfType<FileBase>()
                .Except(unknownFiles.OfType<FileBase>())
                .Select(f => files.TryGetValue(f, out var fileVm) ? fileVm : null)
                .Where(f => f != null)
                .ToArray();

            // Taken out while the views still see the old groups, then put back regrouped.
            AllFiles.Remove(updatedFiles);
            foreach (var mediaFileVm in updatedFiles.OfType<MediaFileVm>())
            {
                // Must run before JoinGroups, whose RefreshGroups replaces the Groups list.
                // Example: after an artist change, the file first leaves the old artist's view
                // model, then joins the new one.
                LeaveGroups(mediaFileVm);
                JoinGroups(mediaFileVm);
            }
            AllFiles.Add(updatedFiles);

            foreach (var vm in updatedFiles)
                vm.NotifyUpdated();

            foreach (var entity in entities.Where(e => !(e is FileBase)))
                GetVm(entity)?.NotifyUpdated();
        }

        private void OnReset()
        {
            // A snapshot is taken before the dictionaries are cleared, so the old file view models
            // can still leave their groups and AllFiles.
            var allFiles = files.Values.ToArray();
            files.Clear();
            genres.Clear();
            artists.Clear();
            albums.Clear();
            categories.Clear();
            foreach (var mediaFileVm in allFiles.OfType<MediaFileVm>())
                LeaveGroups(mediaFileVm);
            AllFiles.Remove(allFiles);

            // Rebuilds from scratch: every entity gets a new view model, and no earlier instance
            // is reused.
            OnAdded(Data.AllEntities.ToList());
        }

        private static void JoinGroups(MediaFileVm file)
        {
            // Recomputes the groups from the file's current data before the file is added to them.
            file.RefreshGroups();
            foreach (var group in file.Groups)
                group.AddFile(file);
        }

        private static void LeaveGroups(MediaFileVm file)
        {
            foreach (var group in file.Groups)
                group.RemoveFile(file);
        }

        #endregion

        /// <summary>
        /// Entities are told apart by instance, since their identifiers can change.
        /// </summary>
        private sealed class ReferenceComparer<T> : IEqualityComparer<T> where T : class
        {
            public bool Equals(T x, T y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(T obj)
            {
                // Ignores any override of GetHashCode, which keeps it in line with
                // ReferenceEquals.
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }
    }
}
