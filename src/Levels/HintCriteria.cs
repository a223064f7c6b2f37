/*
 * Pairs a hint criteria kind with up to two integer values.
 */
namespace GalaxyReimagined.Levels;

internal struct HintCriteria
{
   public HintCriteriaKind Kind;
   public int Value;
   public int SecondValue;
}
