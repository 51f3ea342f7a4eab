/*
 * Drives PlaylistsTabBusinessLogic against an MoData store that each test fills itself. Start
 * builds the tab and mini player, waits until both show the stored files, then creates and
 * initializes the logic. Calling Start again acts as a restart, so every later check of its lists
 * reads what the first logic stored. The helpers add files and wait for the store, look up user
 * playlists by name, read the login manager's account-changed handlers by reflection, and wait for
 * a playlist's titles before asserting them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.Data;
using MediaManager.DeviceConfig;
using MediaManager.Model;
using MediaManager.SpecializedCollections;
using MediaManager.TabPlaylists;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.ViewModel;
using TormeraComponents.TormeraAccess;
using Xunit;

namespace MediaManager.Tests.TabPlaylists
{
	/// <summary>
	/// The playlists tab joined the way the module joins it: the tab and the mini player are
	/// initialized, then their business logic loads the stored playlists. A restart is a new tab,
	/// mini player and business logic on the same data folder. (Playlist view models name the
	/// business logic of MoManager.Instance, so that instance is created, but not initialized.)
	/// The host's change of account is raised on the host's login manager for the handlers that
	/// the started business logic subscribed.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class PlaylistsTests : DataFolderTestBase
	{
		private readonly MoData data = new MoData();
		private readonly DataVm dataVm;
		/// <summary>
		/// Files made by NewFile without a collection join this one, so they belong to a device.
		/// </summary>
		private readonly Collection collection = new Collection { Device = new Device { Id = "playlistsTest", MbsId = "dev1", Name = "PC" } };

		public PlaylistsTests()
		{
			dataVm = new DataVm(data, new DeviceConfigVm());
			// The collection must be in the store before any of its files are added.
			data.Add(collection);
		}

		private async Task<PlaylistsTabBusinessLogic> Start()
		{
			var tab = new PlaylistsTabVm(dataVm, new DeviceConfigVm());
			var miniPlayer = new MiniPlayerVm(dataVm, new DeviceConfigVm());
			tab.Initialize();
			miniPlayer.Initialize();

			// The playlists are loaded once the tabs have taken the files that are there already.
			var files = dataVm.AllFiles.OfType<MediaFileVm>().Count(f => !f.Entity.TemporaryStates.HasFlag(TemporaryStates.RecordingInProgress));
			await MoTestDevice.WaitUntil(() => tab.MediaFilesView.Count() == files && miniPlayer.MediaFilesView.Count() == files);
			var logic = new PlaylistsTabBusinessLogic(tab, miniPlayer);
			logic.Initialize();
			return logic;
		}

		/// <summary>
		/// addedMinute offsets AddedTime from a fixed base, so time order follows it; for example,
		/// minutes 1, 2 and 3 make the third file the newest.
		/// </summary>
		private MediaFile NewFile(int id, string artist, string title, SourceType source = SourceType.Unknown, int addedMinute = 0, Collection of = null)
		{
			return new MediaFile
			{
				Id = id,
				Collection = of ?? collection,
				Path = $@"C:\Music\{id}.mp3",
				Artist = artist,
				PureTitle = title,
				MediaType = MediaTypes.MusicMp3Cbr,
				SourceType = source,
				AddedTime = new DateTime(2020, 1, 1).AddMinutes(addedMinute),
			};
		}

		private void Add(params MediaFile[] files)
		{
			// Wait returns after the store has taken the files, so later steps see them.
			data.Add(files);
			data.Wait();
		}

		private static UserPlaylist User(PlaylistsTabBusinessLogic logic, string name)
		{
			// Single throws when no playlist or more than one has the name, and the cast throws
			// for a playlist that is not a UserPlaylist.
			return (UserPlaylist)logic.Vm.UserPlaylists.Single(p => p.Name == name).Playlist;
		}

		private static Delegate[] AccountChangedHandlers()
		{
			// Reads the event's private field on the login manager's instance; with no subscriber
			// it is null, which gives an empty array.
			var field = typeof(TormeraLoginManager).GetField(nameof(TormeraLoginManager.TormeraAccountChanged), BindingFlags.Instance | BindingFlags.NonPublic);
			return ((Delegate)field.GetValue(TormeraLoginManager.Instance))?.GetInvocationList() ?? new Delegate[0];
		}

		private static string[] Titles(PlaylistVm playlist)
		{
			// A track whose entry has no file gives a null title.
			return playlist.MediaTracks.Select(t => t.MediaFile?.Entity.PureTitle).ToArray();
		}

		private static async Task AssertTitles(string[] expected, PlaylistVm playlist)
		{
			// Waiting first lets background updates settle; the Assert then reports the actual
			// titles if the wait gave up.
			await MoTestDevice.WaitUntil(() => Titles(playlist).SequenceEqual(expected));
			Assert.Equal(expected, Titles(playlist));
		}

		[Fact]
		public async Task APlaylistOfPcFilesIsKeptAcrossARestart()
		{
			// The PC device as the device manager makes it at the start on a new data folder.
			var manager = MoManager.Instance.DeviceManager;
			// Initialize is needed before PcDevice is used.
			manager.Initialize();
			var pc = new Collection { Device = manager.PcDevice };
			try
			{
				data.Add(pc);
				var files = new[] { "Waterloo", "Help", "Badge" }.Select((title, i) => NewFile(i + 1, "Abba", title, of: pc)).ToArray();
				Add(files);
				var logic = await Start();

				var road = logic.CreateNewPlaylist("Road");
				logic.AddToPlaylist(road, files);

				// A second Start on the same data folder must read the list back from the store.
				var again = await Start();
				var loaded = again.Vm.UserPlaylists.Single();
				Assert.Equal("Road", loaded.Name);
				Assert.Equal(road.Uid, loaded.Playlist.Uid);
				await AssertTitles(new[] { "Waterloo", "Help", "Badge" }, loaded);
				// The mini player of the restarted logic lists the same playlist.
				Assert.Contains(again.MiniPlayerVm.UserPlaylists, p => p.Playlist.Uid == road.Uid);
			}
			finally
			{
				// The PC device is removed locally even when an assertion fails.
				manager.RemoveDevicesLocally(pc.Device);
			}
		}

		[Fact]
		public async Task NewTracksGoOnTopOrAtTheBottomOrNextToAnAnchorAndTheStoreKeepsTheirOrder()
		{
			var a = NewFile(1, "Abba", "Waterloo");
			var b = NewFile(2, "Beatles", "Help");
			var c = NewFile(3, "Cream", "Badge");
			var d = NewFile(4, "Doors", "Touch");
			// This file has no collection.
			var noDevice = new MediaFile { Id = 5, Path = @"C:\x.mp3", PureTitle = "Nowhere", MediaType = MediaTypes.MusicMp3Cbr };
			Add(a, b, c, d);
			var logic = await Start();
			var list = logic.CreateNewPlaylist("List");

			logic.AddToPlaylist(list, new[] { a });
			// New tracks go on top, so Help lands above Waterloo; the file without a collection
			// never shows in the list.
			logic.AddToPlaylist(list, new[] { b, noDevice });
			list.AppendToBottom = true;
			logic.AddToPlaylist(list, new[] { c });
			// Badge went to the bottom; Touch is then placed next to the first entry, which gives
			// Help, Touch, Waterloo, Badge.
			logic.InsertIntoPlaylist(list, new[] { d }, list.Entries[0], false);

			var expected = new[] { "Help", "Touch", "Waterloo", "Badge" };
			await AssertTitles(expected, logic.Vm.UserPlaylists.Single());
			// The restarted logic reads the same order from the store.
			await AssertTitles(expected, (await Start()).Vm.UserPlaylists.Single());
		}

		[Fact]
		public async Task RemovedTracksStayRemovedAfterARestart()
		{
			var a = NewFile(1, "Abba", "Waterloo");
			var b = NewFile(2, "Beatles", "Help");
			Add(a, b);
			var logic = await Start();
			logic.AddToPlaylist(logic.CreateNewPlaylist("List"), new[] { a, b });

			var again = await Start();
			var loaded = again.Vm.UserPlaylists.Single();
			await AssertTitles(new[] { "Waterloo", "Help" }, loaded);
			// Removes only the tracks of Waterloo from the list loaded after the restart.
			again.RemoveFromPlaylist((UserPlaylist)loaded.Playlist, loaded.MediaTracks.Where(t => t.MediaFile.Entity == a).ToList());

			await AssertTitles(new[] { "Help" }, loaded);
			// The removal was stored, so a further restart still shows only Help.
			await AssertTitles(new[] { "Help" }, (await Start()).Vm.UserPlaylists.Single());
		}

		[Fact]
		public async Task MovedPlaylistsTakeTheAnchorsPlaceAndKeepItAfterARestart()
		{
			var logic = await Start();
			foreach (var name in new[] { "A", "B", "C", "D" })
				logic.CreateNewPlaylist(name);

			// A after C, then D and B (in their order) before A.
			logic.MovePlaylists(new[] { User(logic, "A") }, User(logic, "C"), false);
			Assert.Equal(new[] { "B", "C", "A", "D" }, logic.Vm.UserPlaylists.Select(p => p.Name).ToArray());
			logic.MovePlaylists(new[] { User(logic, "D"), User(logic, "B") }, User(logic, "A"), true);
			Assert.Equal(new[] { "C", "B", "D", "A" }, logic.Vm.UserPlaylists.Select(p => p.Name).ToArray());

			// An anchor that is no longer a playlist of the tab moves nothing.
			var gone = User(logic, "C");
			// The deleted playlist then serves as the anchor of a move.
			logic.DeletePlaylist(gone);
			logic.MovePlaylists(new[] { User(logic, "A") }, gone, true);

			// B, D, A shows both that the deletion was stored and that the move with the deleted
			// anchor changed nothing.
			Assert.Equal(new[] { "B", "D", "A" }, (await Start()).Vm.UserPlaylists.Select(p => p.Name).ToArray());
		}

		[Fact]
		public async Task AUserPlaylistIsSortedByTheChosenFieldAndKeepsTheChoice()
		{
			var a = NewFile(1, "Beatles", "Help", addedMinute: 3);
			var b = NewFile(2, "Abba", "Waterloo", addedMinute: 1);
			var c = NewFile(3, "Cream", "Badge", addedMinute: 2);
			Add(a, b, c);
			var logic = await Start();
			// Files added in one call keep their given order, which gives Help, Waterloo, Badge.
			logic.AddToPlaylist(logic.CreateNewPlaylist("List"), new[] { a, b, c });
			var list = logic.Vm.UserPlaylists.Single();

			await AssertTitles(new[] { "Help", "Waterloo", "Badge" }, list);
			// Track sorts by title, and Artist by artist: Abba, Beatles, Cream. TimeAsc follows
			// AddedTime minutes 1, 2, 3 (Waterloo, Badge, Help), and TimeDesc reverses that order.
			list.Sort.CurrentSort = TrackSort.Track;
			await AssertTitles(new[] { "Badge", "Help", "Waterloo" }, list);
			list.Sort.CurrentSort = TrackSort.Artist;
			await AssertTitles(new[] { "Waterloo", "Help", "Badge" }, list);
			list.Sort.CurrentSort = TrackSort.TimeAsc;
			await AssertTitles(new[] { "Waterloo", "Badge", "Help" }, list);
			list.Sort.CurrentSort = TrackSort.TimeDesc;
			await AssertTitles(new[] { "Help", "Badge", "Waterloo" }, list);

			var loaded = (await Start()).Vm.UserPlaylists.Single();
			// The chosen sort is stored with the playlist and applied again after a restart.
			Assert.Equal(TrackSort.TimeDesc, loaded.Sort.CurrentSort);
			await AssertTitles(new[] { "Help", "Badge", "Waterloo" }, loaded);
		}

		[Fact]
		public async Task SmartPlaylistsHoldTheNewestRecordedFilesUpToTheirLimit()
		{
			// There are 101 recorded files, each with its index as its added minute, so files[0]
			// is the oldest.
			var files = Enumerable.Range(1, 101).Select(i => NewFile(i, "Artist", "Song " + i, SourceType.Mp3File, i)).ToList();
			var notRecorded = NewFile(200, "Artist", "Bought", SourceType.Unknown, 500);
			var recording = NewFile(201, "Artist", "Recording", SourceType.Mp3File, 501);
			// The two newest files are excluded: one is not recorded and the other is still being
			// recorded.
			recording.TemporaryStates = TemporaryStates.RecordingInProgress;
			var logic = await Start();

			// The files come from the store after the tabs were built.
			Add(files.Concat(new[] { notRecorded, recording }).ToArray());

			var top100 = logic.Vm.AllPlaylists.Single(p => p.Playlist is SmartPlaylist s && s.Limit == 100);
			var top1000 = logic.Vm.AllPlaylists.Single(p => p.Playlist is SmartPlaylist s && s.Limit == 1000);
			await MoTestDevice.WaitUntil(() => top1000.MediaTracks.Count() == 101);
			Assert.Equal(101, top1000.MediaTracks.Count());
			// The list with a limit of 100 drops only the oldest file; the list with a limit of
			// 1000 holds all 101.
			Assert.Equal(100, top100.MediaTracks.Count());
			Assert.DoesNotContain(top100.MediaTracks, t => t.MediaFile.Entity == files[0]);
		}

		[Fact]
		public async Task TheTextFilterMatchesArtistOrTitleAndHidesEntriesWithoutAFile()
		{
			var a = NewFile(1, "ABBA", "Waterloo");
			var b = NewFile(2, "Beatles", "Help");
			var gone = NewFile(3, "Abba", "SOS");
			Add(a, b, gone);
			var logic = await Start();
			logic.AddToPlaylist(logic.CreateNewPlaylist("List"), new[] { a, b, gone });
			// Removing the file keeps its entry, which shows as a track without a file, so the
			// list still counts three.
			data.Remove(gone, false);
			data.Wait();
			var list = logic.Vm.UserPlaylists.Single();
			await MoTestDevice.WaitUntil(() => list.MediaTracks.Count() == 3);
			Assert.Equal(3, list.MediaTracks.Count());

			// The padded lower-case text matches the artist ABBA. The SOS entry also has artist
			// Abba, yet it is hidden because it has no file.
			logic.Vm.Filter.Text = " abba";
			await AssertTitles(new[] { "Waterloo" }, list);

			logic.Vm.Filter.Text = "HELP";
			await AssertTitles(new[] { "Help" }, list);

			logic.Vm.Filter.IsVisible = true;
			// Hiding the filter clears it, and the entry without a file shows again.
			logic.Vm.Filter.IsVisible = false;
			Assert.Equal(3, list.MediaTracks.Count());
		}

		[Fact]
		public async Task AChangeOfAccountLoadsTheStoredPlaylistsAgainAndDropsEntriesWhoseFileAndDeviceAreGone()
		{
			var a = NewFile(1, "Abba", "Waterloo");
			var gone = NewFile(2, "Abba", "SOS");
			Add(a, gone);
			var before = AccountChangedHandlers();
			var logic = await Start();
			// Only the handlers that this Start subscribed are kept, so invoking them below
			// touches no other logic.
			var handlers = AccountChangedHandlers().Except(before).ToList();
			logic.AddToPlaylist(logic.CreateNewPlaylist("List"), new[] { a, gone });
			data.Remove(gone, false);
			data.Wait();

			// Another writer of the same store adds a playlist that the account change brings in.
			(await Start()).CreateNewPlaylist("Other");
			// Invokes each handler with true, as the host does on a change of account.
			handlers.ForEach(h => h.DynamicInvoke(true));

			Assert.Equal(new[] { "List", "Other" }, logic.Vm.UserPlaylists.Select(p => p.Name).ToArray());
			// After the reload the list keeps Waterloo and no longer has the SOS entry, whose file
			// was removed; the next restart reads the same.
			await AssertTitles(new[] { "Waterloo" }, logic.Vm.UserPlaylists.First());
			await AssertTitles(new[] { "Waterloo" }, (await Start()).Vm.UserPlaylists.First());
		}

		[Fact]
		public async Task RenamedAndClonedPlaylistsAreStoredAndAnUnreadableStoreGivesNone()
		{
			var a = NewFile(1, "Abba", "Waterloo");
			var b = NewFile(2, "Beatles", "Help");
			Add(a, b);
			var logic = await Start();
			logic.AddToPlaylist(logic.CreateNewPlaylist("List"), new[] { a, b });
			var wrapper = logic.Vm.AllWrappers.First(w => w.PlaylistVm.IsUserPlaylist);
			await AssertTitles(new[] { "Waterloo", "Help" }, wrapper.PlaylistVm);

			// The screen answers the request for a name.
			Messenger.Default.Register<NameMessage>(this, m => m.Execute("Road"));
			logic.Vm.Commands.Rename.Execute(wrapper);
			Messenger.Default.Unregister<NameMessage>(this);
			logic.Vm.Commands.Clone.Execute(wrapper);

			var again = await Start();
			Assert.Equal(2, again.Vm.UserPlaylists.Count());
			Assert.Equal("Road", again.Vm.UserPlaylists.First().Name);
			var clone = again.Vm.UserPlaylists.Last();
			// The clone gets its own Uid but the same tracks.
			Assert.NotEqual(wrapper.Playlist.Uid, clone.Playlist.Uid);
			await AssertTitles(new[] { "Waterloo", "Help" }, clone);

			// Writes malformed XML over the stored playlists file.
			File.WriteAllText(PlaylistsSynchronizer.FilePath, "<Playlists><Playlist>");
			var broken = await Start();
			// The unreadable store loads as no playlists rather than failing Start.
			Assert.Empty(broken.Vm.UserPlaylists);
			broken.CreateNewPlaylist("New");
			// Creating a playlist writes the store again, so the next restart reads just New.
			Assert.Equal(new[] { "New" }, (await Start()).Vm.UserPlaylists.Select(p => p.Name).ToArray());
		}

		[Fact]
		public async Task AListWithAnEntryWhoseFileIsGoneIsClonedWithItsOtherEntries()
		{
			var a = NewFile(1, "Abba", "Waterloo");
			var gone = NewFile(2, "Abba", "SOS");
			Add(a, gone);
			var logic = await Start();
			logic.AddToPlaylist(logic.CreateNewPlaylist("List"), new[] { a, gone });
			data.Remove(gone, false);
			data.Wait();
			var wrapper = logic.Vm.AllWrappers.First(w => w.PlaylistVm.IsUserPlaylist);
			// The wait holds until the removed file's entry shows as a track without a file, so
			// the clone is made from that state.
			await MoTestDevice.WaitUntil(() => wrapper.PlaylistVm.MediaTracks.Count(t => t.MediaFile == null) == 1);

			logic.Vm.Commands.Clone.Execute(wrapper);

			// The clone is the last user playlist and holds only the entry that still has a file.
			await AssertTitles(new[] { "Waterloo" }, logic.Vm.UserPlaylists.Last());
		}

		[Fact]
		public async Task AnEntryMatchedByThePlayersClipIdLosesItsFileWhenTheFileIsRemoved()
		{
			var player = new Collection { Device = new Device { Id = "playlistsDap", MbsId = "dap1", Name = "Player", Type = DeviceTypes.Dap } };
			data.Add(player);
			var file = NewFile(1, "Abba", "Waterloo", of: player);
			file.ClipUid = "77";
			// The entry names the player by its MbsId (dap1), and its LocalId 77 equals the file's
			// ClipUid.
			var playlist = new UserPlaylist(new PlaylistDescription { Name = "List" }, new[] { new PlaylistEntry { DeviceId = "dap1", LocalId = 77 } });
			// The view is built over all files before the file exists, so the match has to happen
			// when the file is added.
			var view = new TrackRichView_UserList(new InOutCollection<FileVm, MediaFileVm>(dataVm.AllFiles, true), playlist, new FilterVm());
			Add(file);
			await MoTestDevice.WaitUntil(() => view.MediaTracks.Single().MediaFile != null);

			data.Remove(file, false);
			data.Wait();

			// Removing the file clears the match, and the entry keeps no file.
			await MoTestDevice.WaitUntil(() => view.MediaTracks.Single().MediaFile == null);
			Assert.Null(view.MediaTracks.Single().MediaFile);
		}

		[Fact]
		public async Task GenerateAsksForAPlaylistAndAListGeneratedFromTheFirstTracksArtistHoldsJustThatArtistsTracks()
		{
			var a = NewFile(1, "Abba", "Waterloo");
			var b = NewFile(2, "Cream", "Badge");
			var c = NewFile(3, "Abba", "SOS");
			a.Genre = "Pop";
			b.Genre = "Rock";
			Add(a, b, c);
			var logic = await Start();
			logic.AddToPlaylist(logic.CreateNewPlaylist("List"), new[] { a, b });
			var list = logic.Vm.UserPlaylists.Single();
			await AssertTitles(new[] { "Waterloo", "Badge" }, list);
			var tracks = list.MediaTracks.ToList();
			var first = (MediaFileVm)tracks[0].MediaFile;

			var requests = new List<GeneratePlaylistVm>();
			// Collects each GeneratePlaylistVm sent, instead of showing a dialog.
			Messenger.Default.Register<GeneratePlaylistVm>(this, requests.Add);
			logic.Vm.Commands.Generate.Execute(null);
			logic.Vm.Commands.PlaylistFromArtist.Execute(tracks);
			logic.Vm.Commands.PlaylistFromGenre.Execute(tracks);
			Messenger.Default.Unregister<GeneratePlaylistVm>(this);

			Assert.Equal(3, requests.Count);
			// The request sent by Generate without tracks starts with Generate unable to run.
			Assert.False(requests[0].Generate.CanExecute(null));
			Assert.Null(requests[1].Genre);
			Assert.Null(requests[2].Artist);
			// The artist request carries no genre, and the genre request carries the first track's
			// own genre object and no artist.
			Assert.Same(first.Genre, requests[2].Genre);

			// The list is made by the module's playlists business logic, into the same store.
			requests[1].Generate.Execute(null);
			await AssertTitles(new[] { "SOS", "Waterloo" }, (await Start()).Vm.UserPlaylists.Single(p => p.Name == "Abba"));
		}
	}
}
