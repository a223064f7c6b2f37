/*
 * Holds one coordinate with a low and a high cutoff.
 */
namespace GalaxyReimagined.Levels;

internal struct ScrollBlock
{
   public int Coordinate;
   public int CutoffLow;
   public int CutoffHigh;
}
