/*
 * Static read-only properties exposing the create and dispose counts reported by Module1, together
 * with fixed arrays of extreme and non-finite doubles at rank 0, 1 and 2.
 */
namespace Telsalin
{
    public class Diagnostics
    {
        public static long CreateCount
        {
            get { return Module1.ToDyalogCreateCount(); }
        }

        public static long DisposeCount
        {
            get { return Module1.ToDyalogDisposeCount(); }
        }

        /// <summary>
        /// Each getter builds a new array, so a caller may change the result without affecting
        /// later reads.
        /// </summary>
        public static double[] Doubles_1
        {
            get
            {
                double[] values = new double[2];
                values[0] = double.MinValue;
                values[1] = double.MaxValue;
                return values;
            }
        }

        public static double NaNs_0
        {
            get { return double.NaN; }
        }

        public static double[] NaNs_1
        {
            get
            {
                double[] values = new double[2];
                values[0] = double.NaN;
                values[1] = double.NegativeInfinity;
                return values;
            }
        }

        public static double[,] NaNs_2
        {
            get
            {
                // Two rows by one column, with NaN above negative infinity.
                double[,] values = new double[2, 1];
                values[0, 0] = double.NaN;
                values[1, 0] = double.NegativeInfinity;
                return values;
            }
        }
    }
}
