// Stand-in for the Google Play Games saved-games service (GooglePlayGames.BasicApi.SavedGame), written for this project: each saved game is a file in the data folder.
using System;
using System.IO;
using UnityEngine;

namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// Only Success exists here; the library also has error statuses for timeouts, authentication
	/// and bad input.
	/// </summary>
	public enum SavedGameRequestStatus
	{
		Success = 1
	}

	public interface ISavedGameMetadata
	{
		TimeSpan TotalTimePlayed { get; }
	}

	public interface IConflictResolver
	{
		void ChooseMetadata(ISavedGameMetadata chosenMetadata);
	}

	public delegate void ConflictCallback(IConflictResolver resolver, ISavedGameMetadata original, byte[] originalData, ISavedGameMetadata unmerged, byte[] unmergedData);

	public class SavedGameMetadataUpdate
	{
		internal TimeSpan? PlayedTime;

		public class Builder
		{
			TimeSpan? played;

			public Builder WithUpdatedPlayedTime(TimeSpan newPlayedTime)
			{
				played = newPlayedTime;
				return this;
			}

			public SavedGameMetadataUpdate Build()
			{
				return new SavedGameMetadataUpdate { PlayedTime = played };
			}
		}
	}

	public interface ISavedGameClient
	{
		void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);
		void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback);
		void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback);
	}

	// one device, so no conflicts: the file is the saved game
	class SavedGameClient : ISavedGameClient
	{
		class Metadata : ISavedGameMetadata
		{
			public string File;
			public TimeSpan TotalTimePlayed { get; set; }
		}

		static string PathOf(string filename)
		{
			string dir = Path.Combine(HostSettings.DataPath, "savedgames");
			Directory.CreateDirectory(dir);
			return Path.Combine(dir, filename);
		}

		/// <summary>
		/// Never calls the conflict callback and ignores the data source and the prefetch flag, so
		/// it always reports success at once; the library can raise conflicts and fail.
		/// </summary>
		public void OpenWithManualConflictResolution(string filename, DataSource source, bool prefetchDataOnConflict, ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
		{
			string path = PathOf(filename);
			long ticks = File.Exists(path + ".played") ? long.Parse(File.ReadAllText(path + ".played")) : 0;
			completedCallback(SavedGameRequestStatus.Success, new Metadata { File = path, TotalTimePlayed = new TimeSpan(ticks) });
		}

		public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
		{
			string path = ((Metadata)metadata).File;
			completedCallback(SavedGameRequestStatus.Success, File.Exists(path) ? File.ReadAllBytes(path) : new byte[0]);
		}

		public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData, Action<SavedGameRequestStatus, ISavedGameMetadata> callback)
		{
			Metadata m = (Metadata)metadata;
			File.WriteAllBytes(m.File, updatedBinaryData);
			if (updateForMetadata.PlayedTime.HasValue)
			{
				m.TotalTimePlayed = updateForMetadata.PlayedTime.Value;
				File.WriteAllText(m.File + ".played", m.TotalTimePlayed.Ticks.ToString());
			}
			callback(SavedGameRequestStatus.Success, m);
		}
	}
}
