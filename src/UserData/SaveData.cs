using GalaxyReimagined.Files;
using GalaxyReimagined.Levels;
using GalaxyReimagined.Misc;
using GalaxyReimagined.Tilemaps;
using Microsoft.Xna.Framework;
namespace GalaxyReimagined.UserData;

/// <summary>
/// One save slot's progress. SaveSlot and EnableHints are not part of the file and survive Clear and LoadFromFile.
/// </summary>
internal class SaveData {
	public static readonly int[] IGNORE_IN_PERCENT_LEVELS = ExtConstants.GetIntArrayConstant(ExtConstantKind.IgnoreInPercentLevels);
	public static readonly int[] BEYOND_100_PERCENT_LEVELS = ExtConstants.GetIntArrayConstant(ExtConstantKind.OverPercentLevels);
	/// <summary>
	/// The best achievable result per level, filled by LoadIdealSaveData; levels without a file have no entry.
	/// </summary>
	public static readonly Dictionary<int, LevelSaveData> IdealSaveData = new();

	// Point values by StatsDump.POINT_ICONS index / 3.
	internal static readonly int[] POINT_VALUES = { 100, 200, 500, 1000, 2000, 5000 };

	private const string KEY_CURRENT_LEVEL = "CURRENT_LEVEL";
	private const string KEY_DIFFICULTY = "DIFFICULTY";
	private const string KEY_LAST_MAP_POSITION = "LAST_MAP_POSITION";
	private const string KEY_LIVES_LOST = "LIVES_LOST";
	private const string KEY_DEATHS = "DEATHS";
	private const string KEY_EVENT = "EVENT";
	private const string KEY_UNLOCKED_SECRET = "UNLOCKED_SECRET";
	private const string KEY_SECRET_TRIGGER = "SECRET_TRIGGER";
	private const string KEY_CHECKPOINT = "CHECKPOINT";
	private const string KEY_LEVEL = "LEVEL";
	private const string KEY_INDEX = "INDEX";

	public int SaveSlot = -1;
	public GameDifficulty Difficulty = GameDifficulty.Normal;
	public int CurrentLevel = Constants.NEW_GAME_START_LEVEL;
	public CheckpointData Checkpoint;
	public Point LastMapPosition;
	public readonly bool[] Events = new bool[Constants.EVENT_COUNT];
	public readonly bool[] UnlockedSecretLevels = new bool[Constants.SECRET_LEVEL_UNLOCK_COUNT];
	public readonly bool[] SecretTriggerOnMapLoad = new bool[Constants.SECRET_LEVEL_UNLOCK_COUNT];
	public int LivesLostCount;
	public int DeathCount;
	/// <summary>
	/// A setting, saved by SettingsData rather than in the save file.
	/// </summary>
	public bool EnableHints = true;

	private readonly Dictionary<int, LevelSaveData> _Levels = new();

	/// <summary>
	/// The record for a level, created empty on first access.
	/// </summary>
	public LevelSaveData this[int level] {
		get {
			if (!_Levels.TryGetValue(level, out LevelSaveData data)) {
				_Levels[level] = data = new LevelSaveData();
			}
			return data;
		}
	}

	private static IEnumerable<int> RegularLevels => IdealSaveData.Keys.Where(l => !IGNORE_IN_PERCENT_LEVELS.Contains(l) && !BEYOND_100_PERCENT_LEVELS.Contains(l));

	/// <summary>
	/// Every achievement slot of a level in a fixed order, so an ideal record and a save record can be compared index by index.
	/// </summary>
	private static bool[] GetAchievements(LevelSaveData d) => [d.Completed, d.NoCheckpoints, d.Perfect, d.Pogo, d.Stunner, d.Wetsuit, d.GrapplingHook, d.RadarChip, .. d.Gnosticenes, .. d.Batteries, .. d.Fuses];

	/// <summary>
	/// Achievements over the ideal ones of the regular levels; secret levels only add to the top, so this can pass 100.
	/// </summary>
	public int CompletionPercent {
		get {
			int achieved = 0, possible = 0;
			foreach (var (level, ideal) in IdealSaveData) {
				if (IGNORE_IN_PERCENT_LEVELS.Contains(level)) {
					continue;
				}
				bool[] idealFlags = GetAchievements(ideal);
				if (!BEYOND_100_PERCENT_LEVELS.Contains(level)) {
					possible += idealFlags.Count(f => f);
				}
				if (_Levels.TryGetValue(level, out LevelSaveData save)) {
					bool[] saveFlags = GetAchievements(save);
					achieved += idealFlags.Where((f, i) => f && saveFlags[i]).Count();
				}
			}
			return possible == 0 ? 0 : achieved * 100 / possible;
		}
	}

