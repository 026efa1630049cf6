/*
 * Runs the command-line renderer through its assembly's entry point, found by reflection, passing
 * the arguments as Main would get them and returning its exit code. Without /i the image is named
 * after the plan, and without /w it is 1200 pixels wide. The plan folder is created relative to
 * the working folder and deleted afterwards. No arguments give exit code 2, and /w without a plan
 * gives 1.
 */
using System.Drawing;
using Xunit;

namespace PGui.Tests;

/// <summary>
/// Runs PGuiCL's own Main. Its switches start with '/', so the plan is named by a path relative
/// to the working folder.
/// </summary>
public class PGuiCLTests
{
    private static int Main(params string[] args) =>
        (int)typeof(PGuiCL.CmdLineParser).Assembly.EntryPoint.Invoke(null, new object[] { args });

    [Fact]
    public void RendersThePlanToAnImageOfTheGivenWidth()
    {
        var folder = "render-" + Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(folder);
        File.WriteAllLines(Path.Combine(folder, "plan.txtp"), new[]
        {
            "title Render", "Work:", "showname", "01.03.2024 2w Build", "Build 1w Test", "15.04.2024 Done",
        });
        try
        {
            // /i is given without an extension, and the image appears as out.png.
            Assert.Equal(0, Main("/p", folder + "/plan.txtp", "/i", folder + "/out", "/w", "640"));
            using (var image = Image.FromFile(Path.Combine(folder, "out.png")))
            {
                Assert.Equal(640, image.Width);
                Assert.InRange(image.Height, 100, 400);
            }

            Assert.Equal(0, Main("/p", folder + "/plan.txtp"));
            using (var image = Image.FromFile(Path.Combine(folder, "plan.png")))
            {
                Assert.Equal(1200, image.Width);
            }
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void ExitCodesForMissingArguments()
    {
        Assert.Equal(2, Main());
        Assert.Equal(1, Main("/w", "100"));
    }
}
