using System.Collections.Generic;
using System.IO;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using MediaManager.Model;
using MediaManager.Utils;
using Xunit;

namespace MediaManager.Tests.Model
{
	public class ModelTests
	{
		[Fact]
		public void NormalizedStringsCompareTrimmedAndWithoutCase()
		{
			Assert.Equal(" The Beatles ".ToNormalizedString(), "the beatles".ToNormalizedString());
			Assert.True("ABBA".ToNormalizedString() == "abba".ToNormalizedString());
			Assert.Equal("x".ToNormalizedString().GetHashCode(), " X".ToNormalizedString().GetHashCode());
			Assert.Null(((string)null).ToNormalizedString());
			Assert.Equal(" The Beatles ", " The Beatles ".ToNormalizedString().Original);
		}

		[Fact]
		public void AlbumKeysJoinArtistAndNameAndTreatAMissingArtistAsEmpty()
		{
			var album = new Album("Queen".ToNormalizedString(), "Innuendo".ToNormalizedString());

			Assert.Equal(IdentifierUtils.GetIdentifier("queen", " INNUENDO"), album.Identifier);
			Assert.NotEqual(IdentifierUtils.GetIdentifier("Other", "Innuendo"), album.Identifier);
			Assert.Equal(IdentifierUtils.GetIdentifier((string)null, "Live"), new Album(null, "live".ToNormalizedString()).Identifier);
			Assert.Equal(IdentifierUtils.GetIdentifier(MediaTypes.AudioBook, "Tolkien"), new Category(MediaTypes.AudioBook, "tolkien".ToNormalizedString()).Identifier);
		}

		[Fact]
		public void AFileIsKeyedByItsCollectionAndItsNormalizedPath()
		{
			var pc = new Collection { DeviceId = "PC" };
			var usb = new Collection { DeviceId = "USB" };
			var file = new MediaFile { Collection = pc, Path = @"C:\Music\Song.mp3" };

			Assert.Equal(IdentifierUtils.GetIdentifier(pc, @"c:\music\song.MP3"), file.Identifier);
			Assert.NotEqual(IdentifierUtils.GetIdentifier(usb, @"C:\Music\Song.mp3"), file.Identifier);
		}

		[Fact]
		public void AnAttachedEntityReportsItsNewIdentifierOnlyWhileChangesAreTracked()
		{
			var messages = new List<IdentifierChangedMessage>();
			var recipient = new object();
			Messenger.Default.Register<IdentifierChangedMessage>(recipient, messages.Add);
			try
			{
				var genre = new Genre("Rock".ToNormalizedString());
				var oldIdentifier = genre.Identifier;
				genre.Name = "Pop";
				Assert.Empty(messages);

				genre.IsAttached = true;
				genre.Name = "Jazz";
				Assert.Single(messages);
				Assert.Same(genre, messages[0].Entity);
				Assert.Equal("pop".ToNormalizedString(), messages[0].OldIdentifier);
				Assert.Equal("jazz".ToNormalizedString(), messages[0].NewIdentifier);
				Assert.NotEqual(oldIdentifier, genre.Identifier);

				EntityBase.TrackIdentifierChanges = false;
				genre.Name = "Blues";
				Assert.Single(messages);
				Assert.Equal("blues".ToNormalizedString(), genre.Identifier);
			}
			finally
			{
				EntityBase.TrackIdentifierChanges = true;
				Messenger.Default.Unregister(recipient);
			}
		}

		[Fact]
		public void ANewSessionIsKeyedByItselfUntilItHasAnId()
		{
			var first = new Session { Name = "a" };
			var second = new Session { Name = "a" };
			Assert.NotEqual(first.Identifier, second.Identifier);

			first.Id = 7;
			Assert.Equal(7, first.Identifier);
		}

		[Fact]
		public void TheArtistToUseIsTheAlbumArtistWhenThereIsOne()
		{
			var file = new MediaFile { Artist = "Freddie", AlbumArtist = "Queen", Genre = " ", Album = "Live" };
			Assert.Equal("Queen", file.ArtistToUse);
			Assert.Equal("queen".ToNormalizedString(), file.NormalizedArtistToUse);
			Assert.Null(file.NormalizedGenre);

			file.AlbumArtist = null;
			Assert.Equal("Freddie", file.ArtistToUse);
			Assert.Equal("freddie".ToNormalizedString(), file.NormalizedArtistToUse);
		}

		[Fact]
		public void MergingAScannedFileKeepsTheStoredIdAndWhereTheFileCameFrom()
		{
			var stored = new MediaFile { Id = 5, Artist = "Old", Genre = "Rock", SourceType = SourceType.Autoripper, IsReviewed = true, QualityScore = 40, IsDuplicateVisible = false };
			stored.Autorip.StationName = "Radio";
			var scanned = new MediaFile { Artist = "New", Size = 100 };

			scanned.MergeTo(stored);

			Assert.Equal(5, stored.Id);
			Assert.Equal("New", stored.Artist);
			Assert.Null(stored.Genre);
			Assert.Equal(100, stored.Size);
			Assert.Equal(SourceType.Autoripper, stored.SourceType);
			Assert.True(stored.IsReviewed);
			Assert.Equal(40, stored.QualityScore);
			Assert.False(stored.IsDuplicateVisible);
			Assert.Equal("Radio", stored.Autorip.StationName);
		}

