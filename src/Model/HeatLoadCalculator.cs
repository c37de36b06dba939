/*
 * Computes a heat load from inlet and outlet temperature strings and a flow string, with density
 * and heat capacity looked up by the inlet temperature rounded to a 5-degree step. Invariant
 * culture is used, so the strings must use a dot separator.
 */
namespace HRR.Model
{
    using Chiller;
    using System;
    using System.Globalization;

    /// <summary>
    /// Class includes heat load calculation function
    /// </summary>
    public static class HeatLoadCalculator
    {
        /// <summary>
        /// Entries for 5, 10, …, 45 degrees, at index round(T/5) − 1.
        /// </summary>
        private static readonly double[] densityTable = { 999.96, 999.70, 999.10, 998.20, 997.04, 995.64, 994.03, 992.21, 990.21 };
        private static readonly int[] heatCapacityTable = { 4200, 4188, 4184, 4183, 4183, 4183, 4183, 4182, 4182 };

        /// <summary>
        /// Heat load calculation with the help of the inlet temperature, outlet temperature and flow
        /// type:double
        /// </summary>
        /// <param name="inlet">Inlet temperature</param>
        /// <param name="outlet">Outlet temperature</param>
        /// <param name="flow">Flow value</param>
        public static double CalculateHeatLoad(string inlet, string outlet, string flow)
        {
            double inletTemperature = Convert.ToDouble(inlet, CultureInfo.InvariantCulture);
            double outletTemperature = Convert.ToDouble(outlet, CultureInfo.InvariantCulture);
            double flowAmount = Convert.ToDouble(flow, CultureInfo.InvariantCulture);
            double density = GetDensity(inletTemperature);

            // Inlet 20, outlet 15 and flow 10 use index 3: 998.20 × 10 × 4183 × 5 / 60000 / 1000 ≈
            // 3.48.
            double heatLoad =
            density * flowAmount * GetHeatCapacity(inletTemperature) * (inletTemperature - outletTemperature) / 60000 / 1000;
            return heatLoad;
        }

        private static int GetHeatCapacity(double inletTemperature)
        {
            // Outside 5–45 this returns 0, so the heat load is 0. Math.Round rounds to even, so
            // 12.5 uses index 2 and 7.5 uses index 0.
            if (inletTemperature <= 45 && inletTemperature >= 5)
            {
                return heatCapacityTable[Convert.ToInt16(Math.Round((inletTemperature / 5) - 1))];
            }

            return 0;
        }

        private static double GetDensity(double inletTemperature)
        {
            if (inletTemperature <= 45 && inletTemperature >= 5)
            {
                return densityTable[Convert.ToInt16(Math.Round((inletTemperature / 5) - 1))];
            }

            return 0;
        }
    }
}
