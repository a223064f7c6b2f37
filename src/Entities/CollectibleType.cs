/*
 * Names collectible kinds, with None and Blank besides three item types.
 */
namespace GalaxyReimagined.Entities;

internal enum CollectibleType
{
   None,
   Gnosticenes,
   Batteries,
   Fuses,
   Blank,
}
