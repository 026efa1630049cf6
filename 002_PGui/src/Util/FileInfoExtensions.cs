/*
 * Derives a FileInfo in the same directory with a changed name. NewName lets the callback rewrite
 * only the base name and re-appends the original extension. NewNameExt passes base name and
 * extension without its dot, and the callback's result becomes the whole name.
 */
using System;
using System.IO;
namespace PGui.Util;
internal static class FileInfoExtensions
{
    /// <summary>
    /// Example: "report.txt" with n =&gt; n + "_old" gives "report_old.txt".
    /// </summary>
    public static FileInfo NewName(this FileInfo file, Func<string, string> getName)
    {
        var nameOnly =Path.GetFileNameWithoutExtension(file.Name);
        var ext = Path.GetExtension(file.Name);
        var extension = ext.TrimStart('.');
        return file.Directory.File(getName.Invoke(nameOnly)+"."+extension);
    }
    public static FileInfo NewNameExt(this FileInfo file, Func<string, string, string> getName)
    {
        var nameOnly =Path.GetFileNameWithoutExtension(file.Name);
        var ext = Path.GetExtension(file.Name);
        var extension = ext.TrimStart('.');
        return file.Directory.File(getName.Invoke(nameOnly, extension));
    }
}
