/*
 * Names Keen's starting states: facing, swimming, or on the map.
 */
namespace GalaxyReimagined.Entities.Game;

internal enum KeenCreationState
{
   NormalRight,
   NormalLeft,
   SwimmingRight,
   SwimmingLeft,
   Map,
}
