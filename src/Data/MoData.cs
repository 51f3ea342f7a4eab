/*
 * Keeps the library's entities (collections, files, genres, artists, albums, categories, sessions,
 * per-file infos and audio-cutter storages) in memory and writes their changes to the database
 * through one background worker. Public calls only enqueue items: RunContinuously dequeues them in
 * order, merges a run of items of the same kind, updates the dictionaries and fills three pending
 * lists of entities to insert, delete or update. A queued SaveItem turns those lists into database
 * writes, and a WaitItem lets a caller block until every earlier item has run. LoadBasicAsync must
 * run before LoadAsync, since it creates BasicInfo and each device's Collection, which LoadAsync
 * reads; LoadAsync fires Loaded once and then removes stale entries.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.BackgroundJobs;
using MediaManager.EF;
using MediaManager.Exceptions;
using MediaManager.Model;
using MediaManager.Progress;
using MediaManager.Utils;
using BelsaTra.Utils;
using MediaFileInfo = MediaManager.Model.MediaFileInfo;

namespace MediaManager.Data
{
	internal partial class MoData
	{
		/// <summary>
		/// Counts read from the database by LoadBasicAsync; LoadAsync uses them as totals and
		/// weights for its progress items.
		/// </summary>
		public class MoBasicInfo
		{
			/// <summary>
			/// Files per collection, media and other files added together, keyed by the collection
			/// object.
			/// </summary>
			public Dictionary<Collection, int> Collections { get; } = new Dictionary<Collection, int>();

			public int GenresCount { get; set; }

			public int ArtistsCount { get; set; }

			public int AlbumsCount { get; set; }

			public int SessionsCount { get; set; }

			public int MediaFileInfoCount { get; set; }
            public int ACStreamStoragesCount { get; set; }
            public int ACTrackStoragesCount { get; set; }

            /// <summary>
            /// Sum of all group and info counts, the total of the group-loading progress in
            /// LoadAsync.
            /// </summary>
            public int TotalGroupsCount =>
				GenresCount + ArtistsCount + AlbumsCount + SessionsCount + MediaFileInfoCount + ACStreamStoragesCount + ACTrackStoragesCount;

			public int TotalFilesCount
			{
				get
				{
					// Sum on an empty sequence would also give 0; this branch only returns early.
					if (Collections.Count == 0)
					{
						return 0;
					}

					return Collections.Values.Sum();
				}
			}

			/// <summary>
			/// True only when the device has a collection, that collection was counted and its
			/// count is 0; a collection never counted gives false, not true.
			/// </summary>
			public bool IsDeviceEmpty(Device device)
			{
				return device.Collection != null
					&& Collections.TryGetValue(device.Collection, out var filesCount)
					&& filesCount == 0;
			}

			/// <summary>
			/// Only genre, artist, album and file counts are logged, followed by one "name - count"
			/// pair per collection.
			/// </summary>
			public void LogInfo()
			{
				LogHelper.Logger.Info($"MoBasicInfo: {GenresCount} genres, {ArtistsCount} artists, {AlbumsCount} albums, {TotalFilesCount} files: " +
								$"{string.Join(", ", Collections.Select(p => $"{p.Key.Name} - {p.Value}"))}");
			}
		}

		private partial class DataDictionary<T> : IEnumerable<T> where T : EntityBase
		{
			/// <summary>
			/// Maps an identifier object to its entity and marks entities attached or detached as
			/// they enter or leave; a null identifier is never stored and never found.
			/// </summary>
			private readonly ConcurrentDictionary<object, T> internalDictionary = new ConcurrentDictionary<object, T>();

			/// <summary>
			/// Gives null (default) for a missing or null identifier instead of throwing.
			/// </summary>
			public T this[object identifier]
			{
				get
				{
					if (!TryGetValue(identifier, out var entity))
					{
						return default(T);
					}

					return entity;
				}
			}

			/// <summary>
			/// The out value is default whenever the result is false, including for a null
			/// identifier.
			/// </summary>
			public bool TryGetValue(object identifier, out T entity)
			{
				entity = default;

				if (identifier == null)
				{
					return false;
				}

				return internalDictionary.TryGetValue(identifier, out entity);
			}

			/// <summary>
			/// Keys the entity by its current Identifier; a null entity passes a null identifier
			/// and is refused.
			/// </summary>
			public bool TryAdd(T entity)
			{
				return TryAdd(entity?.Identifier, entity);
			}

			public bool TryAdd(object identifier, T entity)
			{
				if (identifier == null || entity == null)
				{
					return false;
				}

				// Only a newly stored entity is marked attached and gets OnAttached; when the key
				// already exists the call returns false and the given entity is left untouched.
				if (internalDictionary.TryAdd(identifier, entity))
				{
					entity.IsAttached = true;
					entity.OnAttached();

					return true;
				}

				return false;
			}

			/// <summary>
			/// Tries the entity's current identifier first.
			/// </summary>
			public bool TryRemove(T entity)
			{
				if (TryRemove(entity?.Identifier, out _))
				{
					return true;
				}

				// If that key is not present, the entity is searched by reference over a snapshot
				// of the pairs, so an entity stored under an earlier identifier can still be
				// removed.
				var pair = internalDictionary.ToArray().FirstOrDefault(p => p.Value == entity);
				return pair.Key != null && internalDictionary.TryRemove(pair.Key, out _);
			}

			/// <summary>
			/// On success the removed entity is marked detached and gets OnDetached before true is
			/// returned.
			/// </summary>
			public bool TryRemove(object identifier, out T entity)
			{
				entity = default;

				if (identifier == null)
				{
					return false;
				}

				if (internalDictionary.TryRemove(identifier, out entity))
				{
					entity.IsAttached = false;
					entity.OnDetached();

					return true;
				}

				return false;
			}

			/// <summary>
			/// Rebuilds every key from the entity's current Identifier. The values are copied out
			/// first because Clear empties the dictionary. OnAttached and OnDetached are not
			/// called.
			/// </summary>
			public void CleanUp()
			{
				var items = internalDictionary.Values.ToList();

				internalDictionary.Clear();
				items.ForEach(i => internalDictionary[i.Identifier] = i);
			}

			/// <summary>
			/// Enumerates the Values snapshot taken by ConcurrentDictionary, so the worker can
			/// change the dictionary while a caller enumerates it.
			/// </summary>
			public IEnumerator<T> GetEnumerator()
			{
				return internalDictionary.Values.GetEnumerator();
			}

			IEnumerator IEnumerable.GetEnumerator()
			{
				return GetEnumerator();
			}
		}

		/// <summary>
		/// One unit of work for the worker. Entities carries the batch payload, and IsSameType
		/// decides whether the next queued item may join this one's batch.
		/// </summary>
		private class QueueItemBase
		{
			public QueueItemBase(params EntityBase[] entities)
			{
				Entities = entities;
			}

			/// <summary>
			/// By default items merge when their runtime types match, so consecutive Save, Wait or
			/// Action items also merge; each still gets its own OnConsumed.
			/// </summary>
			public virtual bool IsSameType(QueueItemBase other)
			{
				return GetType() == other.GetType();
			}

			public EntityBase[] Entities { get; }

			public virtual void OnConsumed()
			{
			}
		}

		private class AddItem : QueueItemBase
		{
			public AddItem(params EntityBase[] entities)
				: base(entities)
			{
			}
		}

		/// <summary>
		/// Removals with different RemoveFromDataBase flags never merge, because the worker applies
		/// the first item's flag to the whole batch.
		/// </summary>
		private class RemoveItem : QueueItemBase
		{
			public RemoveItem(params EntityBase[] entities)
				: base(entities)
			{
			}

			public bool RemoveFromDataBase { get; set; }

			public override bool IsSameType(QueueItemBase other)
			{
				return base.IsSameType(other) && RemoveFromDataBase == ((RemoveItem)other).RemoveFromDataBase;
			}
		}

		/// <summary>
		/// Wraps a DataUpdateMessage; it merges with the next item only when both flags match,
		/// since the worker reads them from the first item alone.
		/// </summary>
		private class UpdateItem : QueueItemBase
		{
			private readonly DataUpdateMessage message;

			public UpdateItem(DataUpdateMessage message)
				: base(message.Entities)
			{
				this.message = message;
			}

			/// <summary>
			/// Both the Soon and Now modes count as saving; only Off keeps the entities out of the
			/// pending update list.
			/// </summary>
			public bool SaveToDatabase => message.SaveToDataBase != DataUpdateMessage.SaveMode.Off;
			public bool UpdateVms => message.UpdateVms;

			public override bool IsSameType(QueueItemBase other)
			{
				return base.IsSameType(other)
					&& other is UpdateItem otherItem
					&& UpdateVms == otherItem.UpdateVms
					&& SaveToDatabase == otherItem.SaveToDatabase;
			}

			/// <summary>
			/// Runs as soon as the item is dequeued, before the batch is applied. Its progress item
			/// is started and shown as the current one.
			/// </summary>
			public override void OnConsumed()
			{
				var progressItem = message.Progress;
				if (progressItem != null)
				{
					progressItem.Start();
					MoManager.Instance.MainVm.ProgressVm.CurrentProgress = progressItem;
				}

				// Rule compliance of every media file in the message is computed again on the
				// worker thread.
				Entities.OfType<MediaFile>().ForEach(f => f.IsRuleCompliant = MoManager.Instance.ReorganizeManager.IsFileOrganized(f));
			}
		}

		/// <summary>
		/// Writes the pending insert, delete and update lists to the database on the worker. A
		/// given MoDb is used and left open; without one, a MoDb is created here and disposed when
		/// the save ends.
		/// </summary>
		private class SaveItem : QueueItemBase
		{
			private readonly MoData data;
			private readonly ProgressItem progress;
			private MoDb modb;

			public SaveItem(MoData data, MoDb modb, ProgressItem progress)
				: base(new EntityBase[0])
			{
				this.data = data;
				this.modb = modb;
				this.progress = progress;
			}

			public override void OnConsumed()
			{
				// Copies into sets, so an entity queued twice is written once.
				var itemsToAdd = new HashSet<EntityBase>(data.itemsToAddInDatabase);
				var itemsToRemove = new HashSet<EntityBase>(data.itemsToRemoveFromDatabase);
				var itemsToUpdate = new HashSet<EntityBase>(data.itemsToUpdateInDatabase);

				// An entity that is also inserted or deleted is not updated as well; for example
				// update {F, G} and add {F} leave update {G}.
				itemsToUpdate.ExceptWith(itemsToAdd.Concat(itemsToRemove));

				// Non-default additional infos follow their media file into the insert, the delete and
				// the update; an info that got its first value after its file was stored is inserted.
				var additionalInfos = itemsToAdd.OfType<MediaFile>().ToList().SelectMany(f => f.AdditionalInfos).Where(i => !i.IsDefault).ToList();
				itemsToAdd.UnionWith(additionalInfos);
				
				additionalInfos = itemsToRemove.OfType<MediaFile>().ToList().SelectMany(f => f.AdditionalInfos).Where(i => !i.IsDefault).ToList();
				itemsToRemove.UnionWith(additionalInfos);

				additionalInfos = itemsToUpdate.OfType<MediaFile>().ToList().SelectMany(f => f.AdditionalInfos).Where(i => !i.IsDefault).ToList();
				itemsToAdd.UnionWith(additionalInfos.Where(i => i.Id == 0));
				itemsToUpdate.UnionWith(additionalInfos.Where(i => i.Id != 0));

				// With nothing to write, the progress is still finished, so a caller waiting on it
				// is released.
				if (itemsToAdd.Count == 0 && itemsToRemove.Count == 0 && itemsToUpdate.Count == 0)
				{
					Console.WriteLine("Nothing to save");
					progress?.Finish();
					return;
				}

				var createModb = modb == null;

				try
				{
					// The pending lists are cleared before the write starts. What a save that
					// throws did not write is queued again; entries of a cancelled save are not.
					data.itemsToAddInDatabase.Clear();
					data.itemsToRemoveFromDatabase.Clear();
					data.itemsToUpdateInDatabase.Clear();

					if (createModb)
					{
						modb = new MoDb();
					}

					// Collections are written first and then attached, so every set written later
					// finds all in-memory collections tracked by this context.
					SortOut(modb.Collections);

					modb.Collections.AttachRange(data.collections);
					
					SortOut(modb.OtherFiles);
					SortOut(modb.MediaFiles);
					
					SortOut(modb.Genres);
					SortOut(modb.Artists);
					SortOut(modb.Albums);
					
					SortOut(modb.Sessions);

					SortOut(modb.AutoripInfos);
					SortOut(modb.FpCutInfos);
					SortOut(modb.ConvertInfos);
					SortOut(modb.ConvertQualityInfos);
					SortOut(modb.MusicSearchInfos);
					SortOut(modb.VideoInfos);

                    SortOut(modb.ACStreamStorages);
                    SortOut(modb.ACTrackStorages);
                }
                catch (OperationCanceledException)
				{
					MoManager.Logger.Error("Save changes to the database stopped by user");
				}
				catch (Exception e)
				{
					// An add that was written has its Id; removes and updates can be written again.
					data.itemsToAddInDatabase.AddRange(itemsToAdd.Where(i => i.Id == 0));
					data.itemsToRemoveFromDatabase.AddRange(itemsToRemove);
					data.itemsToUpdateInDatabase.AddRange(itemsToUpdate);
					MoManager.Logger.Error("Cannot save changes to the database", e);
				}
				finally
				{
					progress?.Finish();

					if (createModb)
					{
						modb.Dispose();
					}
				}

				// Queues one entity type's inserts, deletes and updates and saves only when that
				// set changed. A stop requested between two sets leaves the sets before it already
				// written.
				void SortOut<T>(DbSet<T> target) where T : class
				{
					target.AddRange(itemsToAdd.OfType<T>());
					target.RemoveRange(itemsToRemove.OfType<T>());
					target.UpdateRange(itemsToUpdate.OfType<T>());

					progress?.CheckStopOrPaused();

					if (target.HasChanges)
					{
						using (new ScopedTraceNETSafe("SaveDbChanges"))
						{
							modb.SaveChanges();
						}
					}
				}
			}
		}

		/// <summary>
		/// A semaphore that starts at 0 with a maximum of 1: the caller blocks until the worker
		/// reaches this item and releases it once.
		/// </summary>
		private class WaitItem : QueueItemBase
		{
			private readonly SemaphoreSlim semaphore = new SemaphoreSlim(0, 1);

			public WaitItem()
				: base(new EntityBase[0])
			{
			}

			public void Wait()
			{
				semaphore.Wait();
			}

			public Task WaitAsync(CancellationToken cancellationToken)
			{
				return semaphore.WaitAsync(cancellationToken);
			}

			public override void OnConsumed()
			{
				semaphore.Release();
			}
		}

		/// <summary>
		/// Queued so that code that fills the pending lists runs on the worker, in order with the
		/// other items.
		/// </summary>
		private class ActionItem : QueueItemBase
		{
			private readonly Action action;

			public ActionItem(Action action)
				: base(new EntityBase[0])
			{
				this.action = action;
			}

			/// <summary>
			/// Runs the action on the worker thread.
			/// </summary>
			public override void OnConsumed()
			{
				action();
			}
		}

		/// <summary>
		/// Change notifications made during a batch go through this notifier and are re-raised as
		/// this object's CollectionChanged.
		/// </summary>
		private readonly MoDataCollectionChangedNotifier collectionChangedNotifier = new MoDataCollectionChangedNotifier();
		/// <summary>
		/// Filled by the public methods and emptied only by RunContinuously, so items run strictly
		/// in the order they were enqueued.
		/// </summary>
		private readonly ConcurrentQueue<QueueItemBase> queue = new ConcurrentQueue<QueueItemBase>();
		/// <summary>
		/// Pending database work; entities build up here until a SaveItem takes them and clears the
		/// lists.
		/// </summary>
		private readonly List<EntityBase> itemsToAddInDatabase = new List<EntityBase>();
		private readonly List<EntityBase> itemsToRemoveFromDatabase = new List<EntityBase>();
		private readonly List<EntityBase> itemsToUpdateInDatabase = new List<EntityBase>();
		/// <summary>
		/// One dictionary per entity type, each keyed by the entity's Identifier;
		/// OnIdentifierChanged routes identifier changes to the matching one.
		/// </summary>
		private readonly DataDictionary<Collection> collections = new DataDictionary<Collection>();
		private readonly DataDictionary<Genre> genres = new DataDictionary<Genre>();
		private readonly DataDictionary<Artist> artists = new DataDictionary<Artist>();
		private readonly DataDictionary<Album> albums = new DataDictionary<Album>();
		private readonly DataDictionary<Category> categories = new DataDictionary<Category>();
		private readonly DataDictionary<MediaFile> mediaFiles = new DataDictionary<MediaFile>();
		private readonly DataDictionary<OtherFile> otherFiles = new DataDictionary<OtherFile>();
		private readonly DataDictionary<Session> sessions = new DataDictionary<Session>();
        private readonly DataDictionary<AutoripInfo> autoripInfos = new DataDictionary<AutoripInfo>();
        private readonly DataDictionary<FingerprintCutInfo> fpCutInfos = new DataDictionary<FingerprintCutInfo>();
        private readonly DataDictionary<ConvertInfo> convertInfos = new DataDictionary<ConvertInfo>();
        private readonly DataDictionary<ConvertInfo.ConvertQualityInfo> convertQualityInfos = new DataDictionary<ConvertInfo.ConvertQualityInfo>();
        private readonly DataDictionary<MusicSearchInfo> musicSearchInfos = new DataDictionary<MusicSearchInfo>();
        private readonly DataDictionary<VideoInfo> videoInfos = new DataDictionary<VideoInfo>();
        private readonly DataDictionary<ACStreamStorage> acStreamStorages = new DataDictionary<ACStreamStorage>();
        private readonly DataDictionary<ACTrackStorage> acTrackStorages = new DataDictionary<ACTrackStorage>();
        /// <summary>
        /// Set once, at the end of the first LoadAsync that completes; read by Loaded and
        /// WaitForLoadAsync.
        /// </summary>
        private bool isLoaded;

		public MoData()
		{
			collectionChangedNotifier.CollectionChanged += (s, e) =>
			{
				CollectionChanged?.Invoke(this, e);
			};

			// The long-running task only hosts the loop until its first await that does not
			// complete at once; after that the loop goes on in thread-pool continuations.
			new Task(RunContinuously, TaskCreationOptions.LongRunning).Start();
            // Identifier changes sent through the default Messenger re-key the matching
            // dictionary, and DataUpdate messages go to Update.
            Messenger.Default.Register<IdentifierChangedMessage>(this, OnIdentifierChanged);
            Messenger.Default.Register<DataUpdateMessage>(this, MessengerTokens.DataUpdate, Update);
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;
		private event EventHandler loaded;

		/// <summary>
		/// A handler added after the first load ran is called at once as well as being stored, so
		/// it never misses the event.
		/// </summary>
		public event EventHandler Loaded
		{
			add
			{
				if (isLoaded && value != null)
				{
					value(this, EventArgs.Empty);
				}

				loaded += value;
			}
			remove => loaded -= value;
		}

		public IEnumerable<MediaFile> MediaFiles => mediaFiles;
		/// <summary>
		/// Filters media files whose device is real; evaluated lazily on every enumeration.
		/// </summary>
		public IEnumerable<MediaFile> RealMediaFiles => MediaFiles.Where(f => f.Device.IsReal);
		public IEnumerable<FileBase> AllFiles => mediaFiles.OfType<FileBase>().Concat(otherFiles);

		/// <summary>
		/// Lazy concatenation of every dictionary; each enumeration reads their current contents.
		/// </summary>
		public IEnumerable<EntityBase> AllEntities => collections.OfType<EntityBase>()
				.Concat(genres)
				.Concat(artists)
				.Concat(albums)
				.Concat(categories)
				.Concat(mediaFiles)
				.Concat(otherFiles)
				.Concat(autoripInfos)
				.Concat(fpCutInfos)
				.Concat(convertInfos)
				.Concat(convertQualityInfos)
				.Concat(musicSearchInfos)
				.Concat(videoInfos)
				.Concat(sessions)
				.Concat(acStreamStorages)
				.Concat(acTrackStorages);

        public IEnumerable<ACStreamStorage> ACStreamStorages => acStreamStorages;

        /// <summary>
        /// When true, Add and Remove also schedule a save one second later.
        /// </summary>
        public bool IsAutoSaveEnabled { get; set; }

		/// <summary>
		/// Null until LoadBasicAsync runs for the first time.
		/// </summary>
		public MoBasicInfo BasicInfo { get; private set; }

		public Collection GetCollection(Device device)
		{
			return GetCollection(device.Id);
		}

		/// <summary>
		/// Collections are keyed by the identifier made from the device id; an unknown device gives
		/// null.
		/// </summary>
		public Collection GetCollection(string deviceId)
		{
			return collections[IdentifierUtils.GetIdentifier(deviceId)];
		}

		public Genre GetGenre(string genreName)
		{
			if (string.IsNullOrEmpty(genreName))
			{
				return null;
			}

			if (!genres.TryGetValue(IdentifierUtils.GetIdentifier(genreName), out var genre))
			{
				return null;
			}

			return genre;
		}

		/// <summary>
		/// A NormalizedString is used as the key as it is, without going through IdentifierUtils.
		/// </summary>
		internal Genre GetGenre(NormalizedString genreName)
		{
			if (genreName == null)
			{
				return null;
			}

			if (!genres.TryGetValue(genreName, out var genre))
			{
				return null;
			}

			return genre;
		}

		public Artist GetArtist(string artistName)
		{
			if (string.IsNullOrEmpty(artistName))
			{
				return null;
			}

			if (!artists.TryGetValue(IdentifierUtils.GetIdentifier(artistName), out var artist))
			{
				return null;
			}

			return artist;
		}

		internal Artist GetArtist(NormalizedString artistName)
		{
			if (artistName == null)
			{
				return null;
			}

			if (!artists.TryGetValue(artistName, out var artist))
			{
				return null;
			}

			return artist;
		}

		/// <summary>
		/// Only the album name is required; the artist part goes into the identifier as given,
		/// which may be empty or null.
		/// </summary>
		public Album GetAlbum(string artistName, string albumName)
		{
			if (string.IsNullOrEmpty(albumName))
			{
				return null;
			}

			if (!albums.TryGetValue(IdentifierUtils.GetIdentifier(artistName, albumName), out var album))
			{
				return null;
			}

			return album;
		}

		internal Album GetAlbum(NormalizedString artistName, NormalizedString albumName)
		{
			if (albumName == null)
			{
				return null;
			}

			if (!albums.TryGetValue(IdentifierUtils.GetIdentifier(artistName, albumName), out var album))
			{
				return null;
			}

			return album;
		}

		/// <summary>
		/// No null check: the identifier is built from the media type and name as given.
		/// </summary>
		public Category GetCategory(MediaTypes mediaType, string categoryName)
		{
			if (!categories.TryGetValue(IdentifierUtils.GetIdentifier(mediaType, categoryName), out var category))
			{
				return null;
			}

			return category;
		}

		/// <summary>
		/// Media and other files share one identifier per collection and path; a media file is
		/// returned first.
		/// </summary>
		public FileBase GetFile(Collection collection, string path)
		{
			var identifier = IdentifierUtils.GetIdentifier(collection, path);

			if (mediaFiles.TryGetValue(identifier, out var mediaFile))
			{
				return mediaFile;
			}

			if (otherFiles.TryGetValue(identifier, out var otherFile))
			{
				return otherFile;
			}

			return null;
		}

		/// <summary>
		/// A null collection gives an empty array; otherwise the match uses Equals on the file's
		/// Collection.
		/// </summary>
		public IEnumerable<FileBase> GetFiles(Collection collection)
		{
			if (collection == null)
			{
				return new FileBase[0];
			}

			return AllFiles.Where(f => Equals(f.Collection, collection));
		}

		public IEnumerable<MediaFile> GetMediaFiles(Func<MediaFile, bool> predicate)
		{
			return mediaFiles.Where(predicate);
		}

		/// <summary>
		/// Searches all sessions linearly by database Id, not by their dictionary key.
		/// </summary>
		public Session GetSession(int sessionId)
		{
			return sessions.FirstOrDefault(s => s.Id == sessionId);
		}

		/// <summary>
		/// Matches the first wishlist session whose name equals the given one, ignoring case under
		/// the current culture.
		/// </summary>
		public Session GetWishlistSession(string wishlistName)
		{
			return sessions.FirstOrDefault(s => s.SourceType == TormeraItems.SourceType.WishList && string.Equals(s.Name, wishlistName, StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Worker loop; it never ends. Each pass takes one item, merges the following items of the
		/// same kind into one batch and applies the batch. Save, Wait and Action items do all their
		/// work in OnConsumed, so the switch below handles only removes, adds and updates.
		/// </summary>
		private async void RunContinuously()
		{
			while (true)
			{
				try
				{
					QueueItemBase queueItem;
					// Polls every 100 ms while the queue is empty.
					while (!queue.TryDequeue(out queueItem))
					{
						await Task.Delay(100);
					}

					// OnConsumed runs before the batch is applied, so a SaveItem or WaitItem acts
					// when it is reached in the queue order.
					queueItem.OnConsumed();

					var entities = queueItem.Entities.ToList();
					// Merging stops at the first item of another kind, so an add never overtakes
					// an earlier remove or save.
					while (queue.TryPeek(out var nextQueueItem) && queueItem.IsSameType(nextQueueItem))
					{
						queue.TryDequeue(out _);
						entities.AddRange(nextQueueItem.Entities);
						nextQueueItem.OnConsumed();
					}

					// The changes of the whole batch happen inside one notifier scope.
					using (collectionChangedNotifier.Start())
					{
						switch (queueItem)
						{
							case RemoveItem removeItem:
								foreach (var entity in entities)
								{
									// Taken from the first item of the batch; the merged items
									// have the same flag because IsSameType compares it.
									var removeFromDataBase = removeItem.RemoveFromDataBase;

									if (entity is MediaFile mediaFile)
									{
										OnRemove(mediaFile, removeFromDataBase);
									}
									else if (entity is OtherFile otherFile)
									{
										OnRemove(otherFile, removeFromDataBase);
									}
									else if (entity is Collection collection)
									{
										OnRemove(collection, removeFromDataBase);
									}
									else if (entity is Session session)
									{
										OnRemove(sessions, session, removeFromDataBase);
									}
									else if (entity is MediaFileInfo mediaFileInfo)
									{
										// A file info only ever sits in the pending insert list,
										// so removing it only drops that pending insert; the first
										// matching entry is removed.
										itemsToAddInDatabase.Remove(mediaFileInfo);
									}
                                    else if (entity is ACStreamStorage acStreamStorage)
                                    {
                                        // The stream's tracks are removed before the stream
                                        // itself, with the same database flag.
                                        acStreamStorage.Tracks.ForEach(t => OnRemove(acTrackStorages, t, removeFromDataBase));
                                        OnRemove(acStreamStorages, acStreamStorage, removeFromDataBase);
                                    }
                                    else if (entity is ACTrackStorage acTrackStorage)
                                    {
                                        OnRemove(acTrackStorages, acTrackStorage, removeFromDataBase);
                                    }
                                    else
                                    {
                                        // An entity of any other type throws here, ending the
                                        // batch; the catch below logs it and entities after it in
                                        // the batch are not applied.
                                        throw new MoNotImplementedException();
                                    }
								}

								break;

							case AddItem _:
								foreach (var entity in entities)
								{
									if (entity is MediaFile mediaFile)
									{
										OnAdd(mediaFile);
									}
									else if (entity is OtherFile otherFile)
									{
										OnAdd(otherFile);
									}
									else if (entity is Collection collection)
									{
										OnAdd(collections, collection);
									}
									else if (entity is Session session)
									{
										OnAdd(sessions, session);
									}
									else if (entity is MediaFileInfo mediaFileInfo)
									{
										// File infos get no dictionary entry here and are only
										// queued for insert.
										itemsToAddInDatabase.Add(mediaFileInfo);
									}
                                    else if (entity is ACStreamStorage acStreamStorage)
                                    {
                                        OnAdd(acStreamStorage);
                                    }
                                    else if (entity is ACTrackStorage acTrackStorage)
                                    {
                                        OnAdd(acTrackStorages, acTrackStorage);
                                    }
                                    else
                                    {
                                        throw new MoNotImplementedException();
                                    }
								}

								break;

							case UpdateItem updateItem:
								// Entities go to the pending update list; the next save writes
								// them.
								if (updateItem.SaveToDatabase)
								{
									itemsToUpdateInDatabase.AddRange(entities);
								}

								// Refreshes genres, artists, albums or categories for changed
								// files, and sends an update notification for every entity.
								if (updateItem.UpdateVms)
								{
									entities.OfType<MediaFile>().ForEach(OnProcessMediaFile);
									entities.ForEach(collectionChangedNotifier.Update);
								}

								break;
						}
					}
				}
				catch (Exception e)
				{
					// The loop survives any error in one batch and goes on with the next queued
					// item.
					MoManager.Logger.Error("Error in MoData.RunContinuously", e);
				}
			}
		}

		/// <summary>
		/// Null entries are dropped; when none remain nothing is queued.
		/// </summary>
		public void Add(params EntityBase[] entities)
		{
			entities = entities.NotNull().ToArray();
			if (entities.Length == 0)
			{
				return;
			}

			queue.Enqueue(new AddItem(entities));

			if (IsAutoSaveEnabled)
			{
				SaveWithDelay();
			}
		}

		/// <summary>
		/// Blocks the calling thread until the worker has added the entities and run the save.
		/// </summary>
		public void AddAndSave(params EntityBase[] entities)
		{
			entities = entities.NotNull().ToArray();
			if (entities.Length == 0)
			{
				return;
			}

			queue.Enqueue(new AddItem(entities));

			SaveChangesAndWait();
		}

		public void Remove(EntityBase entity, bool removeFromDatabase, bool saveNow = false)
		{
			Remove(new[] { entity }, removeFromDatabase, saveNow);
		}

		/// <summary>
		/// With saveNow the call blocks until the removal has been applied and saved; otherwise it
		/// may schedule a delayed save when auto save is enabled.
		/// </summary>
		public void Remove(IEnumerable<EntityBase> entities, bool removeFromDatabase, bool saveNow = false)
		{
			var collection = entities.NotNull().ToArray();
			if (collection.Length == 0)
			{
				return;
			}

			queue.Enqueue(new RemoveItem(collection) { RemoveFromDataBase = removeFromDatabase });

			if (saveNow)
			{
				SaveChangesAndWait();
			}
			else if (IsAutoSaveEnabled)
			{
				SaveWithDelay();
			}
		}

		/// <summary>
		/// Empty messages are ignored. The Soon mode saves one second later without blocking. The
		/// Now mode queues a save right behind the update and blocks the caller until both have
		/// run.
		/// </summary>
		public void Update(DataUpdateMessage message)
		{
			if (message.Entities.Length == 0)
			{
				return;
			}

			queue.Enqueue(new UpdateItem(message));

			switch (message.SaveToDataBase)
			{
				case DataUpdateMessage.SaveMode.Soon:
					DelayHelper.Delay(1000, () => SaveChangesInternal(null, message.Progress));

					break;

				case DataUpdateMessage.SaveMode.Now:
					SaveChangesInternal(null, message.Progress);
					Wait();

					break;
			}
		}

		/// <summary>
		/// A media file whose collection is not in the dictionary is ignored, with no notification
		/// and no database entry.
		/// </summary>
		private void OnAdd(MediaFile file)
		{
			if (file.Collection == null || !collections.TryGetValue(file.Collection.Identifier, out var collection))
			{
				return;
			}

			var identifier = file.Identifier;
			// A file that was an other file before is removed from memory and from the database,
			// so one identifier does not stay in both dictionaries.
			if (otherFiles.TryGetValue(identifier, out var otherFile))
			{
				OnRemove(otherFile, true);
			}

			// True only for a newly stored file; an existing one is merged by Update instead and
			// its infos are not queued again.
			if (OnAdd(mediaFiles, file))
			{
				// A new file gets its quality score as a loaded one does.
				if (!file.IsSearchResult && file.QualityScore == 0)
				{
					file.QualityScore = QualityScoreHelper.ComputeQualityScore(file);
				}

				// Each of the six infos is read directly, so none may be null; only infos with a
				// non-default value are inserted.
				var infosToAdd = new MediaFileInfo[] { file.Autorip, file.Autorip.FpCutInfo, file.Convert, file.Convert.ConvertQuality, file.MusicSearch, file.Video }
					.Where(i => !i.IsDefault).ToArray();
				itemsToAddInDatabase.AddRange(infosToAdd);
			}

			// Runs for new and merged files alike, so a change of genre, artist or album creates
			// missing group entries.
			OnProcessMediaFile(file);
		}

		private void OnProcessMediaFile(MediaFile file)
		{
			// A target media type, when set, decides the branch instead of the file's own type.
			if ((file.Target.MediaType ?? file.MediaType).IsMusic())
			{
				OnProcessMusicFile(file);
			}
			else
			{
				OnProcessMaeFile(file);
			}
		}

		/// <summary>
		/// Creates missing genre, artist, album-artist and album entries and queues each new one
		/// for insert. A concurrent TryAdd that loses is skipped, so each identifier is queued at
		/// most once.
		/// </summary>
		private void OnProcessMusicFile(MediaFile file)
		{
			if (file.NormalizedGenre != null)
			{
				var identifier = file.NormalizedGenre;
				if (!genres.TryGetValue(identifier, out var _))
				{
					var genre = new Genre(file.NormalizedGenre);

					if (genres.TryAdd(genre))
					{
						itemsToAddInDatabase.Add(genre);
						collectionChangedNotifier.Add(genre);
					}
				}
			}

			if (file.NormalizedArtist != null)
			{
				var identifier = file.NormalizedArtist;
				if (!artists.TryGetValue(identifier, out var _))
				{
					var artist = new Artist(file.NormalizedArtist);

					if (artists.TryAdd(artist))
					{
						itemsToAddInDatabase.Add(artist);
						collectionChangedNotifier.Add(artist);
					}
				}
			}

			if (file.NormalizedAlbumArtist != null)
			{
				var identifier = file.NormalizedAlbumArtist;
				if (!artists.TryGetValue(identifier, out var _))
				{
					var artist = new Artist(file.NormalizedAlbumArtist);

					if (artists.TryAdd(artist))
					{
						itemsToAddInDatabase.Add(artist);
						collectionChangedNotifier.Add(artist);
					}
				}
			}

			// Albums are keyed by the artist to use together with the album name, so the same
			// album name under two artists gives two albums.
			var normalizedArtistToUse = file.NormalizedArtistToUse;
			if (file.NormalizedAlbum != null)
			{
				var identifier = IdentifierUtils.GetIdentifier(normalizedArtistToUse, file.NormalizedAlbum);
				if (!albums.TryGetValue(identifier, out var _))
				{
					var album = new Album(normalizedArtistToUse, file.NormalizedAlbum);

					if (albums.TryAdd(album))
					{
						itemsToAddInDatabase.Add(album);
						collectionChangedNotifier.Add(album);
					}
				}
			}
		}

		/// <summary>
		/// Categories are grouped by media type and artist to use. They are kept only in memory:
		/// none is queued for the database.
		/// </summary>
		private void OnProcessMaeFile(MediaFile file)
		{
			var normalizedArtistToUse = file.NormalizedArtistToUse;
			var mediaType = file.Target.MediaType ?? file.MediaType;
			if (!categories.TryGetValue(IdentifierUtils.GetIdentifier(mediaType, normalizedArtistToUse), out var _))
			{
				var category = new Category(mediaType, normalizedArtistToUse);

				if (categories.TryAdd(category))
				{
					collectionChangedNotifier.Add(category);
				}
			}
		}

		private void OnRemove(MediaFile file, bool removeFromDatabase)
		{
			OnRemove(mediaFiles, file, removeFromDatabase);
		}

		private void OnAdd(OtherFile file)
		{
			if (file.Collection == null || !collections.TryGetValue(file.Collection.Identifier, out _))
			{
				return;
			}

			OnAdd(otherFiles, file);
		}

		private void OnRemove(OtherFile file, bool removeFromDatabase)
		{
			OnRemove(otherFiles, file, removeFromDatabase);
		}

		/// <summary>
		/// The collection goes first and then every media and other file that belongs to it, each
		/// with the same database flag; ToList copies the matches before the dictionaries change.
		/// </summary>
		private void OnRemove(Collection collection, bool removeFromDatabase)
		{
			OnRemove(collections, collection, removeFromDatabase);

			mediaFiles.Where(f => Equals(f.Collection, collection)).ToList().ForEach(f => OnRemove(f, removeFromDatabase));
			otherFiles.Where(f => Equals(f.Collection, collection)).ToList().ForEach(f => OnRemove(f, removeFromDatabase));
		}

        /// <summary>
        /// Adds the stream and then each of its tracks, or merges them into entries that already
        /// exist.
        /// </summary>
        private void OnAdd(ACStreamStorage streamStorage)
        {
            OnAdd(acStreamStorages, streamStorage);
            streamStorage.Tracks.ForEach(t => OnAdd(acTrackStorages, t));
        }

		/// <summary>
		/// Returns true only when the entity was newly stored. An entity with a known identifier is
		/// merged into the stored one, so references held elsewhere to the stored object stay
		/// valid.
		/// </summary>
		private bool OnAdd<T>(DataDictionary<T> dataDictionary, T entity) where T : EntityBase
		{
			if (dataDictionary.TryGetValue(entity.Identifier, out var oldItem))
			{
				
				Update(oldItem, entity);
			}
			else
			{
				if (dataDictionary.TryAdd(entity))
				{
					itemsToAddInDatabase.Add(entity);
					collectionChangedNotifier.Add(entity);

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Removes by the entity's current identifier; the removed instance, which may differ from
		/// the given one, is queued for delete and notified.
		/// </summary>
		private bool OnRemove<T>(DataDictionary<T> dataDictionary, T entity, bool removeFromDatabase) where T : EntityBase
		{
			if (dataDictionary.TryRemove(entity.Identifier, out var removedEntity))
			{
				if (removeFromDatabase)
				{
					itemsToRemoveFromDatabase.Add(removedEntity);
				}

				collectionChangedNotifier.Remove(removedEntity);

				return true;
			}

			return false;
		}

		/// <summary>
		/// Merges a new entity into the stored one and queues the stored one for update.
		/// </summary>
		private void Update(EntityBase oldEntity, EntityBase newEntity)
		{
            if (oldEntity is ACStreamStorage oldStreamStorage &&
                newEntity is ACStreamStorage newStreamStorage)
            {
                Update(oldStreamStorage, newStreamStorage);
                return;
            }

			// For media files, only changes to the grouping or search fields (genre, artist to
			// use, album, pure title, media type, clip id or search plugin) are notified; other
			// merged changes are saved without a notification.
			var searchRelatedDataChanged = false;
			if (oldEntity is MediaFile oldMediaFile &&
				newEntity is MediaFile newMediaFile)
			{
				searchRelatedDataChanged =
					oldMediaFile.NormalizedGenre != newMediaFile.NormalizedGenre ||
					oldMediaFile.NormalizedArtistToUse != newMediaFile.NormalizedArtistToUse ||
					oldMediaFile.NormalizedAlbum != newMediaFile.NormalizedAlbum ||
					oldMediaFile.NormalizedPureTitle != newMediaFile.NormalizedPureTitle ||
					oldMediaFile.MediaType != newMediaFile.MediaType ||
					oldMediaFile.ClipUid != newMediaFile.ClipUid ||
					oldMediaFile.MusicSearch.PluginName != newMediaFile.MusicSearch.PluginName;
			}

			newEntity.MergeTo(oldEntity);
			itemsToUpdateInDatabase.Add(oldEntity);

			if (searchRelatedDataChanged)
			{
				collectionChangedNotifier.Update(oldEntity);
			}
		}

        /// <summary>
        /// Merges the track list first, which reports the tracks that are no longer present; those
        /// are removed from memory and the database. Every remaining track then goes through OnAdd,
        /// so a new track is inserted and one already stored is merged and queued for update.
        /// </summary>
        private void Update(ACStreamStorage oldStreamStorage, ACStreamStorage newStreamStorage)
        {
            newStreamStorage.MergeTracksTo(oldStreamStorage, out var removedTracks);
            newStreamStorage.MergeTo(oldStreamStorage);

            removedTracks.ForEach(t => OnRemove(acTrackStorages, t, true));
            oldStreamStorage.Tracks.ForEach(t => OnAdd(acTrackStorages, t));

            itemsToUpdateInDatabase.Add(oldStreamStorage);
        }

		/// <summary>
		/// Does nothing without enabled devices. The first call reads sessions and all group
		/// counts; each call resolves or creates the collection of each given device and counts its
		/// files.
		/// </summary>
		public async Task LoadBasicAsync(IEnumerable<Device> enabledDevices)
		{
			if (!enabledDevices.Any())
			{
				return;
			}

			await MoDb.AwaitInitialization();

			// Counts and sessions are read only once, when BasicInfo does not exist yet.
			var createBasicInfo = BasicInfo == null;
			if (createBasicInfo)
			{
				BasicInfo = new MoBasicInfo();
			}

			using (var modb = new MoDb())
			{
				if (createBasicInfo)
				{
					(await modb.Sessions.ToListAsync())
						.ForEach(s => { sessions.TryAdd(s); });

					BasicInfo.GenresCount = await modb.Genres.CountAsync();
					BasicInfo.ArtistsCount = await modb.Artists.CountAsync();
					BasicInfo.AlbumsCount = await modb.Albums.CountAsync();
					BasicInfo.SessionsCount = await modb.Sessions.CountAsync();

					BasicInfo.MediaFileInfoCount =
						(await modb.AutoripInfos.CountAsync())
						+ (await modb.FpCutInfos.CountAsync())
						+ (await modb.ConvertInfos.CountAsync())
						+ (await modb.ConvertQualityInfos.CountAsync())
						+ (await modb.MusicSearchInfos.CountAsync())
						+ (await modb.VideoInfos.CountAsync());

                    BasicInfo.ACStreamStoragesCount = await modb.ACStreamStorages.CountAsync();
                    BasicInfo.ACTrackStoragesCount = await modb.ACTrackStorages.CountAsync();

                }

				var collectionsList = new List<Collection>();
				foreach (var device in enabledDevices)
				{
					// Each device is linked to its stored collection or to a new one, and
					// device.Collection is set either way.
					var collection = await modb.Collections.FirstOrDefaultAsync(c => c.DeviceId == device.Id);
					if (collection != null)
					{
						collection.Device = device;
						collectionsList.Add(collection);
					}
					else
					{
						// A new collection goes through the queue, so the worker stores it and
						// queues its insert; the save at the end of this method writes it.
						collection = new Collection { Device = device };
						Add(collection);
					}

					device.Collection = collection;

					var fileCount = await modb.MediaFiles.CountAsync(f => f.Collection_Id == collection.Id);
					fileCount += await modb.OtherFiles.CountAsync(f => f.Collection_Id == collection.Id);

					BasicInfo.Collections[collection] = fileCount;
				}

				BasicInfo.LogInfo();

				// Stored collections are put into the dictionary directly, without a pending
				// insert, and announced in one notification.
				collectionsList.ForEach(c => collections.TryAdd(c));
				NotifyItemsAdded(collectionsList);

				// Waits until the worker has handled the queued collections and the save.
				await SaveChangesAsync();
			}
		}

		/// <summary>
		/// Loads groups and infos only on the first call, and then media and other files for the
		/// given devices. Devices must already have their Collection from LoadBasicAsync. A stop or
		/// an error raised while loading leaves the method before isLoaded is set and before
		/// CleanUp runs.
		/// </summary>
		public async Task LoadAsync(Device[] devices, ProgressCollection progress)
		{
			if (devices.Length == 0)
			{
				return;
			}

			// Identifier change messages are switched off while entities are filled in bulk and
			// switched back on when the load ends, also when it is stopped or fails.
			EntityBase.TrackIdentifierChanges = false;
			try
			{
				await MoDb.AwaitInitialization();

				// Once loaded, group loading is skipped, so its progress item gets weight 0 and
				// does not count.
				var loadGroupsProgress = progress.Add(new CounterProgressItem(BasicInfo.TotalGroupsCount) { Weight = isLoaded ? 0 : BasicInfo.TotalGroupsCount });
				var loadFilesProgress = progress.Add(new CounterProgressItem(BasicInfo.TotalFilesCount) { Weight = BasicInfo.TotalFilesCount });

				using (var modb = new MoDb())
				{
					modb.Collections.AttachRange(collections);

					var loadedItems = new List<EntityBase>();

					// Loads one table into a dictionary. Only entities whose identifier was new
					// are kept in loadedItems, so rows already in memory are not processed or
					// announced again.
					async Task<List<T>> LoadAsync<T>(DataDictionary<T> target, DbSimpleQuery<T> source, CounterProgressItem p) where T : EntityBase
					{
						await p.CheckStopOrPausedAsync();

						var itemsList = await source.ToListAsync(p.CancellationToken);
						p.Increment(itemsList.Count);

						loadedItems.AddRange(itemsList.Where(i => target.TryAdd(i)));

						return itemsList;
					}

					if (!isLoaded)
					{
						await LoadAsync(sessions, modb.Sessions, loadGroupsProgress);

						await LoadAsync(genres, modb.Genres, loadGroupsProgress);
						await LoadAsync(artists, modb.Artists, loadGroupsProgress);
						await LoadAsync(albums, modb.Albums, loadGroupsProgress);

						await LoadAsync(autoripInfos, modb.AutoripInfos, loadGroupsProgress);
						await LoadAsync(fpCutInfos, modb.FpCutInfos, loadGroupsProgress);
						await LoadAsync(convertInfos, modb.ConvertInfos, loadGroupsProgress);
						await LoadAsync(convertQualityInfos, modb.ConvertQualityInfos, loadGroupsProgress);
						await LoadAsync(musicSearchInfos, modb.MusicSearchInfos, loadGroupsProgress);
						await LoadAsync(videoInfos, modb.VideoInfos, loadGroupsProgress);

						// Join is lazy, so ToList forces the setter in the result selector to run
						// for every pair with the same MediaFileId.
						autoripInfos.Join(fpCutInfos, a => a.MediaFileId, f => f.MediaFileId, (a, f) => a.FpCutInfo = f).ToList();
						convertInfos.Join(convertQualityInfos, c => c.MediaFileId, q => q.MediaFileId, (c, q) => c.ConvertQuality = q).ToList();

					    await LoadAsync(acStreamStorages, modb.ACStreamStorages, loadGroupsProgress);
					    await LoadAsync(acTrackStorages, modb.ACTrackStorages, loadGroupsProgress);
					    // Tracks are attached to their stream by ACStreamStorageId; every stream
					    // scans all tracks.
					    foreach (var acStreamStorage in acStreamStorages)
					    {
					        var tracks = acTrackStorages.Where(t => t.ACStreamStorageId == acStreamStorage.Id).ToList();
					        tracks.ForEach(t => t.ACStreamStorage = acStreamStorage);
					        acStreamStorage.Tracks.AddRange(tracks);
					    }

					    // Runs after the loop, so the loader sees every stream with its tracks.
					    TormeraComponents.TormeraKernelBase.Features.getAudioCutter()?.LoadACStreams();
	                }

					// Files are loaded one device collection at a time; progress is checked after
					// each query.
					foreach (var collection in devices.Select(d => d.Collection))
					{
						var newMediaFiles = await modb.MediaFiles.WhereAsync(f => f.Collection_Id == collection.Id);
						await loadFilesProgress.CheckStopOrPausedAsync();

						newMediaFiles.ForEach(f => f.Collection = collection);
						// A session id that is unknown gives null through the indexer, not an
						// error.
						newMediaFiles.ForEach(f => f.Session = sessions[f.Session_Id]);
						loadFilesProgress.Increment(newMediaFiles.Count);

						loadedItems.AddRange(newMediaFiles.Where(mediaFiles.TryAdd));

						var newOtherFiles = await modb.OtherFiles.WhereAsync(f => f.Collection_Id == collection.Id);
						await loadFilesProgress.CheckStopOrPausedAsync();

						newOtherFiles.ForEach(f => f.Collection = collection);
						loadFilesProgress.Increment(newOtherFiles.Count);

						loadedItems.AddRange(newOtherFiles.Where(otherFiles.TryAdd));

						// Links the infos to the files of this collection; fingerprint cut and
						// convert quality infos reach their file through the joins above.
						LinkMediaFileInfos(collection, autoripInfos);
						LinkMediaFileInfos(collection, convertInfos);
						LinkMediaFileInfos(collection, musicSearchInfos);
						LinkMediaFileInfos(collection, videoInfos);
					}

					// Notifications made by the worker during this scope show whether processing
					// created new groups.
					using (collectionChangedNotifier.Start())
					{
						// The worker, the only thread that touches the pending database lists,
						// processes the loaded files; the wait lets it finish them.
						queue.Enqueue(new ActionItem(() =>
						{
							foreach (var file in loadedItems.OfType<MediaFile>())
							{
								OnProcessMediaFile(file);

								if (!file.IsSearchResult && file.QualityScore == 0)
								{
									file.QualityScore = QualityScoreHelper.ComputeQualityScore(file);
									itemsToUpdateInDatabase.Add(file);
								}
							}

							// An edit waiting for its save and a rescan under way end with the process that
							// ran them, so a loaded file loses their states; the next save stores that.
							const TemporaryStates ended = TemporaryStates.ToBeEdited | TemporaryStates.Rescanning;
							foreach (var file in loadedItems.OfType<FileBase>().Where(f => (f.TemporaryStates & ended) != 0))
							{
								file.TemporaryStates &= ~ended;
								itemsToUpdateInDatabase.Add(file);
							}
						}));
						await WaitAsync();

						// A non-empty notifier means entities were created or changed, so a save
						// is queued with this open MoDb and awaited before the using block
						// disposes it.
						if (!collectionChangedNotifier.IsEmpty)
						{
							SaveChangesInternal(modb);
							await WaitAsync();
						}
					}

					// Loaded entities are announced once, as one Add notification.
					NotifyItemsAdded(loadedItems);
				}

				loadGroupsProgress.Finish();
				loadFilesProgress.Finish();
			}
			finally
			{
				EntityBase.TrackIdentifierChanges = true;
			}

			// Loaded fires only once, after the first successful load; later loads only add files.
			if (!isLoaded)
			{
				isLoaded = true;
				loaded?.Invoke(this, EventArgs.Empty);
			}

			// Runs after every completed load and blocks until the removals it queues have been
			// applied.
			CleanUp();
		}

		/// <summary>
		/// Info dictionaries are looked up by the media file's Id; a file without an info is
		/// skipped.
		/// </summary>
		private void LinkMediaFileInfos<T>(Collection collection, DataDictionary<T> mediaFileInfos) where T : MediaFileInfo
		{
			foreach (var mediaFile in mediaFiles.Where(f => f.Collection == collection))
			{
				var fileInfo = mediaFileInfos[mediaFile.Id];
				if(fileInfo != null)
					fileInfo.MediaFile = mediaFile;
			}
		}

		/// <summary>
		/// Finds entries that must not stay after a load and removes them, from the database as
		/// well: duplicate files, files without a collection, infos without a file and temporary
		/// copy entries. It also clears the deletion mark of media files.
		/// </summary>
		private void CleanUp()
		{
			var toRemove = new List<EntityBase>();

			// duplicates

			var duplicates = AllFiles.GroupBy(f => f.Identifier).Where(g => g.Count() > 1);
			// The first of a duplicate group stays, a media file before an other file; the other
			// copies are removed.
			var result = duplicates.SelectMany(g => g.Skip(1)).ToList();
			toRemove.AddRange(result);

			// Only files can lack a collection here; AllEntities is filtered to FileBase.
			toRemove.AddRange(AllEntities.OfType<FileBase>().Where(i => i.Collection == null));
			toRemove.AddRange(AllEntities.OfType<MediaFileInfo>().Where(i => i.MediaFile == null));

			// Temporary copy entries are files marked as copied whose hash parses into an id below
			// zero.
			var tempFiles = mediaFiles.OfType<FileBase>().Concat(otherFiles)
				.Where(f => f.TemporaryStates.HasFlag(TemporaryStates.CopiedFileEntry) && CopyJob.TryParseHash(f.Hash, out var id, out var _) && id < 0)
				.ToList();
			toRemove.AddRange(tempFiles);

			// remove MarkedForDeletion state for files which are not to be deleted

			mediaFiles.Where(f => f.TemporaryStates.HasFlag(TemporaryStates.MarkedForDeletion)).ToList()
				.ForEach(f => f.TemporaryStates &= ~TemporaryStates.MarkedForDeletion);

			// The removal is queued only when something was found, and the call blocks until the
			// worker has applied it.
			if (toRemove.Count > 0)
			{
				Remove(toRemove, true);
				Wait();
			}
		}

		/// <summary>
		/// The whole list goes into one NotifyCollectionChangedEventArgs, so listeners get a single
		/// Add event.
		/// </summary>
		private void NotifyItemsAdded(IList newItems)
		{
			CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, newItems));
		}

		/// <summary>
		/// Polls every 10 ms until the first load has finished, then prints the time it waited to
		/// the console.
		/// </summary>
		internal async Task WaitForLoadAsync()
		{
			var sw = Stopwatch.StartNew();
			while (!isLoaded)
			{
				await Task.Delay(10);
			}
			Console.WriteLine("#### WaitForLoad: " + sw.ElapsedMilliseconds + " ms");
		}

		/// <summary>
		/// Completes when the worker reaches this item, that is after every item enqueued before it
		/// has run. The token cancels only the waiting; the item stays queued.
		/// </summary>
		public Task WaitAsync(CancellationToken cancellationToken = default)
		{
			var waitItem = new WaitItem();
			queue.Enqueue(waitItem);

			return waitItem.WaitAsync(cancellationToken);
		}

		/// <summary>
		/// Blocks the calling thread. Called from code that runs on the worker, such as an action
		/// or OnConsumed, it would never return, because the worker is the only consumer.
		/// </summary>
		public void Wait()
		{
			var waitItem = new WaitItem();
			queue.Enqueue(waitItem);
			waitItem.Wait();
		}

		/// <summary>
		/// Each call schedules its own save; several calls within the delay queue several saves,
		/// and saves that find nothing to write return at once.
		/// </summary>
		private void SaveWithDelay(int milliseconds = 1000)
		{
			DelayHelper.Delay(milliseconds, () => SaveChangesInternal());
		}

		public void SaveChanges()
		{
			SaveChangesInternal();
		}

		public void SaveChangesAndWait()
		{
			SaveChangesInternal();
			Wait();
		}

		/// <summary>
		/// The progress item's token cancels the wait, and the same item is passed to the save,
		/// whose progress checks can stop it.
		/// </summary>
		public Task SaveChangesAsync(ProgressItem progress = null)
		{
			SaveChangesInternal(null, progress);
			return WaitAsync(progress?.CancellationToken ?? CancellationToken.None);
		}

		/// <summary>
		/// Only enqueues; the save runs when the worker reaches it, after all earlier items.
		/// </summary>
		internal void SaveChangesInternal(MoDb modb = null, ProgressItem progress = null)
		{
			queue.Enqueue(new SaveItem(this, modb, progress));
		}

		/// <summary>
		/// Sends the entities to every registered MoData as a DataUpdate with SaveMode.Now and
		/// UpdateVms off, so each one saves them and blocks the sender until the save has run.
		/// </summary>
		public static void SaveChanges(params EntityBase[] entities)
		{
			Messenger.Default.Send(new DataUpdateMessage(entities) { UpdateVms = false, SaveToDataBase = DataUpdateMessage.SaveMode.Now }, MessengerTokens.DataUpdate);
		}

		/// <summary>
		/// Routes an identifier change to the dictionary of the entity's type; entities of any
		/// other type are ignored.
		/// </summary>
		private void OnIdentifierChanged(IdentifierChangedMessage message)
		{
			switch (message.Entity)
			{
				case Collection _: collections.ChangeIdentifier(message); break;
				case Genre _: genres.ChangeIdentifier(message); break;
				case Artist _: artists.ChangeIdentifier(message); break;
				case Album _: albums.ChangeIdentifier(message); break;
				case Category _: categories.ChangeIdentifier(message); break;

				case MediaFile _: mediaFiles.ChangeIdentifier(message); break;
				case OtherFile _: otherFiles.ChangeIdentifier(message); break;

				case Session _: sessions.ChangeIdentifier(message); break;

                case AutoripInfo _: autoripInfos.ChangeIdentifier(message); break;
                case FingerprintCutInfo _: fpCutInfos.ChangeIdentifier(message); break;
                case ConvertInfo _: convertInfos.ChangeIdentifier(message); break;
                case ConvertInfo.ConvertQualityInfo _: convertQualityInfos.ChangeIdentifier(message); break;
                case MusicSearchInfo _: musicSearchInfos.ChangeIdentifier(message); break;
                case VideoInfo _: videoInfos.ChangeIdentifier(message); break;

                case ACStreamStorage _: acStreamStorages.ChangeIdentifier(message); break;
                case ACTrackStorage _: acTrackStorages.ChangeIdentifier(message); break;
            }
		}
	}
}
