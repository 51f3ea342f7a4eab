/*
 * Checks MoDb's stores by opening new contexts one after another, each reading what the last one
 * wrote into the test's data folder. One test covers explicit ids, one covers a save that cannot
 * write its file, and one covers recreating the database.
 */
using System;
using System.IO;
using System.Linq;
using MediaManager.EF;
using MediaManager.Model;
using MediaManager.Tests.Config;
using Xunit;

namespace MediaManager.Tests.EF
{
	[Collection(DataFolderCollection.Name)]
	public class MoDbTests : DataFolderTestBase
	{
		[Fact]
		public void InhibitAutoIncrementKeepsIdsAndLeavesOutTakenOnes()
		{
			using (var modb = new MoDb())
			{
				// With auto-increment off, the session keeps Id 7.
				modb.Sessions.InhibitAutoIncrement = true;
				modb.Sessions.AddRange(new[] { new Session { Id = 7, Name = "seven" } });
				modb.SaveChanges();
			}

			using (var modb = new MoDb())
			{
				Assert.Equal("seven", modb.Sessions.FirstOrDefaultAsync(s => s.Id == 7).Result.Name);

				modb.Sessions.InhibitAutoIncrement = true;
				// Id 7 is already taken, so SaveChanges throws and no pending changes remain. The
				// third context still finds "eight" stored but not "again".
				modb.Sessions.AddRange(new[] { new Session { Id = 7, Name = "again" }, new Session { Id = 8, Name = "eight" } });
				Assert.Throws<DbEntityValidationException>(() => modb.SaveChanges());
				Assert.False(modb.Sessions.HasChanges);
			}

			using (var modb = new MoDb())
			{
				var sessions = modb.Sessions.ToListAsync().Result;
				Assert.Equal(new[] { "seven", "eight" }, sessions.Select(s => s.Name));
			}
		}

		[Fact]
		public void ChangesOfASaveThatCannotWriteAreWrittenByTheNextSave()
		{
			var data = MoManager.Instance.Data;
			var session = new Session { Name = "kept-" + Guid.NewGuid().ToString("N") };
			// A directory at the store's temporary file path makes the first save of Sessions
			// fail. That save must not throw here.
			var blocker = Path.Combine(MoDb.DataFolder, "Sessions.xml.tmp");
			Directory.CreateDirectory(blocker);
			data.Add(session);
			data.SaveChangesAndWait();
			Directory.Delete(blocker);

			// The second save has to write the change that the blocked save left behind.
			data.SaveChangesAndWait();

			using (var modb = new MoDb())
			{
				Assert.Contains(modb.Sessions.ToListAsync().Result, s => s.Name == session.Name);
			}
		}

		[Fact]
		public void RecreateDataBaseKeepsABackupAndStartsEmpty()
		{
			// Waits for EF to finish initializing before the first context is opened.
			MoDb.InitializeEF();
			MoDb.AwaitInitialization().Wait();
			using (var modb = new MoDb())
			{
				modb.Collections.AddRange(new[] { new Collection { DeviceId = "pc" } });
				modb.SaveChanges();
			}

			MoDb.RecreateDataBase(true);

			using (var modb = new MoDb())
			{
				Assert.Equal(0, modb.Collections.CountAsync().Result);
			}

			// The old database has to survive in exactly one Database-backup-* folder that holds
			// Collections.xml.
			var backup = Directory.GetDirectories(Folder, "Database-backup-*").Single();
			Assert.True(File.Exists(Path.Combine(backup, "Collections.xml")));
		}
	}
}
