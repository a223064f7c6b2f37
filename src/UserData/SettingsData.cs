/*
 * Moves settings between a settings DataItem tree and the live objects: CONTROLS into MappedInput,
 * AUDIO into AudioManager, and MISC into SaveData.EnableHints. Each Load method reads the tree and
 * falls back to defaults or current values when a section or key is missing. Each Save method
 * writes the same values under the same keys, so a saved tree loads back to the same state.
 * Control entries use the function name as the identifier and the input name as the value.
 */
using GalaxyReimagined.Audio;
using GalaxyReimagined.Files;
using GalaxyReimagined.Input;
using GalaxyReimagined.Misc;
using Microsoft.Xna.Framework.Input;
namespace GalaxyReimagined.UserData;

/// <summary>
/// Reads and writes the sections of config.txt that belong to input, audio and misc settings. Control entries are
/// "FUNCTION Key" lines, one per key, since one function can have several keys.
/// </summary>
internal static class SettingsData {
	private const string KEY_CONTROLS = "CONTROLS";
	private const string KEY_KEYBOARD = "KEYBOARD";
	private const string KEY_GAMEPAD = "GAMEPAD";
	private const string KEY_AUDIO = "AUDIO";
	private const string KEY_MUSIC_VOLUME = "MUSIC_VOLUME";
	private const string KEY_SOUND_VOLUME = "SOUND_VOLUME";
	private const string KEY_MISC = "MISC";
	private const string KEY_ENABLE_HINTS = "ENABLE_HINTS";

	/// <summary>
	/// Replaces both mappings; a missing subsection gives that device's defaults.
	/// </summary>
	public static void LoadControlMappings(DataItem file, MappedInput m) {
		// When CONTROLS is missing, the null-conditional reads leave both subsections null, so
		// both devices get their defaults.
		DataItem controls = file.GetChild(KEY_CONTROLS);
		DataItem keyboard = controls?.GetChild(KEY_KEYBOARD);
		DataItem gamepad = controls?.GetChild(KEY_GAMEPAD);
		if (keyboard == null) {
			ControlConfigHelpers.SetDefaultKeyboardControls(m);
		} else {
			// Clearing first makes the file's list replace the current bindings instead of merging
			// with them, so an empty subsection leaves that device with no bindings.
			m.KeyMappings.Clear();
			LoadMappings(keyboard, m.KeyMappings);
		}
		if (gamepad == null) {
			ControlConfigHelpers.SetDefaultGamepadControls(m);
		} else {
			m.ButtonMappings.Clear();
			LoadMappings(gamepad, m.ButtonMappings);
		}
	}

	public static void SaveControlMappings(DataItem file, MappedInput m) {
		DataItem controls = file.AddChildSectionDataItem(KEY_CONTROLS);
		SaveMappings(controls.AddChildSectionDataItem(KEY_KEYBOARD), m.KeyMappings);
		SaveMappings(controls.AddChildSectionDataItem(KEY_GAMEPAD), m.ButtonMappings);
	}

	public static void LoadAudioSettings(DataItem file, AudioManager a) {
		DataItem audio = file.GetOrAddChild(KEY_AUDIO);
		// A missing key keeps the current volume, since that value is passed as the default.
		a.Music.Volume = audio.GetChildValueFloat(KEY_MUSIC_VOLUME, a.Music.Volume);
		// A stored 1.5 loads as 1, and -0.2 loads as 0.
		a.Sound.Volume = Math.Clamp(audio.GetChildValueFloat(KEY_SOUND_VOLUME, a.Sound.Volume), 0f, 1f);
	}

	public static void SaveAudioSettings(DataItem file, AudioManager a) {
		DataItem audio = file.AddChildSectionDataItem(KEY_AUDIO);
		audio.SetChildValueFloat(KEY_MUSIC_VOLUME, a.Music.Volume);
		audio.SetChildValueFloat(KEY_SOUND_VOLUME, a.Sound.Volume);
	}

	public static void LoadMiscSettings(DataItem file, SaveData s) {
		DataItem misc = file.GetOrAddChild(KEY_MISC);
		// Stored as an int, so any non-zero value turns hints on.
		s.EnableHints = misc.GetChildValueInt(KEY_ENABLE_HINTS, s.EnableHints ? 1 : 0) != 0;
	}

	public static void SaveMiscSettings(DataItem file, SaveData s) {
		file.AddChildSectionDataItem(KEY_MISC).SetChildValueInt(KEY_ENABLE_HINTS, s.EnableHints ? 1 : 0);
	}

	private static void LoadMappings<T>(DataItem section, Dictionary<T, KeyFunctions> mappings) where T : struct, Enum {
		// Entries with an unknown function or input name are skipped; a repeated input keeps its last function.
		foreach (DataItem entry in section.Children) {
			// Both names are parsed case-insensitively, so "jump" and "JUMP" match the same
			// member.
			if (Enum.TryParse(entry.Identifier, true, out KeyFunctions function) && Enum.TryParse(entry.Value, true, out T input)) {
				mappings[input] = function;
			}
		}
	}

	private static void SaveMappings<T>(DataItem section, Dictionary<T, KeyFunctions> mappings) where T : struct, Enum {
		// Sorting by function keeps all the inputs of one function next to each other, in
		// KeyFunctions value order.
		foreach (var (input, function) in mappings.OrderBy(kvp => kvp.Value)) {
			section.AddChildValueEnum(function.ToString(), input);
		}
	}
}
