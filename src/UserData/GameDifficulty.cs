/*
 * Easy is zero, so an unassigned GameDifficulty field holds Easy.
 */
namespace GalaxyReimagined.UserData;

internal enum GameDifficulty
{
    Easy,
    Normal,
    Hard,
}
