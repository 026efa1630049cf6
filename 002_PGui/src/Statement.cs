namespace PGui;

/// <summary>
/// The plan line an item or the title came from: its text, line number and file.
/// </summary>
public class Statement
{
    public string Text { get; set; } = "";
    public int LineNo { get; set; }
    public FileInfo File { get; set; }

    public Statement Clone() => (Statement)MemberwiseClone();
}
