/*
 * Names hint conditions: level, event, tool and secret states, collectible counts per level or in
 * total, and another level's check.
 */
namespace GalaxyReimagined.Levels;

internal enum HintCriteriaKind
{
   LevelComplete,
   LevelNotComplete,
   EventTriggered,
   EventNotTriggered,
   ToolUnlocked,
   ToolNotUnlocked,
   SecretUnlocked,
   SecretNotUnlocked,
   LevelGnosticeneCount,
   LevelBatteryCount,
   LevelFuseCount,
   TotalGnosticeneCount,
   TotalBatteryCount,
   TotalFuseCount,
   OtherLevelCheck,
}
