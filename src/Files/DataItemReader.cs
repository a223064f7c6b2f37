/*
 * Parses text lines into a tree of DataItem nodes. Each loader turns its input into a string array
 * and hands it to one recursive routine that shares a single line index across nesting levels. A
 * section-begin line adds a section child and recurses, an end line returns to the caller, and
 * blank or comment lines are skipped. Every other line becomes a child split at its first space.
 * Leading whitespace is removed before parsing, so indentation does not affect structure.
 */
namespace GalaxyReimagined.Files;

internal static class DataItemReader
{
    public static DataItem LoadFromFile(string filename)
    {
        return LoadFromStrings(File.ReadAllLines(filename));
    }

    public static DataItem LoadFromStream(Stream stream)
    {
        var lines = new List<string>();

        using (var reader = new StreamReader(stream))
        {
            while (!reader.EndOfStream)
            {
                lines.Add(reader.ReadLine() ?? "");
            }
            return LoadFromStrings(lines);
        }
    }

    public static DataItem LoadFromStrings(IEnumerable<string> strings)
    {
        // An array input is used as is, and any other sequence is copied once.
        var lines = (strings as string[]) ?? strings.ToArray();
        var results = new DataItem();
        var index = 0;

        InternalLoadFromStrings(results, lines, ref index);

        return results;
    }

    /// <summary>
    /// index is passed by ref, so a nested call leaves it just past its end line and the caller
    /// resumes there. An unmatched end line at top level stops parsing.
    /// </summary>
    private static void InternalLoadFromStrings(DataItem dst, string[] src, ref int index)
    {
        while (index < src.Length)
        {
            var line = src[index].TrimStart();

            index++;

            if (string.IsNullOrWhiteSpace(line))
            {
                continue;
            }

            if (line[0] == DataItemConstants.FILE_COMMENT_CHAR)
            {
                continue;
            }

            // The end marker is matched case-insensitively, and surrounding whitespace is ignored.
            if (line.TrimEnd().ToUpperInvariant() == DataItemConstants.FILE_END_SECTION)
            {
                break;
            }

            var dataItem = new DataItem();
            dst.Children.Add(dataItem);

            if (line[0] == DataItemConstants.FILE_BEGIN_SECTION_CHAR)
            {
                // Trailing spaces after the marker remain part of the identifier.
                dataItem.Identifier = line[1..];
                dataItem.IsSection = true;
                InternalLoadFromStrings(dataItem, src, ref index);
                continue;
            }

            // "Name Big Rock" gives the identifier "Name" and the value "Big Rock"; the value
            // keeps any later spaces.
            var separatorIndex = line.IndexOf(' ');

            if (separatorIndex < 0)
            {
                dataItem.Identifier = line;
            }
            else
            {
                dataItem.Identifier = line[..separatorIndex];
                dataItem.Value = line[(separatorIndex + 1)..];
            }
        }
    }
}
