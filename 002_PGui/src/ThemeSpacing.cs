/*
 * Declares the ThemeSpacing enum with the values Normal and Narrow.
 */
namespace PGui
{
    public enum ThemeSpacing {Normal, Narrow};
}
