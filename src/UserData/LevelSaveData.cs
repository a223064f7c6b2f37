/*
 * Holds one level's saved progress: completion, score and item flags, plus fixed-size collectible
 * arrays whose true entries are counted when read.
 */
using System.Linq;
namespace GalaxyReimagined.UserData; 
class LevelSaveData {
	public bool Completed;
	public int HighScore;
	public bool NoCheckpoints;
	public bool Perfect;
	/// <summary>
	/// The count is recomputed on each read, so three true entries in Gnosticenes give 3.
	/// </summary>
	public int GnosticeneCount => Gnosticenes.Count(g => g);
	public int BatteryCount => Batteries.Count(b => b);
	public int FuseCount => Fuses.Count(f => f);
	public bool Pogo;
	public bool Stunner;
	public bool Wetsuit;
	public bool GrapplingHook;
	public bool RadarChip;
	public bool HasMooned;

	public readonly bool[] Gnosticenes = new bool[8];
	public readonly bool[] Batteries = new bool[16];
	public readonly bool[] Fuses = new bool[4];
}
