using PGui.Elements;
using Xunit;

// LogManager, PGui's folder in CommonApplicationData and the X display are shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PGui.Tests;

/// <summary>
/// Writes plan files into a folder of their own and parses them as the program does.
/// </summary>
internal static class Plans
{
    public static DirectoryInfo NewFolder()
    {
        var folder = new DirectoryInfo(Path.Combine(Path.GetTempPath(), "pgui-tests", Guid.NewGuid().ToString("N")));
        folder.Create();
        return folder;
    }

    public static FileInfo Write(DirectoryInfo folder, string name, params string[] lines)
    {
        var file = new FileInfo(Path.Combine(folder.FullName, name));
        File.WriteAllLines(file.FullName, lines);
        return file;
    }

    public static ProjectPlanParser Parse(params string[] lines) =>
        new(Write(NewFolder(), "plan.txtp", lines));

    public static IEnumerable<ThemeItem> AllItems(this ProjectPlanParser parser) =>
        parser.Themes.SelectMany(theme => theme.ItemList);

    public static ThemeItem Item(this ProjectPlanParser parser, string text) =>
        parser.AllItems().Single(item => item.Text == text);

    public static Theme Theme(this ProjectPlanParser parser, string name) =>
        parser.Themes.Single(theme => theme.Name.Text == name);

    public static DateTimeOffset Day(int year, int month, int day) => new(year, month, day, 0, 0, 0, TimeSpan.Zero);
}
