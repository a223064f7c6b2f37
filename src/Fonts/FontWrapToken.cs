/*
 * Holds one text piece for wrapping and whether it is whitespace.
 */
namespace GalaxyReimagined.Fonts;

internal struct FontWrapToken
{
   public string Text;
   public bool IsWhitespace;
}
