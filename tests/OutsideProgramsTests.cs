using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using static PGui.Tests.Plans;

namespace PGui.Tests;

public class UpdaterTests
{
    /// <summary>
    /// A server folder as the stand-in in stubs/update-server holds it; WebClient reads file://
    /// addresses, so no network is needed.
    /// </summary>
    private static (string Url, string RootPath) Server(params string[] versions)
    {
        var folder = NewFolder();
        var rootPath = "PGuiTest" + Guid.NewGuid().ToString("N");
        var root = folder.CreateSubdirectory(rootPath);
        File.WriteAllLines(Path.Combine(root.FullName, "versions.txt"), versions);
        foreach (var version in new[] { "1.2.0.0", "1.10.0.0" })
        {
            var files = root.CreateSubdirectory(version);
            // The list opens with a ';' line and an empty line before the two names, and the
            // updater's reading of files.txt has to pass over both.
            File.WriteAllLines(Path.Combine(files.FullName, "files.txt"), new[] { "; the file list", "", "readme.txt", "setup.exe" });
            // Each file holds its version in its text, which lets the assertions tell which folder
            // was downloaded.
            File.WriteAllText(Path.Combine(files.FullName, "setup.exe"), "setup " + version);
            File.WriteAllText(Path.Combine(files.FullName, "readme.txt"), "readme " + version);
        }
        // The address is that of the parent folder, not of the root; Updater gets the root name as
        // a separate argument.
        return (new Uri(folder.FullName).AbsoluteUri, rootPath);
    }

