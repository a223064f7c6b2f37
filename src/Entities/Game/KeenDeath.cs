/*
 * Names Keen death kinds: normal, dopefish, or forced to one side.
 */
namespace GalaxyReimagined.Entities.Game;

internal enum KeenDeath
{
   Normal,
   Dopefish,
   ForceLeft,
   ForceRight,
}
