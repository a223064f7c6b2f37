/*
 * Names constant kinds for new-game levels, the final level, secret unlocks, second and third
 * world thresholds by gnosticenes and batteries, and percentage level lists.
 */
namespace GalaxyReimagined.Misc;

internal enum ExtConstantKind
{
   NewGameStartLevel,
   NewGameMapLevel,
   FinalLevel,
   FootSecretUnlock,
   MapUpSecretUnlocks,
   MapRightSecretUnlocks,
   MapDownSecretUnlocks,
   MapLeftSecretUnlocks,
   SecretUnlocks,
   GnosticenesUnlockSecondWorld,
   BatteriesUnlockSecondWorld,
   GnosticenesUnlockThirdWorld,
   BatteriesUnlockThirdWorld,
   IgnoreInPercentLevels,
   OverPercentLevels,
}
