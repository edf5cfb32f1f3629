/*
 * Holds the game's global progress and settings as static state: current level and mode, plus Data
 * with per-level bests, unlocks and volume slots, and OldData, a copy of the last saved or loaded
 * Data used to detect changes. New best lives and coffees are first staged in temp arrays marked
 * with the NotSet sentinel and are copied into Data only by ApplyBestLivesAndCoffees. Save and
 * Load write and read one fixed binary field order that must stay in step, and Load throws on an
 * older version. StartSaveIfNecessary compares Data with OldData and starts a save through
 * CSaveSystem, while SetVolume stores a slot and pushes it to the audio system.
 */
#region Using Directives

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using DALRIREN.Audio;
using DALRIREN.Core;

#endregion

namespace DALRIREN.GameState
{
	static class CRuntimeState
	{
		public enum EGameMode
		{
			Johnny,
			JennyTraining,
			Jenny,
		}

		/// <summary>
		/// Zero-based index of the current level within the current mode.
		/// </summary>
		public static int Level = 0;

		public static EGameMode GameMode = EGameMode.Johnny;

		public static bool ReplayMode = false;

		public static bool ShowFullTitle = true;

		public const int NumLevels = 100;
		public const int NumTrialLevels = 20;
		public const int NumJennyTrainingLevels = 4;

		public const int NumUnlocks = 2;
		public const int NumVolumes = 4;		// sound, music, vibration, voice

		// save data
		public static CRuntimeData Data = new CRuntimeData();
		private static CRuntimeData OldData = new CRuntimeData();

		//
		// index of unlocks
		//
		public const int JennyTrainingUnlock = 0;
		public const int JennyGameUnlock = 1;

		public static int JohnnyLastPlayedLevel = 0;
		public static int JennyTrainingLastPlayedLevel = 0;
		public static int JennyLastPlayedLevel = 0;

		/// <summary>
		/// A sentinel far below any real score or time, used to mark empty temp and best-time
		/// entries.
		/// </summary>
		public const int NotSet = -10000000;

		/// <summary>
		/// Written first in each save; Load rejects any file whose version is lower.
		/// </summary>
		private const int SAVE_VERSION = 10;

		private static int[] TempBestLives = new int[NumLevels];
		private static int[] TempBestCoffees = new int[NumLevels];

		public static bool[] LevelHasReplay = new bool[NumLevels];

		//
		// constructor
		//
		static CRuntimeState()
		{
			// The static constructor calls SetVolume, so first use of this class also touches
			// CAudio.Instance.
			for (int i = 0; i < NumLevels; ++i) 
			{
				Data.BestLives[i] = 3;
				Data.BestCoffees[i] = 0;
				Data.BestTimes[i] = NotSet;

				TempBestLives[i] = NotSet;
				TempBestCoffees[i] = NotSet;

				LevelHasReplay[i] = false;
			}

			for ( int i=0; i<NumUnlocks; ++i )
			{
				Data.Unlocks[i] = false;
				Data.PendingUnlockMessages[i] = false;
			}

			// set up the file data to store audio settings values
			SetVolume( 0, 9 );
			SetVolume( 1, 9 );
			// Slot 2 is written directly because SetVolume has no audio call for it.
			Data.Volumes[2] = 10;
			// Slot 3 goes through SetVolume, so the voice channel is set to 10 / 10.0f, that is
			// 1.0.
			SetVolume( 3, 10 );

			// prepare last played levels
			JohnnyLastPlayedLevel = Data.JohnnyMaxLevel;
			JennyTrainingLastPlayedLevel = Data.JennyTrainingMaxLevel;
			JennyLastPlayedLevel = Data.JennyMaxLevel;
		}

		internal static bool IsLevelCheckpoint()
		{
			// Every fifth Johnny level is a checkpoint: Level 4, 9, 14 and so on, since (Level+1)
			// % 5 == 0.
			return GameMode == EGameMode.Johnny && ((Level+1) % 5 == 0);
		}

		internal static void UpdateJohnnyMaxLevel()
		{
			// Opens the level after the current one, clamped to the last index 99.
			if (Data.JohnnyMaxLevel < Level + 1)
			{
				Data.JohnnyMaxLevel = Level + 1;
			}

			if (Data.JohnnyMaxLevel > NumLevels-1)
			{
				Data.JohnnyMaxLevel = NumLevels-1;
			}
		}

		internal static bool UpdateJennyTrainingMaxLevel()
		{
			bool unlock = false;
			// Reports an unlock only when the max actually rises and is not yet at the last
			// training level: with 4 levels, finishing Level 2 at max 2 raises it to 3 and returns
			// true, while finishing Level 3 returns false.
			if (Data.JennyTrainingMaxLevel < Level + 1 && Data.JennyTrainingMaxLevel < NumJennyTrainingLevels-1)
			{
				Data.JennyTrainingMaxLevel = Level + 1;
				unlock = true;
			}

			if (Data.JennyTrainingMaxLevel > NumJennyTrainingLevels-1)
			{
				Data.JennyTrainingMaxLevel = NumJennyTrainingLevels-1;
			}

			return unlock;
		}

