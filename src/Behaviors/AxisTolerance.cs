/*
 * Names three tolerance levels: Normal, MustBeExact and Fallback.
 */
namespace GalaxyReimagined.Behaviors;

internal enum AxisTolerance
{
   Normal,
   MustBeExact,
   Fallback,
}
