/*
 * Names four goplat kinds: Grey, Red, Pink and Yellow.
 */
namespace GalaxyReimagined.Entities.Game;

internal enum GoplatKind
{
   Grey,
   Red,
   Pink,
   Yellow,
}
