/*
 * Flag set of analytics backends with bits 1, 2, 4, 8 and 128, so they can be combined.
 */
using System;

namespace NorroVel.Analytics
{
    [Flags]
    public enum AnalyticPlatforms
    {
        Firebase = 1 << 0,
        Adjust = 1 << 1,
        Facebook = 1 << 2,
        Unity = 1 << 3,
        
        Huawei = 1 << 7
    }
}
