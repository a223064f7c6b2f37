/*
 * Turns a DataItem tree into indented text lines in the format the reader parses. A recursive
 * method writes a node's value children first. It then writes each section as a begin marker with
 * its identifier, the section's contents one indent level deeper, and an end marker. The file and
 * stream methods only write out the resulting lines.
 */
namespace GalaxyReimagined.Files;

internal class DataItemWriter
{
    public static void SaveToFile(string filename, DataItem dataItem)
    {
        File.WriteAllLines(filename, SaveToStrings(dataItem).ToArray());
    }

    public static void SaveToStream(Stream stream, DataItem dataItem)
    {
        // Disposing the StreamWriter also closes the passed stream.
        using var writer = new StreamWriter(stream);
        foreach (var line in SaveToStrings(dataItem))
        {
            writer.WriteLine(line);
        }
    }

    public static List<string> SaveToStrings(DataItem dataItem)
    {
        var results = new List<string>();

        SaveToStringsInternal(results, dataItem, 0);

        return results;
    }

    private static void SaveToStringsInternal(List<string> dst, DataItem src, int indentLevel)
    {
        var indent = new string(' ', indentLevel * DataItemConstants.FILE_INDENT_SPACES);

        // Value children are always written before sections, so mixed children come back reordered
        // after a round trip.
        var childValues = src.Children.Where(c => !c.IsSection);
        var childSections = src.Children.Where(c => c.IsSection);

        foreach (var childValue in childValues)
        {
            // An empty value writes the identifier alone, and the reader then sets no value.
            if (childValue.Value == "")
            {
                dst.Add(indent + childValue.Identifier);
            }
            else
            {
                dst.Add(indent + childValue.Identifier + " " + childValue.Value);
            }
        }

        while (dst.Count > 0 && dst[^1].Trim() == "")
        {
            dst.RemoveAt(dst.Count - 1);
        }

        // This whitespace-only separator appears only when a node has both kinds of children, and
        // the reader skips it.
        if (childValues.Any() && childSections.Any())
        {
            dst.Add(indent);
        }

        // The countdown puts a blank line between sections but not after the last one; three
        // sections get two blanks.
        var sectionCount = childSections.Count();
        foreach (var childSection in childSections)
        {
            sectionCount--;
            dst.Add(indent + DataItemConstants.FILE_BEGIN_SECTION_CHAR + childSection.Identifier);
            SaveToStringsInternal(dst, childSection, indentLevel + 1);
            dst.Add(indent + DataItemConstants.FILE_END_SECTION);
            if (sectionCount > 0)
            {
                dst.Add("");
            }
        }
    }
}
