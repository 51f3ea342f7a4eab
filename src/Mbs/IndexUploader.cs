/*
 * Turns media files into track index records and uploads them for the device's MbsId, either as a
 * full index or as inserted, changed and deleted deltas. Clear and UploadAll go through
 * UpdateFullCore, and HandleFiles goes through the overridable OnHandleFiles into
 * UploadPartialCore. Both core methods do nothing when the device has no MbsId or the current
 * account is anonymous. When AssignTrackIds is set, inserted records carry temporary ids from a
 * running counter, and the newTracks the server returns map those ids back onto each file's
 * ClipUid.
 */
using System;
using System.Linq;
using TormeraComponents.TormeraSessions;
using jData.media;
using MediaManager.API;
using MediaManager.Model;
using MediaManager.Utils;

namespace MediaManager.Mbs
{
	internal class IndexUploader
	{
		public enum Action
		{
			Add,
			Replace,
			Remove
		}

		protected readonly MoManager moManager;
		protected readonly Device device;

		/// <summary>
		/// Never reset, so temporary ids stay unique across this instance's uploads: a first upload
		/// of three files uses 0, 1 and 2, and the next starts at 3.
		/// </summary>
		private int tempIndex;

		#region Constructors

		public IndexUploader(MoManager moManager, Device device)
		{
			this.moManager = moManager;
			this.device = device;
			// WPD devices never get server ids written back; a null device, as passed by
			// NullIndexUploader, keeps AssignTrackIds true.
			AssignTrackIds = device == null || device.Type != DeviceTypes.Wpd;
		}

		#endregion

		#region Public Properties

		public bool IsEnabled { get; set; } = true;
		public bool AssignTrackIds { get; set; } = true;

		#endregion

		#region Public Methods

		public void Clear()
		{
			UpdateFullCore(new MediaFile[0]);
		}

		public virtual void UploadAll()
		{
			UpdateFullCore(moManager.Data
				.GetFiles(device.Collection)
				.OfType<MediaFile>()
				.ToArray());
		}

		public void HandleFiles(MediaFile[] files, Action action)
		{
			// Disabled uploaders and empty batches stop here, so OnHandleFiles is never reached
			// with an empty array through this path.
			if (!IsEnabled || files.Length == 0)
				return;

			OnHandleFiles(files, action);
		}

		#endregion

		#region Protected Methods

		protected virtual void OnHandleFiles(MediaFile[] files, Action action)
		{
			switch (action)
			{
				case Action.Add:
					UploadPartialCore(files, null, null);
					break;
				case Action.Replace:
					UploadPartialCore(null, files, null);
					break;
				case Action.Remove:
					UploadPartialCore(null, null, files);
					break;
			}
		}

		protected void UpdateFullCore(MediaFile[] files)
		{
			if (string.IsNullOrEmpty(device.MbsId) || TormeraSession.Instance.CurrentAccount.IsAnonymous)
				return;

			// The converted records are the keys, so a temp id echoed back by the server can be
			// traced to its MediaFile.
			var selector = files.ToDictionary(
				f => CreateMediaAPIFullTrackData(f, true),
				f => f);

			var index = new Index
			{
				timeInfo = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
			};
			index.insTracks.AddRange(selector.Keys);

			var res = AudialsApiHelper.UploadIndex(device.MbsId, index, true);
			// A null result leaves every ClipUid unchanged.
			if (res == null || !AssignTrackIds)
				return;
			foreach (var newTrack in res.newTracks)
			{
				var key = selector.Keys.FirstOrDefault(k => k.trackId == newTrack.tempId);
				if (key != null)
					selector[key].ClipUid = newTrack.trackId;
			}
		}

		protected void UploadPartialCore(MediaFile[] newFiles, MediaFile[] changedFiles, MediaFile[] oldFiles)
		{
			if (string.IsNullOrEmpty(device.MbsId) || TormeraSession.Instance.CurrentAccount.IsAnonymous)
				return;

			newFiles = newFiles ?? new MediaFile[0];
			changedFiles = changedFiles ?? new MediaFile[0];
			oldFiles = oldFiles ?? new MediaFile[0];

			var selector = newFiles.ToDictionary(
				f => CreateMediaAPIFullTrackData(f, true),
				f => f);

			var index = new Index
			{
				timeInfo = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss")
			};
			index.insTracks.AddRange(selector.Keys);
			index.chgTracks.AddRange(changedFiles.Select(f => CreateMediaAPIFullTrackData(f, true)));
			// Deleted records get no temp id and keep the trackId filled from the file's Id.
			// Changed records do consume temp ids, but only inserted ones are in selector and can
			// receive a ClipUid.
			index.delTracks.AddRange(oldFiles.Select(f => CreateMediaAPIFullTrackData(f, false)));
			// Nothing to insert, change or delete means no request is sent.
			if (index.IsEmpty)
				return;

			var res = AudialsApiHelper.UploadIndex(device.MbsId, index, false);
			// A null result or any missing tracks abandons the delta and resends the full index
			// instead.
			if (res == null || res.missingTracks.Count > 0)
			{
				UploadAll();
				return;
			}
			if (!AssignTrackIds)
				return;

			foreach (var newTrack in res.newTracks)
			{
				var key = selector.Keys.FirstOrDefault(k => k.trackId == newTrack.tempId);
				if (key != null)
					selector[key].ClipUid = newTrack.trackId;
			}
		}

		#endregion

		#region Private Methods

		private MediaAPIFullTrackData CreateMediaAPIFullTrackData(MediaFile file, bool assignTempId)
		{
			var mediaAPIFullTrackData = MbsUtils.ConvertToMediaAPIFullTrackData(file);
			// Overwrites the trackId that conversion filled from the file's Id, and only when both
			// flags are true.
			if (assignTempId && AssignTrackIds)
				mediaAPIFullTrackData.trackId = tempIndex++.ToString();
			return mediaAPIFullTrackData;
		}

		#endregion
	}
}
