/*
 * Checks the name, path and URL rules of PathSecurityHelper against a temp subfolder that need not
 * exist, since the checks work on path strings.
 */
using DrawingCleanupTool.DAS.Client.Utils;
using System.IO;
using Xunit;

namespace DrawingCleanupTool.DAS.Client.Tests;

public class PathSecurityHelperTests
{
    private static readonly string Folder = Path.Combine(Path.GetTempPath(), "drawings");

    /// <summary>
    /// "plan..v2.dwg" passes because only the whole name ".." is refused; both separator kinds are
    /// refused on any platform.
    /// </summary>
    [Theory]
    [InlineData("plan.dwg", true)]
    [InlineData("plan..v2.dwg", true)]
    [InlineData("", false)]
    [InlineData("..", false)]
    [InlineData("sub/plan.dwg", false)]
    [InlineData("sub\\plan.dwg", false)]
    public void ChecksFileNames(string name, bool valid) => Assert.Equal(valid, PathSecurityHelper.IsValidFileName(name));

    [Fact]
    public void ChecksFilePathsAndUrlsAgainstTheirFolder()
    {
        var inside = Path.Combine(Folder, "plan.dwg");
        Assert.True(PathSecurityHelper.IsValidFilePath(inside, Folder));
        // Without a base folder, a relative path passes.
        Assert.True(PathSecurityHelper.IsValidFilePath("relative.dwg", null));
        Assert.False(PathSecurityHelper.IsValidFilePath(" ", null));
        // A ".." segment is refused even without a base folder.
        Assert.False(PathSecurityHelper.IsValidFilePath(Path.Combine(Folder, "..", "plan.dwg"), null));
        Assert.False(PathSecurityHelper.IsValidFilePath(Path.Combine(Path.GetTempPath(), "plan.dwg"), Folder));
        // This path starts with the folder's text but not with the folder plus a separator, which
        // is appended to the base to block such prefix matches.
        Assert.False(PathSecurityHelper.IsValidFilePath(Folder + "-other" + Path.DirectorySeparatorChar + "plan.dwg", Folder));

        Assert.True(PathSecurityHelper.IsValidFileUrl(inside, Folder));
        // A relative path passes the path rules but can't make an absolute URI.
        Assert.False(PathSecurityHelper.IsValidFileUrl("relative.dwg", null));
    }
}
