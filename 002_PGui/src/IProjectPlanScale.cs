/*
 * Contract for converting between timestamps and an x coordinate, with the vertical bounds MinY
 * and MaxY.
 */
using System;

namespace PGui
{
    public interface IProjectPlanScale
    {
        float MinY { get; }
        float MaxY { get; }
        float DateTimeOffsetToXAxis(DateTimeOffset dateTime);
        DateTimeOffset XAxisToDateTimeOffset(float x);
    }
}