    private static Updater Check(string currentVersion, params string[] versions)
    {
        var (url, rootPath) = Server(versions);
        // The constructor starts the check on a thread, and the wait of up to 10 seconds on it
        // keeps HasUpdate and SetupFile from being read before the download ends.
        var updater = new Updater(url, rootPath, "versions.txt", currentVersion);
        ((Thread)typeof(Updater).GetField("_downloadThread", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(updater)).Join(10000);
        return updater;
    }

    [Fact]
    public void NewestVersionIsDownloadedAndItsFirstFileByNameIsTheSetup()
    {
        var updater = Check("1.0.0.0", "; version;file list", "1.2.0.0;1.2.0.0/files.txt", "1.10.0.0;1.10.0.0/files.txt", "0.9.0.0;0.9.0.0/files.txt");

        Assert.True(updater.HasUpdate);
        // Versions compare by number, part by part: 1.10 is newer than 1.2.
        Assert.Equal("1.10.0.0", updater.UpdateVersion);
        // The list is kept sorted, so the setup is the first file by name.
        Assert.Equal("readme.txt", updater.SetupFile.Name);
        Assert.Equal("readme 1.10.0.0", File.ReadAllText(updater.SetupFile.FullName));
        Assert.Equal("setup 1.10.0.0", File.ReadAllText(Path.Combine(updater.SetupFile.DirectoryName, "setup.exe")));
        // The temp path is normalised with GetFullPath so that the prefix check compares the same
        // form of the path.
        Assert.StartsWith(Path.GetFullPath(Path.GetTempPath()), updater.SetupFile.FullName);
    }

    [Fact]
    public void NoUpdateWhenNothingIsNewerOrTheServerCannotBeRead()
    {
        // The current version equals the newest one listed, and an equal version is not an update.
        Assert.False(Check("1.10.0.0", "1.2.0.0;1.2.0.0/files.txt", "1.10.0.0;1.10.0.0/files.txt").HasUpdate);

        // The root "missing" does not exist under the new folder, so versions.txt cannot be read;
        // the expected outcome is no update rather than an exception.
        var unreadable = new Updater(new Uri(NewFolder().FullName).AbsoluteUri, "missing", "versions.txt", "1.0.0.0");
        ((Thread)typeof(Updater).GetField("_downloadThread", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(unreadable)).Join(10000);
        Assert.False(unreadable.HasUpdate);
    }
}

public class ConfigFileTests
{
    [Fact]
    public void MissingFileIsWrittenWithTheDefaults()
    {
        // The "sub" folder does not exist yet, and the constructor is expected to create it along
        // with the file.
        var file = new FileInfo(Path.Combine(NewFolder().FullName, "sub", "PGui.ini"));
        var config = new ConfigFile(file);
        Assert.NotEmpty(config.InitProblems);
        // A '#' before a key writes the setting as disabled: editor and noEditorCheck start
        // disabled, the two update settings enabled.
        Assert.Equal(new[]
        {
            "#editor = notepad++.exe",
            "#noEditorCheck = False",
            "updateUrl = https://updates.example",
            "updateVersions = versions.txt",
        }, File.ReadAllLines(file.FullName));
    }

    [Fact]
    public void SettingsAreReadAndWrittenWithDisabledOnesAsComments()
    {
        // "# noEditorCheck" with a space after '#' still reads as a disabled setting that keeps
        // its value, and the unknown key is dropped when the file is written back.
        var file = Write(NewFolder(), "PGui.ini",
            "editor = myeditor.exe",
            "# noEditorCheck = True",
            "updateUrl = http://127.0.0.1:8000",
            "#updateVersions = other.txt",
            "unknown = 1");
        var config = new ConfigFile(file);

        Assert.True(config.editor.Enabled);
        Assert.Equal("myeditor.exe", config.editor.Value);
        Assert.False(config.noEditorCheck.Enabled);
        Assert.True(config.noEditorCheck.Value);
        Assert.Equal("http://127.0.0.1:8000", config.updateUrl.Value);
        Assert.False(config.updateVersions.Enabled);

        config.noEditorCheck.Enabled = true;
        // A text that is not a bool is written back as False.
        config.noEditorCheck.ValueString = "not a bool";
        config.WriteToFile();
        Assert.Equal(new[]
        {
            "editor = myeditor.exe",
            "noEditorCheck = False",
            "updateUrl = http://127.0.0.1:8000",
            "#updateVersions = other.txt",
        }, File.ReadAllLines(file.FullName));
    }
}

public class EditFormTests
{
    private static void Type(EditForm form, char key) =>
        typeof(EditForm).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance)!
                        .Invoke(form, new object[] { new KeyPressEventArgs(key) });

    [Fact]
    public void FileIsChosenByItsNumberAndZeroShowsAll()
    {
        var folder = NewFolder();
        var files = Enumerable.Range(1, 5).Select(i => Write(folder, $"f{i}.txtp", "")).ToList();
        using var form = new EditForm { Files = files };
        form.Show();

        Type(form, '2');
        Assert.Equal("f2.txtp", form.SelectedFile.Name);
        Assert.False(form.ShowAll);

        // Digits accumulate, so 2 then 1 make 21, which is past the five files.
        Type(form, '1');
        Assert.Null(form.SelectedFile);     // 21 is past the last file
        foreach (var digit in "345678901") Type(form, digit);
        Assert.Null(form.SelectedFile);     // 21345678901 is too long for a number

        form.Close();
        // A new form starts with no digits typed, so the earlier number does not carry over.
        using var again = new EditForm { Files = files };
        again.Show();
        Type(again, 'x');
        Assert.Null(again.SelectedFile);
        // Zero picks no file; it switches the form to show all of them.
        Type(again, '0');
        Assert.True(again.ShowAll);
        Assert.Null(again.SelectedFile);
    }
}

public class PollingFileSystemWatcherTests
{
    [Fact]
    public void ChangedIsRaisedWhenTheLastWriteTimeChanges()
    {
        var file = Write(NewFolder(), "plan.txtp", "title A");
        var watcher = new PGui.Util.PollingFileSystemWatcher(file);
        var changed = new ManualResetEventSlim();
        FileSystemEventArgs raised = null;
        watcher.Changed += (sender, e) => { raised = e; changed.Set(); };

        // While the file is untouched no event comes within 1.5 seconds, so the starting timestamp
        // does not count as a change.
        Assert.False(changed.Wait(1500));
        File.SetLastWriteTimeUtc(file.FullName, DateTime.UtcNow.AddMinutes(1));
        // The event must arrive within 3 seconds, which bounds how slowly the watcher may poll.
        Assert.True(changed.Wait(3000));
        Assert.Equal(file.FullName, raised.FullPath);

        // After Close, a further timestamp change raises nothing.
        watcher.Close();
        changed.Reset();
        File.SetLastWriteTimeUtc(file.FullName, DateTime.UtcNow.AddMinutes(2));
        Assert.False(changed.Wait(1500));
    }
}
