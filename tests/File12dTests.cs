/*
 * Exercises the polling helpers against real temp files: a file held open with no sharing, a flag
 * file removed from a background task, and a small folder tree that is listed and then deleted.
 * Each test works in its own folder named by a new GUID.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using _FileUtils12d;
using Xunit;

public class File12dTests
{
    private static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        return folder;
    }

    [Fact]
    public void WaitOnFileTimesOutWhileHeldAndReturnsOnceReleased()
    {
        string file = Path.Combine(NewFolder(), "page.prt");
        // FileShare.None makes every exclusive open in wait_on_file fail with an IOException until
        // this stream is disposed.
        FileStream held = new FileStream(file, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

        Assert.Throws<TimeoutException>(() => File12d.wait_on_file(ref file, 200, 20, true));
        Assert.False(File12d.wait_on_file(ref file, 200, 20, false));

        // The release fires about 200 ms later on a pool thread, so the 10 s wait below sees some
        // failed polls and then succeeds.
        Task.Delay(200).ContinueWith(t => held.Dispose());
        Assert.True(File12d.wait_on_file(ref file, 10000, 20, true));
    }

    [Fact]
    public void WaitOnFileToGoReturnsWhenDeletedAndTimesOutWhileItStays()
    {
        string flag = Path.Combine(NewFolder(), "flag");
        File.WriteAllText(flag, "");

        Assert.Throws<TimeoutException>(() => File12d.wait_on_file_to_go(ref flag, 200, 20));

        Task.Delay(200).ContinueWith(t => File.Delete(flag));
        Assert.True(File12d.wait_on_file_to_go(ref flag, 10000, 20));
    }

    [Fact]
    public void ListsOnlyTheMatchingPagesQuotedInNameOrderThenDeletesTheFolder()
    {
        DirectoryInfo folder = new DirectoryInfo(NewFolder());
        // d.tmp in the subfolder matches the pattern but is left out because recursive is false,
        // and c.txt fails the pattern.
        foreach (string name in new[] { "b.tmp", "a.tmp", "c.txt", Path.Combine("sub", "d.tmp") })
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder.FullName, name)));
            File.WriteAllText(Path.Combine(folder.FullName, name), name);
        }

        string expected = "\"" + Path.Combine(folder.FullName, "a.tmp") + "\" \"" + Path.Combine(folder.FullName, "b.tmp") + "\"";
        Assert.Equal(expected, File12d.list_files_in_folder(ref folder, "*.tmp", false));

        Assert.True(File12d.wait_on_delete_folder(ref folder, 5000, 50));
        Assert.False(Directory.Exists(folder.FullName));
    }
}
