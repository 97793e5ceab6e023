/*
 * Checks that ListFiles keeps only files with a supported extension, accepting "B.DXF" in upper
 * case, and skips names that DrawingModel refuses.
 */
using DrawingCleanupTool.DAS.Client.Services;
using System.IO;
using System.Linq;
using Xunit;

namespace DrawingCleanupTool.DAS.Client.Tests;

public class DrawingServiceTests
{
    [Fact]
    public async Task ListsTheFolderDrawingsWithASupportedExtensionAndAValidName()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        var names = new[] { "a.dwg", "B.DXF", "c.txt" };
        // Only where '/' is the separator can a backslash appear in a real file name.
        if (Path.DirectorySeparatorChar == '/')
        {
            names = names.Append("e\\f.dwg").ToArray(); // a valid name on Linux that DrawingModel refuses as a path
        }
        foreach (var name in names)
        {
            File.WriteAllText(Path.Combine(folder, name), name);
        }

        var drawings = await new DrawingService().ListFiles(folder);

        Assert.Equal(new[] { "a.dwg", "B.DXF" }, drawings.Select(d => d.Name).OrderBy(n => n));
        // Each full name is the folder plus the name.
        Assert.All(drawings, d => Assert.Equal(Path.Combine(folder, d.Name), d.FullName));
    }
}
