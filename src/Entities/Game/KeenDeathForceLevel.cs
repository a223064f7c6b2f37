/*
 * Names death force levels, from none up to instant removal.
 */
namespace GalaxyReimagined.Entities.Game;

internal enum KeenDeathForceLevel
{
   None,
   IgnoreGracePeriod,
   IgnoreDying,
   InstantKill,
   InstantRemove,
}
