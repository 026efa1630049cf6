namespace PGui
{
    public enum DrawMode { Prepare, Theme, Milestone, Activity, Normal, Background };
}
