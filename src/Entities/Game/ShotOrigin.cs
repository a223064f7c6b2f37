/*
 * Names four shot sources: Keen, dart gun, plasma gun, spritefish.
 */
namespace GalaxyReimagined.Entities.Game;

internal enum ShotOrigin
{
   Keen,
   DartGun,
   PlasmaGun,
   Spritefish,
}
