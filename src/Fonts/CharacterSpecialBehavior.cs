/*
 * Names special character roles: wrap point, whitespace, and two newline kinds.
 */
namespace GalaxyReimagined.Fonts;

public enum CharacterSpecialBehavior
{
   None,
   AllowWrapAfter,
   Whitespace,
   Newline,
   AltNewline,
}