	/// <summary>
	/// All levels merged: flags and arrays OR-ed, high scores summed.
	/// </summary>
	public LevelSaveData GetCombinedData() {
		LevelSaveData result = new();
		foreach (LevelSaveData d in _Levels.Values) {
			result.Completed |= d.Completed;
			result.NoCheckpoints |= d.NoCheckpoints;
			result.Perfect |= d.Perfect;
			result.Pogo |= d.Pogo;
			result.Stunner |= d.Stunner;
			result.Wetsuit |= d.Wetsuit;
			result.GrapplingHook |= d.GrapplingHook;
			result.RadarChip |= d.RadarChip;
			result.HasMooned |= d.HasMooned;
			result.HighScore += d.HighScore;
			for (int i = 0; i < result.Gnosticenes.Length; i++) result.Gnosticenes[i] |= d.Gnosticenes[i];
			for (int i = 0; i < result.Batteries.Length; i++) result.Batteries[i] |= d.Batteries[i];
			for (int i = 0; i < result.Fuses.Length; i++) result.Fuses[i] |= d.Fuses[i];
		}
		return result;
	}

	/// <summary>
	/// Counts completed levels among the secret levels or the regular ones; with total, the size of that set instead.
	/// </summary>
	public int GetCompleteLevels(bool secret, bool total) {
		IEnumerable<int> levels = secret ? BEYOND_100_PERCENT_LEVELS.Distinct() : RegularLevels;
		return total ? levels.Count() : levels.Count(l => _Levels.TryGetValue(l, out LevelSaveData d) && d.Completed);
	}

	public int GetCompleteWithoutCheckpointLevels() {
		return RegularLevels.Count(l => _Levels.TryGetValue(l, out LevelSaveData d) && d.Completed && d.NoCheckpoints);
	}

	/// <summary>
	/// Resets all progress for a new game; SaveSlot and EnableHints are kept.
	/// </summary>
	public void Clear() {
		Difficulty = GameDifficulty.Normal;
		CurrentLevel = Constants.NEW_GAME_START_LEVEL;
		Checkpoint = null;
		LastMapPosition = Point.Zero;
		Array.Clear(Events);
		Array.Clear(UnlockedSecretLevels);
		Array.Clear(SecretTriggerOnMapLoad);
		LivesLostCount = 0;
		DeathCount = 0;
		_Levels.Clear();
	}

	/// <summary>
	/// Clears, then reads the file if it exists.
	/// </summary>
	public void LoadFromFile(string path) {
		Clear();
		if (!File.Exists(path)) {
			return;
		}
		DataItem root = DataItemReader.LoadFromFile(path);
		CurrentLevel = root.GetChildValueInt(KEY_CURRENT_LEVEL, Constants.NEW_GAME_START_LEVEL);
		Difficulty = root.GetChildValueEnum(KEY_DIFFICULTY, GameDifficulty.Normal);
		LastMapPosition = root.GetChildValuePoint(KEY_LAST_MAP_POSITION);
		LivesLostCount = root.GetChildValueInt(KEY_LIVES_LOST);
		DeathCount = root.GetChildValueInt(KEY_DEATHS);
		LoadIndices(root, KEY_EVENT, Events);
		LoadIndices(root, KEY_UNLOCKED_SECRET, UnlockedSecretLevels);
		LoadIndices(root, KEY_SECRET_TRIGGER, SecretTriggerOnMapLoad);
		DataItem checkpoint = root.GetChild(KEY_CHECKPOINT);
		if (checkpoint != null) {
			Checkpoint = new CheckpointData();
			Checkpoint.LoadFromDataItem(checkpoint);
		}
		foreach (DataItem item in root.GetChildren(KEY_LEVEL)) {
			LevelSaveData d = this[item.GetChildValueInt(KEY_INDEX)];
			d.Completed = item.GetChildExists("COMPLETED");
			d.HighScore = item.GetChildValueInt("HIGH_SCORE");
			d.NoCheckpoints = item.GetChildExists("NO_CHECKPOINTS");
			d.Perfect = item.GetChildExists("PERFECT");
			d.Pogo = item.GetChildExists("POGO");
			d.Stunner = item.GetChildExists("STUNNER");
			d.Wetsuit = item.GetChildExists("WETSUIT");
			d.GrapplingHook = item.GetChildExists("GRAPPLING_HOOK");
			d.RadarChip = item.GetChildExists("RADAR_CHIP");
			d.HasMooned = item.GetChildExists("MOONED");
			LoadIndices(item, "GNOSTICENE", d.Gnosticenes);
			LoadIndices(item, "BATTERY", d.Batteries);
			LoadIndices(item, "FUSE", d.Fuses);
		}
	}

