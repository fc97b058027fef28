/*
 * Returns the element nearest a target; on a tie the earlier element wins, and empty input throws.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

public static class FloatUtil
{
    public static float ClosestTo(this IEnumerable<float> collection, float target)
    {
        return collection.OrderBy(x => Math.Abs(target - x)).First();
    }
}
