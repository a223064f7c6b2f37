/*
 * Holds a recorded demo: level index, difficulty, starting checkpoint, end frame and a list of key
 * changes each tagged with a frame, and converts it to and from a DataItem tree. GetChangedKeys
 * returns the changes recorded for one frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaxyReimagined.Files;
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using GalaxyReimagined.UserData;

namespace GalaxyReimagined.Demos
{
	internal class Demo
	{
		private const string IDENTIFIER_LEVEL_INDEX = "LEVEL_INDEX";
		private const string IDENTIFIER_CHECKPOINT = "CHECKPOINT";
		private const string IDENTIFIER_DIFFICULTY = "DIFFICULTY";
		private const string IDENTIFIER_END_FRAME = "END_FRAME";

		/// <summary>
		/// Unordered after loading: entries come back grouped by key function, not by frame.
		/// </summary>
		public readonly List<DemoKeyEntry> Keys = new List<DemoKeyEntry>();
		public int LevelIndex;
		public int EndFrame;
		public GameDifficulty Difficulty;
		public CheckpointData Checkpoint;

		/// <summary>
		/// Returns a collection of every change to any key that occurred during the
		/// specified frame.
		/// </summary>
		public IEnumerable<KeyFunctions> GetChangedKeys(int frameIndex)
		{
			// Scans the whole list on each call; a frame with no changes yields an empty sequence.
			return Keys
				.Where(k => (k.Frame == frameIndex))
				.Select(k => k.Key);
		}

		public void SaveToDataItem(DataItem item)
		{
			// Saving requires a checkpoint; LoadFromDataItem always creates one, so a loaded demo
			// can be saved again.
			if (Checkpoint == null)
				throw new ArgumentException("Checkpoint not set");

			item.SetChildValueInt(IDENTIFIER_LEVEL_INDEX, LevelIndex);
			item.SetChildValueInt(IDENTIFIER_END_FRAME, EndFrame);
			item.SetChildValueEnum(IDENTIFIER_DIFFICULTY, Difficulty);
			Checkpoint.SaveToDataItem(item.GetOrAddChild(IDENTIFIER_CHECKPOINT));
			foreach (var key in Keys.OrderBy(k => k.Frame).ThenBy(k => k.Key))
			{
				// Each entry becomes its own child named after the key function with the frame as
				// value, so a name repeats once per change; sorting by frame then key makes the
				// output order repeatable.
				item.AddChildValueInt(key.Key.ToString(), key.Frame);
			}
		}

		public void LoadFromDataItem(DataItem item)
		{
			// Missing values fall back to level 0, end frame 0 and Normal difficulty.
			LevelIndex = item.GetChildValueInt(IDENTIFIER_LEVEL_INDEX, 0);
			EndFrame = item.GetChildValueInt(IDENTIFIER_END_FRAME, 0);
			Difficulty = item.GetChildValueEnum(IDENTIFIER_DIFFICULTY, GameDifficulty.Normal);
			Checkpoint = new CheckpointData();
			Checkpoint.LoadFromDataItem(item.GetOrAddChild(IDENTIFIER_CHECKPOINT));
			Keys.Clear();
			// Rebuilds Keys by collecting the children named after each key function in turn, the
			// inverse of the save loop.
			foreach (var function in Utils.GetEnumValues<KeyFunctions>())
			{
				foreach (var keyItem in item.GetChildren(function.ToString()))
				{
					Keys.Add(new DemoKeyEntry(keyItem.ValueInt, function));
				}
			}
		}
	}
}
