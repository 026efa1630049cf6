/*
 * Declares the DrawMode enum, six values from Prepare through Background.
 */
namespace PGui.Elements
{
    public enum DrawMode { Prepare, Theme, Milestone, Activity, Normal, Background };
}