		internal static bool UpdateJennyMaxLevel()
		{
			bool unlock = false;
			if (Data.JennyMaxLevel < Level + 1 && Data.JennyMaxLevel < NumLevels-1)
			{
				Data.JennyMaxLevel = Level + 1;
				unlock = true;
			}

			if (Data.JennyMaxLevel > NumLevels-1)
			{
				Data.JennyMaxLevel = NumLevels-1;
			}

			return unlock;
		}



		internal static void UpdateLastPlayedLevelForMode()
		{
			switch( GameMode )
			{
				case EGameMode.Johnny:
				{
					JohnnyLastPlayedLevel = Level;
					break;
				}

				case EGameMode.JennyTraining:
				{
					JennyTrainingLastPlayedLevel = Level;
					break;
				}

				case EGameMode.Jenny:
				{
					JennyLastPlayedLevel = Level;
					break;
				}
			}
			
		}

		internal static void UpdateBestLivesAndCoffees( int lives, int coffees )
		{
			if (Level < 0 || Level >= NumLevels)
			{
				return;
			}

			// A result beats the stored best with more lives, or with equal lives and more
			// coffees; it is only staged here until ApplyBestLivesAndCoffees.
			if ( lives > Data.BestLives[Level] || (lives == Data.BestLives[Level] && coffees > Data.BestCoffees[Level]) )
			{
				TempBestLives[Level] = lives;
				TempBestCoffees[Level] = coffees;
			}
		}

		internal static void UpdateNextLevelBestLivesAndCoffees(int lives, int coffees)
		{
			if (Level+1 < 0 || Level+1 >= NumLevels)
			{
				return;
			}

			if (lives > Data.BestLives[Level+1] || (lives == Data.BestLives[Level+1] && coffees > Data.BestCoffees[Level+1]))
			{
				TempBestLives[Level+1] = lives;
				TempBestCoffees[Level+1] = coffees;
			}
		}

		internal static void ApplyBestLivesAndCoffees()
		{
			for (int i = 0; i < NumLevels; ++i )
			{
				// Lives and coffees are always staged together, so checking coffees alone is
				// enough.
				if (TempBestCoffees[i] != NotSet)
				{
					Data.BestLives[i] = TempBestLives[i];
					Data.BestCoffees[i] = TempBestCoffees[i];

					TempBestLives[i] = NotSet;
					TempBestCoffees[i] = NotSet;
				}
			}
		}

		internal static void ClearTempBestLivesAndCoffees()
		{
			for (int i = 0; i < NumLevels; ++i) 
			{
				TempBestLives[i] = NotSet;
				TempBestCoffees[i] = NotSet;
			}	
		}

		internal static bool SetTime(int time)
		{
			if (Level < 0 || Level >= NumLevels)
			{
				return false;
			}

			// if the time is better, or it's never been set (NotSet), record the new best time.
			if (time < Data.BestTimes[Level] || Data.BestTimes[Level] == NotSet)
			{
				Data.BestTimes[Level] = time;
				return true;
			}
			return false;
		}


		internal static int BestTime()
		{
			if (Level < 0 || Level >= NumLevels)
			{
				return NotSet;
			}

			return Data.BestTimes[Level];
		}

		internal static void Unlock(int index)
		{
			if (index < 0 || index >= NumUnlocks)
			{
				return;
			}

			// Unlocking is idempotent: the pending message is raised only the first time.
			if (Data.Unlocks[index] == false)
			{
				Data.Unlocks[index] = true;
				Data.PendingUnlockMessages[index] = true;
			}
		}


		internal static bool AreUnlockMessagesPending()
		{
			foreach( bool b in Data.PendingUnlockMessages )
			{
				if ( b == true )
					return true;
			}
			return false;
		}

		internal static int LevelForMode()
		{
			switch( GameMode )
			{
				case EGameMode.Johnny:
				{
					return Level;
				}
				case EGameMode.JennyTraining:
				{
					// Training levels are reported as Level + 200, keeping them apart from the
					// 0–99 values of the other modes.
					return Level + 200;
				}
				case EGameMode.Jenny:
				{
					return Level;
				}
				default:
				{
					return 0;
				}
			}
		}

		internal static int NumLevelsForMode()
		{
			switch( GameMode )
			{
				case EGameMode.Johnny:
				{
					return NumLevels;
				}
				case EGameMode.JennyTraining:
				{
					return NumJennyTrainingLevels;
				}
				case EGameMode.Jenny:
				{
					return NumLevels;
				}
				default:
				{
					return 0;
				}
			}
		}

		#region Save/Load
		internal static void Save(System.IO.FileStream stream)
		{
			// Field order here must match Load exactly; changing the layout means raising
			// SAVE_VERSION.
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);		
			
			writer.Write(SAVE_VERSION);
			writer.Write(Data.JohnnyMaxLevel);
			writer.Write(Data.JennyTrainingMaxLevel);
			writer.Write(Data.JennyMaxLevel);

			for (int i = 0; i < NumLevels; ++i)
			{
				writer.Write(Data.BestLives[i]);
				writer.Write(Data.BestCoffees[i]);
				writer.Write(Data.BestTimes[i]);
			}
			
