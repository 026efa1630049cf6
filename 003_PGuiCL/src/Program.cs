/*
 * Renders a project plan file to an image from the console. It parses the switches and checks that
 * a project file was given. It then derives the image path, reads the width, builds a ProjectPlan
 * from the project file and saves it through a ProjectPlanPanel. The exit code is 2 with no
 * arguments, 1 when the project name is missing and 0 after saving.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using PGui;
using System.IO;

namespace PGuiCL
{
    class Program
    {
        /// <summary>
        /// Static so that ShowUsage can read the usage text built once in Main.
        /// </summary>
        private static CmdLineParser _cmdLineParser;

        static void ShowUsage()
        {
            Console.WriteLine("Syntax:");
            Console.WriteLine("PGuiCL " + _cmdLineParser.UsageString);
            Console.WriteLine();
            Console.WriteLine("Example:");
            Console.WriteLine("PGuiCL /p projectMain.txtp /i example.png /w 1000");
            Console.WriteLine();
        }

        [STAThread]
        public static int Main(string[] args)
        {
            _cmdLineParser = new CmdLineParser(args);

            if (args.Length == 0)
            {
                string version = System.Windows.Forms.Application.ProductVersion;
                version = Regex.Replace(version, "([0-9]*\\.)([0-9]*\\.)([0-9]*)(\\.[0-9]*)", "$1$2$3");
                Console.WriteLine("PGuiCL: PGui command line v" + version);
                Console.WriteLine();
                ShowUsage();
                return 2;
            }

            //-------------------------------------

            string projFileName = _cmdLineParser.Arg("p").GetValues();
            // Tokens after /p are rejoined with single spaces, so a path split at spaces is
            // rebuilt as one name.
            if (projFileName == "")
            {
                Console.WriteLine("Error: please provide a project file name");
                Console.WriteLine();
                ShowUsage();
                return 1;
            }
            FileInfo projFileInfo = new FileInfo(projFileName);

            // Creates the project file's directory when it is missing, before the file is read.
            if (!projFileInfo.Directory.Exists)
                projFileInfo.Directory.Create();

            //-------------------------------------

            string imageFileName = _cmdLineParser.Arg("i").GetValues();
            FileInfo imageFileInfo;

            if (imageFileName == "")
            {
                // Extension includes its dot, so "C:\plans\main.txtp" yields "main" plus ".png",
                // placed in the project's directory.
                imageFileName = projFileInfo.Name.Substring(0, projFileInfo.Name.Length - projFileInfo.Extension.Length) + ".png";
                imageFileInfo = new FileInfo(projFileInfo.Directory + "\\" + imageFileName);
            }
            else
            {
                imageFileInfo = new FileInfo(imageFileName);
            }
            
            if (!imageFileInfo.Directory.Exists)
                imageFileInfo.Directory.Create();

            // This runs after the directory check, so an explicit "out" becomes "out.png" in the
            // same folder.
            if (imageFileInfo.Extension == "")
                imageFileInfo = new FileInfo(imageFileInfo.FullName + ".png");

            //-------------------------------------

            int width = 1200;
            // The width stays 1200 when /w is absent or its first value is not a number.
            width = _cmdLineParser.Arg("w").GetFirstValAsInt(width);

            ProjectPlan projectPlan = new ProjectPlan(new ProjectPlanParser(projFileInfo));

            ProjectPlanPanel panel = new ProjectPlanPanel();
            panel.ProjectPlan = projectPlan;
            panel.Width = width;
            panel.SaveAs(imageFileInfo.FullName);

            return 0;
        }
    }
}
