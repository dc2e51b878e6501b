/*
 * Clamped linear interpolation between two points that may be given in either x order, plus the
 * swap helper it uses.
 */
namespace Quarovan.FlowSlide.Data.Calculation
{
    public static class Interpolation
    {
        public static void swapDoubles(ref double d1, ref double d2)
        {
            var dTemp = d1;
            d1 = d2;
            d2 = dTemp;
        }

        /// <summary>
        /// Linear interpolation function
        /// </summary>
        /// <param name="x1">x coordinate location 1</param>
        /// <param name="x2">x coordinate location 2</param>
        /// <param name="y1">y coordinate location 1</param>
        /// <param name="y2">y coordinate location 2</param>
        /// <param name="interpolatedX">location in between x1 and x2 where y should be defined by interpolation</param>
        public static double InterpolateLinear(double x1, double x2, double y1, double y2, double interpolatedX)
        {
            // Swaps x and y together so each pair stays matched and x1 is the smaller one.
            if (x2 < x1)
            {
                swapDoubles(ref x2, ref x1);
                swapDoubles(ref y1, ref y2);
            }

            // Outside the range the nearest end value is returned. When x1 equals x2, one of these
            // two returns always fires for any non-NaN input, so the division below never sees a
            // zero width.
            if (interpolatedX <= x1)
            {
                return y1;
            }
            if (interpolatedX >= x2)
            {
                return y2;
            }
            // Example: x from 0 to 10, y from 2 to 4, at 2.5 gives fraction 0.25 and 2*0.75 +
            // 4*0.25 = 2.5.
            double fraction = (interpolatedX - x1) / (x2 - x1);
            return (y1 * (1 - fraction)) + (fraction * y2);
        }
    }
}
