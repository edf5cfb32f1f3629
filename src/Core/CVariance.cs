/*
 * Holds a centre value and a spread and returns random floats spread evenly from middle minus
 * variance up to middle plus variance; Parse builds one from text such as "5,2".
 */
using System;

namespace DALRIREN.Core
{
    class CVariance
    {
        /// <summary>
        /// One generator shared by all instances, so every CVariance draws from the same sequence.
        /// </summary>
        static Random r = new Random();

        public float middle;
        public float variance;

        public CVariance()
        {
            middle = 0;
            variance = 0;
        }

        public CVariance(float _middle)
        {
            middle = _middle;
            variance = 0;
        }

        public CVariance(float _middle, float _variance)
        {
            middle = _middle;
            variance = _variance;
        }

        //Return some random value
        public float GetValue()
        {
            // NextDouble gives [0,1), which becomes [-1,1) after subtracting 0.5 and doubling;
            // e.g. middle 5, variance 2 and a draw of 0.75 give 5 + 0.5 * 2 = 6.
            return middle + (((float)r.NextDouble() - 0.5F) * 2 * variance);
        }

        internal static CVariance Parse(string s)
        {
            // Invariant culture keeps the dot as the decimal separator, so the comma can split the
            // fields. Fields after the second are ignored, and any failure, null input included,
            // gives a zero-centred value with zero spread.
            try
            {
                string[] args = s.Split(',');
                if (args.Length > 1)
                {
                    return new CVariance(float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture),
                                         float.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    return new CVariance(float.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture));
                }
            }
            catch
            {
                return new CVariance(0);
            }
        }
    }
}
