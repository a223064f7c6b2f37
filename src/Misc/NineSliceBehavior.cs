/*
 * Names two nine-slice fill modes: tile or stretch.
 */
namespace GalaxyReimagined.Misc;

public enum NineSliceBehavior
{
   Tile,
   Stretch,
}
