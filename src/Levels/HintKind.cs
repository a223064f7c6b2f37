/*
 * Names hint kinds: none, collectible, tool, progress and secret.
 */
namespace GalaxyReimagined.Levels;

internal enum HintKind
{
   None,
   Collectible,
   Tool,
   Progress,
   Secret,
}