			for (int i = 0; i < NumUnlocks; ++i)
			{
				writer.Write(Data.Unlocks[i]);
				writer.Write(Data.PendingUnlockMessages[i]);
			}

			for (int i = 0; i < NumVolumes; ++i)
			{
				writer.Write(Data.Volumes[i]);
			}

			writer.Write(Data.ScreenScale);

			Data.Stats.Save(writer);

			// Closing the BinaryWriter also closes the stream passed in.
			writer.Close();

			// copy data so next time we can see if it's changed.
			OldData.CopyFrom(Data);
		}

		internal static void Load(System.IO.FileStream stream)
		{
			System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
			int version = reader.ReadInt32();

			// Newer versions are not rejected, only older ones.
			if (version < SAVE_VERSION)		// random failure to prevent loading of old versions (and fake data)
			{
				throw new Exception();
			}

			Data.JohnnyMaxLevel = reader.ReadInt32();
			Data.JennyTrainingMaxLevel = reader.ReadInt32();
			Data.JennyMaxLevel = reader.ReadInt32();

			for (int i = 0; i < NumLevels; ++i)
			{
				Data.BestLives[i] = reader.ReadInt32();
				Data.BestCoffees[i] = reader.ReadInt32();
				Data.BestTimes[i] = reader.ReadInt32();

				// the game shouldn't behave correctly with a value lower than 3 (e.g. it assumes there will be self brewed coffees)
				// maybe this should be robust, but it doesn't add that much to version check, for someone hacking their save.
				if (Data.BestLives[i] < 3)
				{
					Data.BestLives[i] = 3;
					Data.BestCoffees[i] = 0;
				}
			}
			for (int i = 0; i < NumUnlocks; ++i)
			{
				Data.Unlocks[i] = reader.ReadBoolean();
				Data.PendingUnlockMessages[i] = reader.ReadBoolean();
			}
			for (int i = 0; i < NumVolumes; ++i)
			{
				int volume = reader.ReadInt32();
				// Volumes go through SetVolume so loaded sound, music and voice levels reach the
				// audio system at once.
				SetVolume(i, volume);
			}

			Data.ScreenScale = reader.ReadInt32();

			Data.Stats.Load(reader);

			reader.Close();

			// After a load, each mode's last played level starts at its highest unlocked level.
			JohnnyLastPlayedLevel = Data.JohnnyMaxLevel;
			JennyTrainingLastPlayedLevel = Data.JennyTrainingMaxLevel;
			JennyLastPlayedLevel = Data.JennyMaxLevel;

			OldData.CopyFrom(Data);
		}


		//
		// if the data differs from the last saved or loaded data, begin a save. 
		//	
		public static void StartSaveIfNecessary(bool checkStats)
		{
			// The snapshot is refreshed before the save starts, so repeated calls without further
			// changes do not queue more saves.
			if (!OldData.Equals(Data))
			{
				OldData.CopyFrom(Data);
				// start thread save
				CSaveSystem.Instance.BeginSave();
			}
			else if (checkStats)
			{
				// With checkStats set, a difference found only in Stats also starts a save.
				if (!OldData.Stats.Equals(Data.Stats))
				{
					OldData.CopyFrom(Data);
					// start thread save
					CSaveSystem.Instance.BeginSave();
				}
			}
		}

		//
		// save that saves the current level's replay.
		//
		internal static void StartSaveWithReplay(DALRIRENRebirth.Extras.CReplay replay)
		{
			// Unlike StartSaveIfNecessary, this always starts a save, since the replay must be
			// written.
			if (!OldData.Equals(Data))
			{
				OldData.CopyFrom(Data);
			}

			LevelHasReplay[Level] = true;
			CSaveSystem.Instance.BeginSave(replay, Level);
		}

		#endregion

		//
		// adjust the volume setting.
		//
		public static void SetVolume( int index, int volume )
		{
			// Volumes are 0–10 and map to 0.0–1.0 for audio; slot 2 is only stored.
			Data.Volumes[index] = volume;

			if (index == 0)
			{
				CAudio.Instance.SetSoundVolume(volume / 10.0f);
			}
			if (index == 1)
			{
				CAudio.Instance.SetMusicVolume(volume / 10.0f);
			}
			if (index == 3)
			{
				CAudio.Instance.SetVoiceVolume(volume / 10.0f);
			}
		}

		#region Replays
		//
		// for level select, build a list of existing replays
		//
		public static void BuildReplayListFromFiles()
		{
			// Fills LevelHasReplay for the first NumLevels levels from the replay files found.
			CSaveSystem.Instance.CheckReplayExistence( ref LevelHasReplay, NumLevels );
		}
		
		internal static bool GetLevelHasReplay( int level )
		{
			if (level < 0 || level >= NumLevels)
			{
				return false;
			}
				
			return LevelHasReplay[level];
		}

		#endregion

		internal static void UndoStatsChanges()
		{
			// Restores the stats from the last saved or loaded snapshot, dropping unsaved changes.
			Data.Stats.CopyFrom( OldData.Stats );
		}
	}
}
