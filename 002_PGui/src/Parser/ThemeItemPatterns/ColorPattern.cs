/*
 * Reads the next text part as a colour name and returns whether PGuiColor.FromName recognised it.
 */
namespace PGui.Parser.ThemeItemPatterns;

using System.Drawing;

internal class ColorPattern : Pattern
{
    public Color Color { get; private set; }

    public override bool TryParse(TextParts textParts)
    {
        this.Color = PGuiColor.FromName(textParts.Next(), out var result);
        return result;
    }

    public override string ToString() =>
        $"ColorPattern: {this.Color}";
}
