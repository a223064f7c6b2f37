/*
 * Names three gravity modes: Ignore, Suspend and Active.
 */
namespace GalaxyReimagined.Entities;

internal enum ApplyGravityState
{
   Ignore,
   Suspend,
   Active,
}
