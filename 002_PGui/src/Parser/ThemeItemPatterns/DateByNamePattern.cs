/*
 * Takes the next text part as a name reference and always succeeds. A leading dot is stripped and
 * sets AtBegin.
 */
namespace PGui.Parser.ThemeItemPatterns;

internal class DateByNamePattern : Pattern
{
    public bool AtBegin { get; private set; } = false;

    public string Name { get; private set; }

    public override bool TryParse(TextParts textParts)
    {
        var nameText = textParts.Next();

        // For example, ".Intro" gives Name "Intro" with AtBegin true.
        if (nameText.StartsWith('.'))
        {
            var tempText = nameText;
            this.Name = tempText.Substring(1, tempText.Length - 1);
            this.AtBegin = true;
        }
        else
        {
            this.Name = nameText;
        }

        return true;
    }

    public override string ToString() =>
        "DateByNamePattern: " + this.Name;
}
