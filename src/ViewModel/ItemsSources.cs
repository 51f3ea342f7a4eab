/*
 * Sorts and groups media tracks for a details view. SortBaseVm holds the current sort description
 * and exposes comparers that are built once but read that description on every comparison, so a
 * new description changes their ordering without replacing them. GroupRichItem gathers MediaTrack
 * instances under one identifier and rebuilds its display data when its tracks change. The
 * factories map each track to an identifier and keep one cached group per identifier. A shared
 * sentinel object stands in for null identifiers, because dictionary keys cannot be null.
 */
using System.Collections;
using System.Collections.Generic;
using BelsaTra;
using BelsaTra.Utils;
using MediaManager;
using System.Linq;
using MediaManager.Model;
using MediaManager.Utils;
using System;
using System.Windows.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ManagedInterfaces;
using System.ComponentModel;
using GalaSoft.MvvmLight.CommandWpf;
using MediaManager.ItemDisplay;

namespace MediaManager.ViewModel
{
	public class SortBaseVm : BindableObject
	{
		public SortBaseVm()
		{
			#region Details view
			// These delegates call the CompareByMoColumn overloads, which read
			// detailsViewSortDescription at call time, so the comparers never need to be rebuilt.
			DetailsViewComparer = Comparer<FileVm>.Create(CompareByMoColumn);
			DetailsViewMediaFileComparer = Comparer<MediaFileVm>.Create(CompareByMoColumn);
			// Binds the MediaTrack overload, which adds the duplicates-count column before falling
			// back to the file comparison.
			DetailsViewRichComparer = Comparer<MediaTrack>.Create(CompareByMoColumn);
			#endregion

		}

		#region SortDescription

		/// <summary>
		/// Forces (non-defaut) sorting based on the given column
		/// </summary>
		public struct SortDescription
		{
			public SortDescription(bool isDescending, MoColumns moColumn)
			{
				IsDescending = isDescending;
				MoColumn = moColumn;
			}

			public bool IsDescending
			{
				get;
				set;
			}

			public MoColumns MoColumn
			{
				get;
				set;
			}
		}

		/// <summary>
		/// Setting this raises a change notification, but it does not re-sort anything itself; the
		/// new column and direction only apply on the next comparison.
		/// </summary>
		public SortDescription DetailsViewSortDescription
		{
			get { return detailsViewSortDescription; }
			set { SetAndNotify(ref detailsViewSortDescription, value); }
		}
		private SortDescription detailsViewSortDescription;
		#endregion

		#region Compare methods

