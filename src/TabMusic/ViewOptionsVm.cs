/*
 * Exposes the music tab's view settings for binding. Column visibility, left-column layout, combo
 * box modes and display type are kept in the inherited config object, while the two row heights
 * are cached in fields and saved to MediaManagerConfig.Instance. Each setter acts only when the
 * value changes, then raises notifications for that property and any property computed from it.
 * Changing the display type also switches the selected tab of the music search business logic.
 */
using MediaManager.ViewModel;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using ManagedConfig;
using SearchMusic;
using Wishlist;

namespace MediaManager.TabMusic
{
	public class ViewOptionsVm : ViewOptionsBaseVm
	{
		/// <summary>
		/// Row heights are read once, when the object is built, so later changes to the global
		/// config are not seen here.
		/// </summary>
		private string topRowHeight = MediaManagerConfig.Instance.TopRowHeight;
		private string bottomRowHeight = MediaManagerConfig.Instance.BottomRowHeight;

		public ViewOptionsVm()
		{
			// Both commands go through the property setters, so they get the same change checks
			// and side effects.
			ChangeViewDisplayTypeCommand = new RelayCommand<ViewDisplayTypes>(t => ViewDisplayType = t);
			ShowGenreColumnCommand = new RelayCommand(() => ShowGenres = true);
		}

		/// <summary>
		/// show one of Genre/Artist/Album colums
		/// </summary>
		public bool ShowGenres
		{
			get { return config.ShowGenres; }
			set
			{
				if (ShowGenres != value)
				{
					config.ShowGenres = value;
					Notify(nameof(ShowGenres));
					AssureOneColumnVisible(true);
				}
			}
		}

		/// <summary>
		/// show one of Genre/Artist/Album colums
		/// </summary>
		public bool ShowArtists
		{
			get { return config.ShowArtists; }
			set
			{
				if (ShowArtists != value)
				{
					config.ShowArtists = value;
					Notify(nameof(ShowArtists));
					AssureOneColumnVisible(false);
				}
			}
		}

		/// <summary>
		/// show one of Genre/Artist/Album colums
		/// </summary>
		public bool ShowAlbums
		{
			get { return config.ShowAlbums; }
			set
			{
				if (ShowAlbums != value)
				{
					config.ShowAlbums = value;
					Notify(nameof(ShowAlbums));
					AssureOneColumnVisible(true);
				}
			}
		}

		/// <summary>
		/// Runs after a column toggle and turns one column back on if all three are now hidden.
		/// Hiding artists passes false, so genres come back; hiding genres or albums brings artists
		/// back. Example: with albums and artists hidden, the user hides genres, so ShowArtists
		/// becomes true, and its own setter's check then finds a visible column and stops.
		/// </summary>
		private void AssureOneColumnVisible(bool showArtistsColumn = true)
		{
			if (!ShowGenres && !ShowArtists && !ShowAlbums)
			{
				if (showArtistsColumn)
					ShowArtists = true;
				else
					ShowGenres = true;
			}
		}

		/// <summary>
		/// changes positions of all left columns 
		/// </summary>
		public LeftColumnsModes LeftColumnsMode
		{
			get { return config.LeftColumnsMode; }
			set
			{
				if (LeftColumnsMode != value)
				{
					config.LeftColumnsMode = value;
					Notify(nameof(LeftColumnsMode));
					// The three layout flags are computed from LeftColumnsMode, so they are
					// notified here rather than stored.
					Notify(nameof(IsHorizontalLayout));
					Notify(nameof(IsVerticalLayout));
					Notify(nameof(IsVabVisible));
				}
			}
		}

		public bool IsHorizontalLayout
		{
			get { return LeftColumnsMode == LeftColumnsModes.HorizontalLayout; }
		}

		public bool IsVerticalLayout
		{
			get { return LeftColumnsMode == LeftColumnsModes.VerticalLayout; }
		}

		public bool IsVabVisible
		{
			get { return LeftColumnsMode == LeftColumnsModes.VabVisible; }
		}

		/// <summary>
		/// genre Combo box mode
		/// </summary>
		public GenreDisplayModes GenreDisplayMode
		{
			get { return config.GenreDisplayMode; }
			set
			{
				if (GenreDisplayMode != value)
				{
					config.GenreDisplayMode = value;
					Notify(nameof(GenreDisplayMode));
				}
			}
		}

		/// <summary>
		/// artist combo box mode
		/// </summary>
		public ArtistDisplayModes ArtistDisplayMode
		{
			get { return config.ArtistDisplayMode; }
			set
			{
				if (ArtistDisplayMode != value)
				{
					config.ArtistDisplayMode = value;
					Notify(nameof(ArtistDisplayMode));
				}
			}
		}

		/// <summary>
		/// album combo box mode
		/// </summary>
		public AlbumDisplayModes AlbumDisplayMode
		{
			get { return config.AlbumDisplayMode; }
			set
			{
				if (AlbumDisplayMode != value)
				{
					config.AlbumDisplayMode = value;
					Notify(nameof(AlbumDisplayMode));
				}
			}
		}

		public ViewDisplayTypes ViewDisplayType
		{
			get { return config.ViewDisplayType; }
			set
			{
				if (ViewDisplayType != value)
				{
					// Keeps the search panel in step: Music, Artists and Files select the DirTree,
					// Artist and Track tabs, and any other type leaves the tab as it is. The tab
					// is switched before the config value is stored.
					if (value == ViewDisplayTypes.Music) (WishesAndSearchBusinessLogicBase.Instance as SearchMusicBusinessLogic).DataModel.SelectedTab = SearchTabType.DirTree;
					if (value == ViewDisplayTypes.Artists) (WishesAndSearchBusinessLogicBase.Instance as SearchMusicBusinessLogic).DataModel.SelectedTab = SearchTabType.Artist;
					if (value == ViewDisplayTypes.Files) (WishesAndSearchBusinessLogicBase.Instance as SearchMusicBusinessLogic).DataModel.SelectedTab = SearchTabType.Track;
					config.ViewDisplayType = value;
					Notify(nameof(ViewDisplayType));
					Notify(nameof(IsDetailsView));
				}
			}
		}

		public override bool IsDetailsView
		{
			get { return ViewDisplayType == ViewDisplayTypes.Details; }
			// Setting false is ignored; the details view is left only by choosing another display
			// type.
			set { if (value) ViewDisplayType = ViewDisplayTypes.Details; }
		}

		public string TopRowHeight
		{
			get { return topRowHeight; }
			set
			{
				// The global config is written only when SetAndNotify reports a change.
				if (SetAndNotify(ref topRowHeight, value))
					MediaManagerConfig.Instance.TopRowHeight = topRowHeight;
			}
		}

		public string BottomRowHeight
		{
			get { return bottomRowHeight; }
			set
			{
				if (SetAndNotify(ref bottomRowHeight, value))
					MediaManagerConfig.Instance.BottomRowHeight = bottomRowHeight;
			}
		}

		public ICommand ChangeViewDisplayTypeCommand { get; }

		public ICommand ShowGenreColumnCommand { get; }
	}
}
