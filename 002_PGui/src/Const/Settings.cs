/*
 * Exposes one static de-CH culture, built so the user's Windows overrides don't change it.
 */
namespace PGui.Const;

internal class Settings {
    public Settings() {
    }

    public static readonly System.Globalization.CultureInfo Culture = new System.Globalization.CultureInfo("de-CH", false);
}
