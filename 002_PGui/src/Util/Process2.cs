/*
 * Launches a file, document or program through the operating-system shell, so files open in their
 * associated application. The overload with arguments adds each one to ArgumentList, which quotes
 * them one by one. Neither overload keeps or waits for the started process.
 */
using System.Diagnostics;
using System.Linq;

namespace PGui.Util;

public class Process2
{
    public static void Start(string fileName)
    {
        var processStartInfo = new ProcessStartInfo(fileName)
                               {
                                   UseShellExecute = true,
                               };
        Process.Start(processStartInfo);
    }

    public static void Start(string fileName, params string[] arguments)
    {
        var processStartInfo = new ProcessStartInfo(fileName)
                               {
                                   UseShellExecute = true,
                               };
        arguments.ToList().ForEach(processStartInfo.ArgumentList.Add);
        Process.Start(processStartInfo);
    }
}
