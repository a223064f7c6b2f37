/*
 * Reads hint entries from the hints data file once and decides which hint kind, if any, a level
 * should show for the current save state. The static constructor turns each HINT section into a
 * HintEntry with a level index, a kind, a clear flag and a list of criteria, which it reads from
 * children named after each HintCriteriaKind label. GetLevelHintKind walks a level's entries in
 * file order, and all of an entry's criteria must hold for it to apply. Once a result is set, only
 * a matching clear entry can reset it to None, and after that later entries may set it again.
 * OtherLevelCheck criteria call GetLevelHintKind on other levels.
 */
using GalaxyReimagined.Files;
using GalaxyReimagined.Misc;
using GalaxyReimagined.UserData;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GalaxyReimagined.Levels
{
    /// <summary>
    /// Provides information about a possible hint to provide for a level.
    /// </summary>
    internal class HintEntry
    {
        /// <summary>
        /// The index of the level this hint is for.
        /// </summary>
        public int LevelIndex;

        /// <summary>
        /// The kind of hint this is.
        /// </summary>
        public HintKind Kind;

        /// <summary>
        /// If true, this hint tries to clear a previous hint in its place.
        /// </summary>
        public bool IsClear;

        /// <summary>
        /// The criteria that must be satisfied for this hint to be used.
        /// </summary>
        public readonly List<HintCriteria> Criteria = new List<HintCriteria>();
    }

    /// <summary>
    /// Holds information about how to decide what hints to display for a level.
    /// </summary>
    internal static class LevelHintCriteria
    {
        /// <summary>
        /// Section and child labels looked up in the hints file; a hint is a HINT section holding
        /// LEVEL_INDEX, KIND, an optional CLEAR and any number of criteria children.
        /// </summary>
        private const string KEY_HINT = "HINT";
        private const string KEY_LEVEL_INDEX = "LEVEL_INDEX";
        private const string KEY_KIND = "KIND";
        private const string KEY_CLEAR = "CLEAR";
        /// <summary>
        /// Filled once by the static constructor and only read afterwards. The runtime runs that
        /// constructor before the first use of this class, so the file is read on first access. If
        /// loading throws, that first access and every later one fail with a
        /// TypeInitializationException.
        /// </summary>
        private static List<HintEntry> _Criteria;

        static LevelHintCriteria()
        {
            _Criteria = new List<HintEntry>();

            // Load From File
            var hints = DataItemReader.LoadFromFile("data/hints.txt");
            // Entries are appended in file order, and GetLevelHintKind relies on that order to
            // decide which entry wins.
            foreach (var hint in hints.GetChildren(KEY_HINT))
            {
                var entry = new HintEntry();

                // Fetch generic data
                entry.LevelIndex = hint.GetChildValueInt(KEY_LEVEL_INDEX);
                // A missing KIND falls back to Progress.
                entry.Kind = hint.GetChildValueEnum<HintKind>(KEY_KIND, HintKind.Progress);
                // Only whether a CLEAR child exists matters; its value is never read.
                entry.IsClear = hint.GetChildExists(KEY_CLEAR);

                // Specific data through criteria stuff
                foreach (var criteriaKind in Enum.GetValues<HintCriteriaKind>())
                {
                    // Criteria are gathered one kind at a time, in the order Enum.GetValues
                    // returns, which is sorted by underlying value. So entry.Criteria is grouped
                    // by kind rather than kept in file order. ConvertEnumToFileLabel gives the
                    // child label, for example LevelComplete becomes Level_Complete.
                    foreach (var criteria in hint.GetChildren(Utils.ConvertEnumToFileLabel(criteriaKind)))
                    {
                        // Basically guess which type of criteria first
                        var criteriaData = default(HintCriteria);
                        // Value and SecondValue start at 0 and stay 0 wherever parsing below
                        // fails.
                        criteriaData.Kind = criteriaKind;

                        // Commas, tildes and spaces all separate numbers, so "3~7", "3,7" and "3
                        // 7" each give Value 3 and SecondValue 7. Split always returns at least
                        // one element, so the first check below always passes.
                        var splitValues = criteria.Value.Split(new char[] { ',', '~', ' ' });

                        // int.TryParse writes 0 when it fails, so a non-numeric first token such
                        // as a tool name leaves Value at 0 until the tool switch below replaces
                        // it.
                        if (splitValues.Length >= 1)
                            int.TryParse(splitValues[0], out criteriaData.Value);

                        if (splitValues.Length >= 2)
                            int.TryParse(splitValues[1], out criteriaData.SecondValue);

                        // Check exceptions
                        if (splitValues.Length >= 1)
                        {
                            // Tool criteria may name the tool instead of giving its number. Each
                            // name maps to the index that the tool switches in GetLevelHintKind
                            // read, and the match ignores case, so "Hook" gives 3. An unknown name
                            // keeps whatever TryParse produced.
                            if (criteriaKind == HintCriteriaKind.ToolUnlocked || criteriaKind == HintCriteriaKind.ToolNotUnlocked)
                            {
                                switch (splitValues[0].ToUpperInvariant())
                                {
                                    case "POGO":
                                        criteriaData.Value = 0;
                                        break;

                                    case "STUNNER":
                                        criteriaData.Value = 1;
                                        break;

                                    case "WETSUIT":
                                        criteriaData.Value = 2;
                                        break;

                                    case "HOOK":
                                        criteriaData.Value = 3;
                                        break;

                                    case "RADAR":
                                        criteriaData.Value = 4;
                                        break;
                                }
                            }
                        }

                        // Add
                        entry.Criteria.Add(criteriaData);
                    }
                }

                // Add hint
                _Criteria.Add(entry);
            }
        }

        /// <summary>
        /// Returns the given level hint kind for the given level.
        /// </summary>
        /// <param name="levelIndex">The level index.</param>
        /// <returns>If no hints are available, returns <see cref="HintKind.None"/>.</returns>
        public static HintKind GetLevelHintKind(int levelIndex, SaveData saveData, LevelSaveData combinedSaveData)
        {
            // None means no hint. It is returned as is when the level has no entries or none of
            // them match.
            HintKind result = HintKind.None;

            // Where keeps file order, which the replacement rule below depends on.
            foreach (var hint in _Criteria.Where(ci => ci.LevelIndex == levelIndex))
            {
                // If no hint kind is yet set, or this is a higher priority hint to be overwriting a hint_none
                if (result == HintKind.None || (hint.IsClear && hint.Kind == result))
                { 
                    // If this is a clearing hint, in which case it must be the same kind
                    if (!hint.IsClear || hint.Kind == result)
                    {
                        // Do final check on all criteria before setting the result
                        bool criteriaMet = true;
                        // Criteria are ANDed, and the loop stops at the first failure. An entry
                        // with no criteria always matches. Example: result is None, entry A
                        // (Progress, met) sets Progress, then entry B (Progress, clear, met)
                        // resets it to None, and then a later entry C of another kind can set its
                        // own kind.
                        foreach (var criteria in hint.Criteria)
                        {
                            switch (criteria.Kind)
                            {
                                case HintCriteriaKind.LevelComplete:
                                    // saveData is indexed by level index here, so criteria.Value
                                    // names the level whose completion is checked, not necessarily
                                    // the level being queried.
                                    if (!saveData[criteria.Value].Completed)
                                    {
                                        criteriaMet = false;
                                    }
                                    break;

                                case HintCriteriaKind.LevelNotComplete:
                                    if (saveData[criteria.Value].Completed)
                                    {
                                        criteriaMet = false;
                                    }
                                    break;

                                case HintCriteriaKind.EventTriggered:
                                    // criteria.Value is used as an index into the save's event
                                    // flags.
                                    if (!saveData.Events[criteria.Value])
                                    {
                                        criteriaMet = false;
                                    }
                                    break;

                                case HintCriteriaKind.EventNotTriggered:
                                    if (saveData.Events[criteria.Value])
                                    {
                                        criteriaMet = false;
                                    }
                                    break;

                                case HintCriteriaKind.ToolUnlocked:
                                    bool isUnlocked = false;
                                    // The numbers match the tool names parsed in the static
                                    // constructor: 0 Pogo, 1 Stunner, 2 Wetsuit, 3 GrapplingHook,
                                    // 4 RadarChip. Any other value leaves isUnlocked false, so the
                                    // criterion fails.
                                    switch (criteria.Value)
                                    {
                                        case 0:
                                            isUnlocked = combinedSaveData.Pogo;
                                            break;
                                        case 1:
                                            isUnlocked = combinedSaveData.Stunner;
                                            break;
                                        case 2:
                                            isUnlocked = combinedSaveData.Wetsuit;
                                            break;
                                        case 3:
                                            isUnlocked = combinedSaveData.GrapplingHook;
                                            break;
                                        case 4:
                                            isUnlocked = combinedSaveData.RadarChip;
                                            break;
                                    }

                                    if (!isUnlocked)
                                    {
                                        criteriaMet = false;
                                    }
                                    break;

                                case HintCriteriaKind.ToolNotUnlocked:
                                    // This is the inverse of ToolUnlocked, with the same index
                                    // mapping. An out-of-range value leaves isAlreadyUnlocked
                                    // false, so this criterion passes.
                                    bool isAlreadyUnlocked = false;
                                    switch (criteria.Value)
                                    {
                                        case 0:
                                            isAlreadyUnlocked = combinedSaveData.Pogo;
                                            break;
                                        case 1:
                                            isAlreadyUnlocked = combinedSaveData.Stunner;
                                            break;
                                        case 2:
                                            isAlreadyUnlocked = combinedSaveData.Wetsuit;
                                            break;
                                        case 3:
                                            isAlreadyUnlocked = combinedSaveData.GrapplingHook;
                                            break;
                                        case 4:
                                            isAlreadyUnlocked = combinedSaveData.RadarChip;
                                            break;
                                    }

                                    if (isAlreadyUnlocked)
                                    {
                                        criteriaMet = false;
                                    }
                                    break;

                                case HintCriteriaKind.SecretUnlocked:
                                    // criteria.Value is used as an index into the save's
                                    // secret-level unlock flags.
                                    if (!saveData.UnlockedSecretLevels[criteria.Value])
                                    {
                                        criteriaMet = false;
                                    }
                                    break;

                                case HintCriteriaKind.SecretNotUnlocked:
                                    if (saveData.UnlockedSecretLevels[criteria.Value])
                                    {
                                        criteriaMet = false;
                                    }
                                    break;

                                case HintCriteriaKind.LevelGnosticeneCount:
                                    // Per-level counts come from the level being queried, not from
                                    // criteria.Value, which holds only the threshold.
                                    int lgc = saveData[levelIndex].GnosticeneCount;
                                    // The sign of Value chooses the comparison. A negative -N
                                    // means at most N, zero means exactly none, and a positive N
                                    // means at least N. Example: Value -3 passes for counts 0 to
                                    // 3, and Value 2 passes for 2 or more. The same scheme repeats
                                    // for each count criterion below.
                                    switch (Math.Sign(criteria.Value))
                                    {
                                        case -1:
                                            if (lgc > Math.Abs(criteria.Value))
                                                criteriaMet = false;
                                            break;

                                        case 0:
                                            if (lgc != 0)
                                                criteriaMet = false;
                                            break;

                                        case 1:
                                            if (lgc < criteria.Value)
                                                criteriaMet = false;
                                            break;
                                    }
                                    break;

                                case HintCriteriaKind.LevelBatteryCount:
                                    // Same sign-based comparison, applied to this level's battery
                                    // count.
                                    int lbc = saveData[levelIndex].BatteryCount;
                                    switch (Math.Sign(criteria.Value))
                                    {
                                        case -1:
                                            if (lbc > Math.Abs(criteria.Value))
                                                criteriaMet = false;
                                            break;

                                        case 0:
                                            if (lbc != 0)
                                                criteriaMet = false;
                                            break;

                                        case 1:
                                            if (lbc < criteria.Value)
                                                criteriaMet = false;
                                            break;
                                    }
                                    break;

                                case HintCriteriaKind.LevelFuseCount:
                                    // Same sign-based comparison, applied to this level's fuse
                                    // count.
                                    int lfc = saveData[levelIndex].FuseCount;
                                    switch (Math.Sign(criteria.Value))
                                    {
                                        case -1:
                                            if (lfc > Math.Abs(criteria.Value))
                                                criteriaMet = false;
                                            break;

                                        case 0:
                                            if (lfc != 0)
                                                criteriaMet = false;
                                            break;

                                        case 1:
                                            if (lfc < criteria.Value)
                                                criteriaMet = false;
                                            break;
                                    }
                                    break;

                                case HintCriteriaKind.TotalGnosticeneCount:
                                    // Total counts come from combinedSaveData instead of the
                                    // per-level entry in saveData.
                                    int tgc = combinedSaveData.GnosticeneCount;
                                    switch (Math.Sign(criteria.Value))
                                    {
                                        case -1:
                                            if (tgc > Math.Abs(criteria.Value))
                                                criteriaMet = false;
                                            break;

                                        case 0:
                                            if (tgc != 0)
                                                criteriaMet = false;
                                            break;

                                        case 1:
                                            if (tgc < criteria.Value)
                                                criteriaMet = false;
                                            break;
                                    }
                                    break;

                                case HintCriteriaKind.TotalBatteryCount:
                                    // Same sign-based comparison, applied to the combined battery
                                    // total.
                                    int tbc = combinedSaveData.BatteryCount;
                                    switch (Math.Sign(criteria.Value))
                                    {
                                        case -1:
                                            if (tbc > Math.Abs(criteria.Value))
                                                criteriaMet = false;
                                            break;

                                        case 0:
                                            if (tbc != 0)
                                                criteriaMet = false;
                                            break;

                                        case 1:
                                            if (tbc < criteria.Value)
                                                criteriaMet = false;
                                            break;
                                    }
                                    break;

                                case HintCriteriaKind.TotalFuseCount:
                                    // Same sign-based comparison, applied to the combined fuse
                                    // total.
                                    int tfc = combinedSaveData.FuseCount;
                                    switch (Math.Sign(criteria.Value))
                                    {
                                        case -1:
                                            if (tfc > Math.Abs(criteria.Value))
                                                criteriaMet = false;
                                            break;

                                        case 0:
                                            if (tfc != 0)
                                                criteriaMet = false;
                                            break;

                                        case 1:
                                            if (tfc < criteria.Value)
                                                criteriaMet = false;
                                            break;
                                    }
                                    break;

                                case HintCriteriaKind.OtherLevelCheck:
                                    bool anyOtherChecksCheckOut = false;
                                    // Value to SecondValue is an inclusive range of level indices,
                                    // so "3~5" checks levels 3, 4 and 5. A single number such as
                                    // "5" leaves SecondValue at 0, so the range is empty and the
                                    // criterion fails.
                                    for (int i = criteria.Value; i <= criteria.SecondValue; i++)
                                    { 
                                        // The criterion passes if any level in the range currently
                                        // resolves to the same hint kind as this entry. That check
                                        // evaluates those levels' own entries in full through this
                                        // same method.
                                        if (GetLevelHintKind(i, saveData, combinedSaveData) == hint.Kind)
                                        {
                                            anyOtherChecksCheckOut = true;
                                            break;
                                        }
                                    }

                                    if (!anyOtherChecksCheckOut)
                                    {
                                        criteriaMet = false;
                                    }
                                    break;

                                default:
                                    // A criteria kind with no case here throws only when an entry
                                    // using that kind is evaluated, not when the file is loaded.
                                    throw new NotImplementedException();
                            }

                            // Break if criteriaMet has become false
                            if (!criteriaMet)
                                break;
                        }

                        // Set result; a clear hint removes the hint of its kind
                        if (criteriaMet)
                        {
                            // A clear entry that matches resets the result to None, which lets a
                            // later entry in file order set a new hint.
                            result = hint.IsClear ? HintKind.None : hint.Kind;
                        }
                    }
                }
            }

            // The result is the state left after all of the level's entries have been considered
            // in order.
            return result;
        }
    }
}
