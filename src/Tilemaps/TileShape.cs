/*
 * Normal is zero and the default. The twelve slope members split into six Above and six Below
 * variants.
 */
namespace GalaxyReimagined.Tilemaps;

internal enum TileShape
{
    Normal,
    SlopeAboveLowToHigh,
    SlopeAboveLowToMid,
    SlopeAboveMidToHigh,
    SlopeAboveHighToLow,
    SlopeAboveHighToMid,
    SlopeAboveMidToLow,
    SlopeBelowLowToHigh,
    SlopeBelowLowToMid,
    SlopeBelowMidToHigh,
    SlopeBelowHighToLow,
    SlopeBelowHighToMid,
    SlopeBelowMidToLow,
}
