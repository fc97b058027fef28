/*
 * Bump curve that is 0 at start, 1 at apex and 0 at end. It maps t piecewise to 0..0.5..1, then
 * applies 4x - 4x².
 */
namespace Script.PointCloudDisplay
{
    public static class ScoringHelperTypes
    {
 
        public static double ParameterizedDoubleFalloff(double t, double start, double apex, double end)
        {
            var cond = System.Convert.ToDouble(t < apex);
            var nCond = 1d - cond;
            var lhs = (0.5d * (t - start) / (apex - start)) * cond;
            var rhs = (0.5d + 0.5d * (t - apex) / (end - apex)) * nCond;

            var x = lhs + rhs;
            return 4d * x - 4d * x * x;
        }
    }
}
