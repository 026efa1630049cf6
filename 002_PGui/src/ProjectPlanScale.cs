using System;

namespace PGui
{
    public interface ProjectPlanScale
    {
        float MinY { get; }
        float MaxY { get; }
        float DateTimeToXAxis(DateTime dateTime);
        DateTime XAxisToDateTime(float x);
    }
}