		[Fact]
		public void InfosBelongToTheirFileAndAreDefaultUntilTheyHoldAValue()
		{
			var file = new MediaFile { Id = 3 };
			Assert.All(file.AdditionalInfos, i => Assert.True(i.IsDefault));
			Assert.All(file.AdditionalInfos, i => Assert.Same(file, i.MediaFile));

			file.Convert.ConvertQuality.Delivered = 10;
			Assert.False(file.Convert.ConvertQuality.IsDefault);
			Assert.Equal(3, file.Convert.ConvertQuality.MediaFileId);

			var loaded = new VideoInfo { MediaFileId = 3, Actors = "A" };
			loaded.MediaFile = file;
			Assert.Same(loaded, file.Video);

			// Loaded infos are joined first and linked to their file afterwards.
			var autorip = new AutoripInfo { MediaFileId = 3, StationName = "s" };
			var fpCut = new FingerprintCutInfo { MediaFileId = 3 };
			autorip.FpCutInfo = fpCut;
			autorip.MediaFile = file;
			Assert.Same(autorip, file.Autorip);
			Assert.Same(fpCut, file.Autorip.FpCutInfo);
			Assert.Same(file, fpCut.MediaFile);
		}

		[Fact]
		public void RootDirectoriesContainTheirSubfoldersOnly()
		{
			var music = new RootDirectory(Path.Combine("data", "Music"));

			Assert.True(music.Contains(Path.Combine("Data", "music", "a.mp3").ToNormalizedString()));
			Assert.False(music.Contains(Path.Combine("data", "Music2", "a.mp3").ToNormalizedString()));

			var inner = new RootDirectory(Path.Combine("data", "Music", "Rock"));
			var other = new RootDirectory(Path.Combine("data", "Movies"));
			Assert.Equal(new[] { music, other }, RootDirectory.GetCleanedRootDirectories(new[] { inner, music, other, null }));
			Assert.Equal("data" + Path.DirectorySeparatorChar, RootDirectory.GetCommonFolder(new[] { music.FullPath, other.FullPath }));
		}

		[Fact]
		public void AFileInAnOutputFolderGetsItsMediaType()
		{
			var device = new Device { AudioBaseFolder = new RootDirectory("audio"), HasSimpleCfgAudio = false };
			device.OutputFolders[MediaTypes.AudioBook] = new Device.OutputFolder { Path = "Books" };

			var root = device.GetRootDirectory(Path.Combine("audio", "Books", "x.mp3"), out var mediaType);

			Assert.Same(device.AudioBaseFolder, root);
			Assert.Equal(RootDirectory.Types.Music, root.Type);
			Assert.Equal(MediaTypes.AudioBook, mediaType);

			device.GetRootDirectory(Path.Combine("audio", "x.mp3"), out mediaType);
			Assert.Equal(MediaTypes.None, mediaType);
			Assert.Null(device.GetRootDirectory(Path.Combine("elsewhere", "x.mp3"), out _));
		}

		[Fact]
		public void MediaTypesFallIntoMusicOrOtherMediaAndAudioOrVideo()
		{
			Assert.True(MediaTypes.MusicWmv.IsMusic() && MediaTypes.MusicWmv.IsVideo());
			Assert.True(MediaTypes.AudioBook.IsMae() && MediaTypes.AudioBook.IsAudio());
			Assert.False(MediaTypes.Unknown.IsMusic() || MediaTypes.Unknown.IsMae());
			Assert.Equal(FlagTypes.Hidden | FlagTypes.VideoCapable, MediaTypes.VideoWmv.GetFlags(FlagTypes.Hidden | FlagTypes.AudioCapable));
		}

		[Fact]
		public void StoredEntitiesSurviveXmlSerialization()
		{
			var file = new MediaFile { Id = 4, Collection_Id = 2, Session_Id = 3, Path = "a.mp3", Artist = "A", Duration = System.TimeSpan.FromSeconds(90), MediaType = MediaTypes.MusicMp3Cbr };
			file.AddPictureName("cover.jpg");
			file.AddPictureName("http://host/b.png");

			var copy = RoundTrip(file);

			Assert.Equal(4, copy.Id);
			Assert.Equal(2, copy.Collection_Id);
			Assert.Equal(3, copy.Session_Id);
			Assert.Equal("a.mp3", copy.Path);
			Assert.Equal(System.TimeSpan.FromSeconds(90), copy.Duration);
			Assert.Equal(new[] { "cover.jpg", "http://host/b.png" }, copy.PictureNames);
			Assert.Equal(MediaTypes.MusicMp3Cbr, copy.MediaType);

			Assert.Equal("b", RoundTrip(new Collection { DeviceId = "b" }).DeviceId);
			Assert.Equal(7, RoundTrip(new AutoripInfo { MediaFileId = 7, StationName = "s" }).MediaFileId);
			Assert.Equal("x", RoundTrip(new Album("y".ToNormalizedString(), "x".ToNormalizedString())).Name);
			Assert.Equal(1, RoundTrip(new ACTrackStorage { ACStreamStorageId = 1 }).ACStreamStorageId);
		}

		private static T RoundTrip<T>(T entity)
		{
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T));
			using (var writer = new StringWriter())
			{
				serializer.Serialize(writer, entity);
				using (var reader = new StringReader(writer.ToString()))
				{
					return (T)serializer.Deserialize(reader);
				}
			}
		}
	}
}
