/*
 * Holds the data-file markers for comments and section start and end, plus the indent width in
 * spaces.
 */
namespace GalaxyReimagined.Files;

internal static class DataItemConstants
{
   public const char FILE_COMMENT_CHAR = '#';
   public const char FILE_BEGIN_SECTION_CHAR = '$';
   public const string FILE_END_SECTION = "$END";
   public const int FILE_INDENT_SPACES = 2;
}
