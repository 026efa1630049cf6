namespace PGui;

/// <summary>
/// The colours of the chart; a plan names colours by their KnownColor name, in any case.
/// </summary>
public static class PGuiColor
{
    public static readonly Color White = Color.White;
    /// <summary>An item's colour until the parser sets one.</summary>
    public static readonly Color Blue = Color.Blue;
    /// <summary>The colour of a theme's items when the theme names none.</summary>
    public static readonly Color Default = Color.LightSteelBlue;

    /// <summary>
    /// Only whole KnownColor names count, so a number or any other word is no colour.
    /// </summary>
    public static Color FromName(string name, out bool isColorName)
    {
        var knownName = Enum.GetNames(typeof(KnownColor))
                            .FirstOrDefault(n => string.Equals(n, name.Trim(), StringComparison.OrdinalIgnoreCase));
        isColorName = knownName != null;
        return isColorName ? Color.FromName(knownName) : Color.Empty;
    }

    /// <summary>
    /// A half see-through shade of the colour, for guide lines behind the items.
    /// </summary>
    public static Color Transparent(Color color) => Color.FromArgb(128, color);
}