		public Comparer<FileVm> DetailsViewComparer
		{
			get;
		}
		public Comparer<MediaFileVm> DetailsViewMediaFileComparer
		{
			get;
		}
		public Comparer<MediaTrack> DetailsViewRichComparer
		{
			get;
		}
		private int CompareByMoColumn(FileVm x, FileVm y)
		{
			// SortIndex goes straight to DefaultComparer without the orientation factor, so
			// IsDescending has no effect for this column.
			if (detailsViewSortDescription.MoColumn == MoColumns.SortIndex)
				return DefaultComparer.Compare(x, y);

			// A null x or y, or an entity that is not a MediaFile, leaves a null here; the
			// selectors below use ?. so CompareDefaultFirst receives null or the fallback value
			// instead of throwing.
			var xFile = x?.Entity;
			var yFile = y?.Entity;
			var xMediaFile = xFile as MediaFile;
			var yMediaFile = yFile as MediaFile;
			// Flips the sign of every column result: if Year compares x=1999 against y=2005 as -1,
			// descending turns it into 1, so 2005 sorts first.
			var orientationFactor = detailsViewSortDescription.IsDescending ? -1 : 1;

			switch (detailsViewSortDescription.MoColumn)
			{
				case MoColumns.Genre:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.NormalizedGenre);
				case MoColumns.Artist:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.NormalizedArtist);
				case MoColumns.AlbumArtist:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.NormalizedAlbumArtist);
				case MoColumns.Album:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.NormalizedAlbum);
				case MoColumns.Title:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.NormalizedPureTitle);
				case MoColumns.Subtitle:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.NormalizedTitleSuffix);
				case MoColumns.FileName:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xFile, yFile, e => e?.PathInfo.NameWithoutExtension);
				case MoColumns.TrackNumber:
					// A missing media file maps to 0, so it ties with a file whose track number is
					// 0.
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.TrackNumber ?? 0);
				case MoColumns.Year:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Year ?? 0);
				case MoColumns.CoverImage:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.PictureNames.FirstOrDefault());
				case MoColumns.Reviewed:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.IsReviewed ?? false);
				// Both title columns sort by normalized artist, not by title text.
				case MoColumns.SongFullTitle:
				case MoColumns.SongShortTitles:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.NormalizedArtist);
				case MoColumns.Actors:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Video.Actors);
				case MoColumns.Directors:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Video.Directors);
				case MoColumns.Producers:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Video.Producers);
				case MoColumns.Writers:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Video.Writers);
				case MoColumns.ProductionCompany:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Video.ProductionCompany);
				case MoColumns.Countries:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Video.Countries);
				case MoColumns.TvSeasonNumber:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Video.TvSeasonNumber ?? 0);
				case MoColumns.TvEpisodeNumber:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Video.TvEpisodeNumber ?? 0);
				case MoColumns.IsTaggingRequired:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Video.IsTaggingRequired ?? false);
				case MoColumns.Duration:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Duration ?? TimeSpan.Zero);
				case MoColumns.QualityScore:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.QualityScore ?? 0);
				case MoColumns.AddedTime:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xFile, yFile, e => e?.AddedTime);
				case MoColumns.Resolution:
					// The helper is passed as a method group, so it receives the MediaFile
					// directly and must cope with null itself.
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, ItemDisplayHelper.GetVideoResolution);
				case MoColumns.Bitrate:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Bitrate ?? 0);
				case MoColumns.FileSize:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xFile, yFile, e => e?.Size);
				case MoColumns.Path:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xFile, yFile, e => e?.NormalizedPath);
				case MoColumns.FileType:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xFile, yFile, e => e?.PathInfo.Extension);
				case MoColumns.InternetMediaSourceName:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.SourceName);
				case MoColumns.SongMatchPercentage:
					// Orders by device name first; only when those tie and both files are search
					// results is the plugin name used as the tiebreaker, with the same direction
					// factor.
					var lResult = orientationFactor * ComparerHelper.CompareDefaultFirst(xFile, yFile,	e => e?.Device.Name);
					if (lResult == 0 && xMediaFile?.IsSearchResult == true && yMediaFile?.IsSearchResult == true) {
						lResult = orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.MusicSearch.PluginName);
					}
					return lResult;

				case MoColumns.ShowName:
					return orientationFactor * ComparerHelper.CompareDefaultFirst(xMediaFile, yMediaFile, e => e?.Video.ShowName);
				// Any column not listed, such as DuplicatesCount reaching here from the MediaTrack
				// overload, falls back to DefaultComparer and ignores IsDescending.
				default:
					return DefaultComparer.Compare(x, y);
			}
		}

		/// <summary>
		/// For DuplicatesCount, counts decide first, e.g. 3 vs 1 gives 1 ascending or -1
		/// descending; a tie of 2 vs 2 drops through to the file comparison.
		/// </summary>
		private int CompareByMoColumn(MediaTrack x, MediaTrack y)
		{
			if (detailsViewSortDescription.MoColumn == MoColumns.DuplicatesCount) {
				var res = (detailsViewSortDescription.IsDescending ? -1 : 1) *
					ComparerHelper.CompareDefaultFirst(x, y, t => t?.DuplicatesInfo.DuplicatesCount ?? 0);
				if (res != 0)
					return res;
			}
			return CompareByMoColumn(x?.MediaFile, y?.MediaFile);
		}
		#endregion

		#region Default comparer

		/// <summary>
		/// The file-name comparer is the starting default; it is used for SortIndex, unlisted
		/// columns and ties broken in the MediaTrack overload.
		/// </summary>
		public IComparer<FileVm> DefaultComparer
		{
			get;
			set;
		} = FileVm.FileNameComparer;

		/// <summary>
		/// Write-only: the given comparer is wrapped so it can serve as DefaultComparer, and any
		/// FileVm that is not a MediaFileVm reaches it as null.
		/// </summary>
		public IComparer<MediaFileVm> DefaultMediaFileComparer
		{
			set
			{
				DefaultComparer = Comparer<FileVm>
					.Create((x, y) => value.Compare(x as MediaFileVm, y as MediaFileVm));
			}
		}
		#endregion
	}

	#region GroupRichItem

	/// <summary>
	/// Identifier is fixed at construction and is the key the factories use to find and remove this
	/// group.
	/// </summary>
	public class GroupRichItem : BindableObject, IRichViewItem, ICustomItemDisplayDataProvider, IFilesProvider
	{
		public GroupRichItem(object identifier)
		{
			Identifier = identifier;
		}

		public object Identifier { get; }
		/// <summary>
		/// Mutate only through the methods below so the display data stays in step with the track
		/// list.
		/// </summary>
		public SortedList<MediaTrack> Tracks { get; } = new SortedList<MediaTrack>();

		/// <summary>Captures the state of the CollectionViewGroup.ItemCount</summary>
		private int previousGroupCount = -1;
		/// <summary>
		/// Stays -1 until a count is stored.
		/// </summary>
		public int PreviousGroupCount
		{
			get
			{
				return previousGroupCount;
			}
			set
			{
				SetAndNotify(ref previousGroupCount, value);
			}
		}
		#region Tracks

		internal void AddTracks(IEnumerable<MediaTrack> tracks)
		{
			Tracks.AddRange(tracks);
			UpdateItemDisplay();
		}

		internal void RemoveTracks(IEnumerable<MediaTrack> tracks)
		{
			Tracks.RemoveRange(tracks);
			UpdateItemDisplay();
		}

		internal int RemoveTrack(MediaTrack track)
		{
			// The int from SortedList.Remove is passed back to the caller unchanged.
			var result = Tracks.Remove(track);
			UpdateItemDisplay();
			return result;
		}

		internal void SetTracks(IEnumerable<MediaTrack> tracks)
		{
			Tracks.SetAll(tracks);
			UpdateItemDisplay();
		}
		#endregion

		#region Sub items VMs

		/// <summary>
		/// Created lazily on first read; UpdateItemDisplay rebuilds it only once it exists, so
		/// groups that are never displayed never build display data.
		/// </summary>
		public MoItemDisplayData ItemDisplayData => itemDisplayData ?? (itemDisplayData = ItemDisplayFactory.New(this));
		private MoItemDisplayData itemDisplayData;
		private void UpdateItemDisplay()
		{
			if (itemDisplayData != null)
				itemDisplayData = ItemDisplayFactory.New(this);
		}
		IEnumerable<FileVm> IFilesProvider.Files => Tracks.Select(t => t.MediaFile).NotNull();
		TormeraItems.ItemDisplayData TormeraItems.IItemDisplayDataProvider.getDisplayItem() => ItemDisplayData;
		#endregion
	}
	#endregion

	#region Concrete group items

	/// <summary>
	/// Null identifier; the factories key it under the shared sentinel.
	/// </summary>
	public class NullGroupRichItem : GroupRichItem
	{
		public NullGroupRichItem() : base(null) { }
	}

	public class ArtistGroupRichItem : GroupRichItem
	{
		public ArtistGroupRichItem(ArtistVm artist) : base(artist) { }
		public ArtistVm Artist => Identifier as ArtistVm;
	}

	public class AlbumGroupRichItem : GroupRichItem
	{
		public AlbumGroupRichItem(AlbumVm album) : base(album) { }
		public ArtistVm Artist => Album?.Artist;
		public AlbumVm Album => Identifier as AlbumVm;
	}

	/// <summary>
	/// Like NullGroupRichItem and UnknownGroupRichItem, this group has a null identifier, so
	/// removing it from a cache targets the sentinel key.
	/// </summary>
	public class SourceGroupRichItem : GroupRichItem
	{
		public SourceGroupRichItem() : base(null) { }
	}

	public class UnknownGroupRichItem : GroupRichItem
	{
		public UnknownGroupRichItem() : base(null) { }
	}

	#region Concrete group factories

	/// <summary>
	/// Each instance owns its own cache; subclasses define how a track maps to an identifier and
	/// how a group is built for it.
	/// </summary>
	abstract class GroupRichItemFactory
	{
		private readonly Dictionary<object,GroupRichItem> groupsCache = new Dictionary<object, GroupRichItem>();

		/// <summary>
		/// Static and compared by reference, so every null identifier across all factories maps to
		/// this single key.
		/// </summary>
		private static readonly object nullGroupIdentifier = new object();

		public event EventHandler<GroupRichItem> GroupItemCreated;
		internal abstract object GetIdentifier(MediaTrack track);
		internal abstract GroupRichItem OnCreateGroup(MediaTrack track);

		/// <summary>
		/// Lookup only: returns null on a miss and never creates a group or raises
		/// GroupItemCreated.
		/// </summary>
		public GroupRichItem GetExistingGroup(MediaTrack track)
		{
			var ident = GetIdentifier(track) ?? nullGroupIdentifier;
			GroupRichItem existingGroup;
			return groupsCache.TryGetValue(ident, out existingGroup) ? existingGroup : null;
		}

		/// <summary>
		/// On a miss the group is created, which raises GroupItemCreated, and then stored, so a
		/// second track with the same identifier gets the same instance with no new event.
		/// </summary>
		public GroupRichItem GetAndCacheGroup(MediaTrack track)
		{
			var ident = GetIdentifier(track) ?? nullGroupIdentifier;
			GroupRichItem group;
			if (!groupsCache.TryGetValue(ident, out group))
				groupsCache[ident] = group = CreateGroup(track);
			return group;
		}

		/// <summary>
		/// Removal uses the group's Identifier, so it only hits the right entry when that equals
		/// what GetIdentifier returned for the group's tracks.
		/// </summary>
		public void RemoveGroupFromCache(GroupRichItem groupRichItem)
		{
			groupsCache.Remove(groupRichItem.Identifier ?? nullGroupIdentifier);
		}

		/// <summary>
		/// Drops every cached group without raising any event; groups already handed out keep
		/// working but will not be returned again.
		/// </summary>
		public void Clear()
		{
			groupsCache.Clear();
		}

		#region Seperated

		/// <summary>
		/// Does not cache: calling this directly raises the event but leaves the new group out of
		/// groupsCache.
		/// </summary>
		internal GroupRichItem CreateGroup(MediaTrack track)
		{
			var groupRichItem = OnCreateGroup(track);
			GroupItemCreated?.Invoke(this, groupRichItem);
			return groupRichItem;
		}
		#endregion
	}

	/// <summary>
	/// Every track maps to the sentinel, so this factory yields one group holding all tracks.
	/// </summary>
	class NullGroupRichItemFactory : GroupRichItemFactory
	{
		internal override object GetIdentifier(MediaTrack track)
		{
			return null;
		}

		internal override GroupRichItem OnCreateGroup(MediaTrack track)
		{
			return new NullGroupRichItem();
		}
	}

	class ArtistGroupRichItemFactory : GroupRichItemFactory
	{
		internal override object GetIdentifier(MediaTrack track)
		{
			// This must match the identifier passed to the group in OnCreateGroup, so that
			// RemoveGroupFromCache finds the same key.
			return track.MediaFile?.ArtistToUse;
		}

		internal override GroupRichItem OnCreateGroup(MediaTrack track)
		{
			// A null ArtistToUse gives a group with a null identifier, cached under the sentinel
			// key.
			return new ArtistGroupRichItem(track.MediaFile?.ArtistToUse);
		}
	}

	class AlbumGroupRichItemFactory : GroupRichItemFactory
	{
		internal override object GetIdentifier(MediaTrack track)
		{
			// This must match the album given to the group in OnCreateGroup for removal by Identifier
			// to work.
			return track.MediaFile?.Album;
		}

		internal override GroupRichItem OnCreateGroup(MediaTrack track)
		{
			return new AlbumGroupRichItem(track.MediaFile?.Album);
		}
	}
	#endregion
	#endregion
}