	public void SaveToFile(string path) {
		DataItem root = new();
		root.SetChildValueInt(KEY_CURRENT_LEVEL, CurrentLevel);
		root.SetChildValueEnum(KEY_DIFFICULTY, Difficulty);
		root.SetChildValuePoint(KEY_LAST_MAP_POSITION, LastMapPosition);
		root.SetChildValueInt(KEY_LIVES_LOST, LivesLostCount);
		root.SetChildValueInt(KEY_DEATHS, DeathCount);
		SaveIndices(root, KEY_EVENT, Events);
		SaveIndices(root, KEY_UNLOCKED_SECRET, UnlockedSecretLevels);
		SaveIndices(root, KEY_SECRET_TRIGGER, SecretTriggerOnMapLoad);
		Checkpoint?.SaveToDataItem(root.AddChildSectionDataItem(KEY_CHECKPOINT));
		foreach (var (level, d) in _Levels.OrderBy(kvp => kvp.Key)) {
			DataItem item = new() { Identifier = KEY_LEVEL, IsSection = true };
			item.SetChildValueInt(KEY_INDEX, level);
			SaveFlag(item, "COMPLETED", d.Completed);
			if (d.HighScore != 0) item.SetChildValueInt("HIGH_SCORE", d.HighScore);
			SaveFlag(item, "NO_CHECKPOINTS", d.NoCheckpoints);
			SaveFlag(item, "PERFECT", d.Perfect);
			SaveIndices(item, "GNOSTICENE", d.Gnosticenes);
			SaveIndices(item, "BATTERY", d.Batteries);
			SaveIndices(item, "FUSE", d.Fuses);
			SaveFlag(item, "POGO", d.Pogo);
			SaveFlag(item, "STUNNER", d.Stunner);
			SaveFlag(item, "WETSUIT", d.Wetsuit);
			SaveFlag(item, "GRAPPLING_HOOK", d.GrapplingHook);
			SaveFlag(item, "RADAR_CHIP", d.RadarChip);
			SaveFlag(item, "MOONED", d.HasMooned);
			// Records that were only read (everything default) hold just the index and are not written.
			if (item.Children.Count > 1) {
				root.Children.Add(item);
			}
		}
		DataItemWriter.SaveToFile(path, root);
	}

	/// <summary>
	/// Fills IdealSaveData from every level file: all flags set, the sum of point items as the high score, and the
	/// collectibles and tools placed in the level. The flag's meaning is unknown and it is ignored.
	/// </summary>
	public static void LoadIdealSaveData(Tileset tileset, bool flag) {
		IdealSaveData.Clear();
		for (int i = 0; i < 100; i++) {
			string file = Views.LoadLevelView.FindLevelFilename(i);
			if (file == "") {
				continue;
			}
			var level = new Level(tileset);
			LevelFile.LoadLevelFromFile(file, level);
			LevelSaveData ideal = new() { Completed = true, NoCheckpoints = true, Perfect = true };
			foreach (LevelIcon icon in level.Icons) {
				int pointIndex = Array.IndexOf(Debugging.StatsDump.POINT_ICONS, icon.Value);
				if (pointIndex >= 0) {
					ideal.HighScore += POINT_VALUES[pointIndex / Constants.POINT_ITEM_VARIANTS];
				}
				bool[] collectibles = icon.Value switch {
					IconValues.Gnosticene => ideal.Gnosticenes,
					IconValues.Battery => ideal.Batteries,
					IconValues.Fuse => ideal.Fuses,
					_ => null
				};
				if (collectibles != null) {
					int link = level.GetLinkAtTile(icon.Position.X, icon.Position.Y);
					if (link >= 0 && link < collectibles.Length) {
						collectibles[link] = true;
					}
				}
				ideal.Pogo |= icon.Value == IconValues.Pogo;
				ideal.Stunner |= icon.Value == IconValues.Stunner;
				ideal.Wetsuit |= icon.Value == IconValues.Wetsuit;
				ideal.GrapplingHook |= icon.Value == IconValues.GrapplingHook;
				ideal.RadarChip |= icon.Value == IconValues.RadarChip;
			}
			IdealSaveData[i] = ideal;
		}
	}

	private static void SaveFlag(DataItem item, string key, bool value) {
		// Flags are stored by key presence only.
		if (value) {
			item.GetOrAddChild(key);
		}
	}

	private static void SaveIndices(DataItem item, string key, bool[] values) {
		for (int i = 0; i < values.Length; i++) {
			if (values[i]) {
				item.AddChildValueInt(key, i);
			}
		}
	}

	private static void LoadIndices(DataItem item, string key, bool[] values) {
		// Indices outside the array are ignored, so a changed constant does not break old files.
		foreach (DataItem child in item.GetChildren(key)) {
			if (child.ValueInt >= 0 && child.ValueInt < values.Length) {
				values[child.ValueInt] = true;
			}
		}
	}
}
