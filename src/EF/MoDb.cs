using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using MediaManager.Config;
using MediaManager.Model;

namespace MediaManager.EF
{
	/// <summary>
	/// A context of the module's data store. Each set is one XML file in DataFolder; a set is
	/// read when it is first queried, and SaveChanges writes the pending changes of all sets.
	/// Contexts are short-lived: create one, use it and dispose it.
	/// </summary>
	public class MoDb : IDisposable
	{
		/// <summary>
		/// Held while a set's file is read or written, so that a save reads, changes and writes
		/// the files without another save in between.
		/// </summary>
		internal static readonly object FileLock = new object();

		private static Task initialization = Task.FromResult(0);

		public MoDb()
		{
			Sets = new IDbSet[]
			{
				Collections = new DbSet<Collection>(nameof(Collections)),
				Sessions = new DbSet<Session>(nameof(Sessions)),
				MediaFiles = new DbSet<MediaFile>(nameof(MediaFiles)),
				OtherFiles = new DbSet<OtherFile>(nameof(OtherFiles)),
				Genres = new DbSet<Genre>(nameof(Genres)),
				Artists = new DbSet<Artist>(nameof(Artists)),
				Albums = new DbSet<Album>(nameof(Albums)),
				AutoripInfos = new DbSet<AutoripInfo>(nameof(AutoripInfos)),
				FpCutInfos = new DbSet<FingerprintCutInfo>(nameof(FpCutInfos)),
				ConvertInfos = new DbSet<ConvertInfo>(nameof(ConvertInfos)),
				ConvertQualityInfos = new DbSet<ConvertInfo.ConvertQualityInfo>(nameof(ConvertQualityInfos)),
				MusicSearchInfos = new DbSet<MusicSearchInfo>(nameof(MusicSearchInfos)),
				VideoInfos = new DbSet<VideoInfo>(nameof(VideoInfos)),
				ACStreamStorages = new DbSet<ACStreamStorage>(nameof(ACStreamStorages)),
				ACTrackStorages = new DbSet<ACTrackStorage>(nameof(ACTrackStorages)),
			};
		}

		/// <summary>
		/// The folder of the set files, "Database" in the module's data folder.
		/// </summary>
		public static string DataFolder => Path.Combine(MoSettings.Instance.AppDataFolder, "Database");

		public DbSet<Collection> Collections { get; }

		public DbSet<Session> Sessions { get; }

		public DbSet<MediaFile> MediaFiles { get; }

		public DbSet<OtherFile> OtherFiles { get; }

		public DbSet<Genre> Genres { get; }

		public DbSet<Artist> Artists { get; }

		public DbSet<Album> Albums { get; }

		public DbSet<AutoripInfo> AutoripInfos { get; }

		public DbSet<FingerprintCutInfo> FpCutInfos { get; }

		public DbSet<ConvertInfo> ConvertInfos { get; }

		public DbSet<ConvertInfo.ConvertQualityInfo> ConvertQualityInfos { get; }

		public DbSet<MusicSearchInfo> MusicSearchInfos { get; }

		public DbSet<VideoInfo> VideoInfos { get; }

		public DbSet<ACStreamStorage> ACStreamStorages { get; }

		public DbSet<ACTrackStorage> ACTrackStorages { get; }

		private IDbSet[] Sets { get; }

		/// <summary>
		/// Prepares the store in the background: creates the data folder and removes what an
		/// interrupted save left behind. AwaitInitialization waits for it.
		/// </summary>
		public static void InitializeEF()
		{
			initialization = Task.Run(() =>
			{
				try
				{
					lock (FileLock)
					{
						Directory.CreateDirectory(DataFolder);
						foreach (var file in Directory.GetFiles(DataFolder, "*.tmp"))
						{
							File.Delete(file);
						}
					}
				}
				catch (Exception e)
				{
					LogHelper.Error("MoDb.InitializeEF", e);
				}
			});
		}

		public static Task AwaitInitialization()
		{
			return initialization;
		}

		/// <summary>
		/// Starts the store empty. With <paramref name="keepBackup"/> the old files are moved to a
		/// "Database-backup-&lt;time&gt;" folder beside it, otherwise they are deleted.
		/// </summary>
		public static void RecreateDataBase(bool keepBackup)
		{
			lock (FileLock)
			{
				var folder = DataFolder;
				if (Directory.Exists(folder))
				{
					if (keepBackup)
					{
						var backupFolder = folder + "-backup-" + DateTime.Now.ToString("yyyyMMdd-HHmmss");
						Directory.Move(folder, backupFolder);
						LogHelper.Logger.Info($"MoDb.RecreateDataBase: the old data store was moved to '{backupFolder}'");
					}
					else
					{
						Directory.Delete(folder, true);
						LogHelper.Logger.Info("MoDb.RecreateDataBase: the old data store was deleted");
					}
				}

				Directory.CreateDirectory(folder);
			}
		}

		/// <summary>
		/// Writes the pending changes of every set. Inserts that are not valid are left out and
		/// dropped; after the rest is written a DbEntityValidationException names them.
		/// </summary>
		public void SaveChanges()
		{
			var validationErrors = new List<string>();
			var invalidEntities = new List<object>();
			lock (FileLock)
			{
				var pendingSaves = Sets.Select(s => s.PrepareSave(validationErrors, invalidEntities)).Where(s => s != null).ToList();
				if (pendingSaves.Count > 0)
				{
					Directory.CreateDirectory(DataFolder);
				}

				foreach (var pendingSave in pendingSaves)
				{
					Write(pendingSave);
					pendingSave.OnWritten();
				}
			}

			if (validationErrors.Count > 0)
			{
				throw new DbEntityValidationException(string.Join(Environment.NewLine, validationErrors), invalidEntities);
			}
		}

		public Task SaveChangesAsync()
		{
			return Task.Run(() => SaveChanges());
		}

		/// <summary>
		/// Changes that were not saved are dropped.
		/// </summary>
		public void Dispose()
		{
			foreach (var set in Sets)
			{
				set.DiscardChanges();
			}
		}

		/// <summary>
		/// Writes to a temporary file first, so that a failed write leaves the old file whole.
		/// </summary>
		private static void Write(PendingSave pendingSave)
		{
			var path = pendingSave.FilePath;
			var tempPath = path + ".tmp";
			var settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.Entitize, Encoding = new UTF8Encoding(false) };

			using (var writer = XmlWriter.Create(tempPath, settings))
			{
				pendingSave.Document.Save(writer);
			}

			if (File.Exists(path))
			{
				File.Replace(tempPath, path, null);
			}
			else
			{
				File.Move(tempPath, path);
			}
		}
	}
}
