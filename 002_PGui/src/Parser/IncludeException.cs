namespace PGui.Parser;

/// <summary>
/// An include that cannot be read or recurses; FileInfo and LineNo name the include line.
/// </summary>
public class IncludeException(string message, FileInfo fileInfo, int lineNo) : Exception(message)
{
    public FileInfo FileInfo { get; } = fileInfo;
    public int LineNo { get; } = lineNo;
}
