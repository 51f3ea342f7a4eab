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
		public void SavedEntitiesAreReadByANewContext()
		{
			var scanTime = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			var first = new Collection { DeviceId = "pc", ScanTime = scanTime };
			var second = new Collection { DeviceId = "usb" };
			using (var modb = new MoDb())
			{
				modb.Collections.AddRange(new[] { first, second });
				Assert.True(modb.Collections.HasChanges);
				modb.SaveChanges();
				Assert.False(modb.Collections.HasChanges);
			}

			Assert.Equal(1, first.Id);
			Assert.Equal(2, second.Id);

			using (var modb = new MoDb())
			{
				var loaded = modb.Collections.FirstOrDefaultAsync(c => c.DeviceId == "pc").Result;
				Assert.NotSame(first, loaded);
				Assert.Equal(1, loaded.Id);
				Assert.Equal(scanTime, loaded.ScanTime);
				Assert.Equal(DateTimeKind.Utc, loaded.ScanTime.Kind);
				Assert.Equal(2, modb.Collections.CountAsync().Result);
			}
		}

		[Fact]
		public void UpdatesAndRemovesAreWrittenAndIdsAreNotGivenTwice()
		{
			var first = new Collection { DeviceId = "pc" };
			var second = new Collection { DeviceId = "usb" };
			using (var modb = new MoDb())
			{
				modb.Collections.AddRange(new[] { first, second });
				modb.SaveChanges();
			}

			first.ScanTime = new DateTime(2020, 1, 1);
			var third = new Collection { DeviceId = "cloud" };
			using (var modb = new MoDb())
			{
				modb.Collections.UpdateRange(new[] { first });
				modb.Collections.RemoveRange(new[] { second });
				modb.Collections.AddRange(new[] { third });
				modb.SaveChangesAsync().Wait();
			}

			Assert.Equal(3, third.Id);
			using (var modb = new MoDb())
			{
				var all = modb.Collections.ToListAsync().Result;
				Assert.Equal(new[] { "pc", "cloud" }, all.Select(c => c.DeviceId));
				Assert.Equal(new DateTime(2020, 1, 1), all[0].ScanTime);
				Assert.Single(modb.Collections.WhereAsync(c => c.Id == 3).Result);
			}
		}

		[Fact]
		public void InhibitAutoIncrementKeepsIdsAndLeavesOutTakenOnes()
		{
			using (var modb = new MoDb())
			{
				modb.Sessions.InhibitAutoIncrement = true;
				modb.Sessions.AddRange(new[] { new Session { Id = 7, Name = "seven" } });
				modb.SaveChanges();
			}

			using (var modb = new MoDb())
			{
				Assert.Equal("seven", modb.Sessions.FirstOrDefaultAsync(s => s.Id == 7).Result.Name);

				modb.Sessions.InhibitAutoIncrement = true;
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
		public void RecreateDataBaseKeepsABackupAndStartsEmpty()
		{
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

			var backup = Directory.GetDirectories(Folder, "Database-backup-*").Single();
			Assert.True(File.Exists(Path.Combine(backup, "Collections.xml")));
		}
	}
}
