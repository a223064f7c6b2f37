/*
 * Continue lets walking go on; any other value stops it.
 */
namespace GalaxyReimagined.Behaviors;

internal enum BehaviorEventResult
{
   Continue,
   TerminateAndUpdateAgain,
   Terminate,
}
