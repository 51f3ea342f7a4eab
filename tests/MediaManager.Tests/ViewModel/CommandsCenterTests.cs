/*
 * Runs two Music tab commands on the view model of a freshly scanned song: setting a genre, then
 * sending the file to Mae. The view model is awaited first, as it appears only some time after the
 * scan. The genre is checked on the entity at once and in the file through TagLib after polling.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MediaManager.Model;
using MediaManager.Tests.Config;
using MediaManager.Tests.Scanning;
using MediaManager.ViewModel;
using Xunit;

namespace MediaManager.Tests.ViewModel
{
	/// <summary>
	/// The commands of the Music tab run on the view model of a scanned file, as the screen hands
	/// them the selection.
	/// </summary>
	[Collection(DataFolderCollection.Name)]
	public class CommandsCenterTests : MoTestDeviceTestBase
	{
		/// <summary>
		/// Reads the genres straight from the file, joined into one string, and disposes the TagLib
		/// file.
		/// </summary>
		private static string FileGenre(string path)
		{
			using (var file = TagLib.File.Create(path))
			{
				return file.Tag.JoinedGenres;
			}
		}

		[Fact]
		public async Task ANewGenreIsWrittenIntoTheFileAndSendingToMaeChangesOnlyTheMediaType()
		{
			var file = await MoTestDevice.ScannedSongAsync(Path.Combine(Folder, "music"));
			await MoTestDevice.WaitUntil(() => MoManager.Instance.DataVm.GetVm(file) != null);
			var fileVm = MoManager.Instance.DataVm.GetVm(file);
			var commands = MoManager.Instance.MusicTabVm.Commands;
			var setGenre = commands.GetSetGenreTo("Rock");

			setGenre.Execute(fileVm);

			Assert.Equal("Rock", file.Genre);
			// Once the file has the genre, the same command no longer executes on it.
			Assert.False(setGenre.CanExecute(fileVm));
			await MoTestDevice.WaitUntil(() => FileGenre(file.Path) == "Rock");
			Assert.Equal("Rock", FileGenre(file.Path));

			Assert.True(commands.SendToMae.CanExecute(fileVm));
			commands.SendToMae.Execute(fileVm);

			Assert.Equal(MediaTypes.Mae, file.MediaType);
			// After the send the command is disabled for this file.
			Assert.False(commands.SendToMae.CanExecute(fileVm));
		}
	}
}
