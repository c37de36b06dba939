/*
 * Decodes a block of twenty registers into ten 32-bit counters, each built from a low and a high
 * register, and derives elapsed and remaining maintenance times. Assigning RawOperationTimes
 * reparses only on change. Ventilator, pump and compressor remaining times are fixed at parse time
 * against constant limits. The DI and dust filter remaining times are computed on every read
 * against limits that callers set.
 */
using System;

namespace HRR.Model.Chiller
{
    public class OperationTimes
    {
        private string rawOperationTimes;

        private const int ventilatorMaintenanceTime = 20000;
        private const int pumpMaintenanceTime = 20000;
        private const int compressorMaintenanceTime = 60000;
        /// <summary>
        /// Ten counters are decoded, more than the seven named OperationTimeTypes; index 9 is
        /// reached only by offset, for PowerTime.
        /// </summary>
        private const int OperationTimesTypesCount = 10;
        private string[] operationTimes;

        private enum OperationTimeTypes
        {
            OperatingCycle,
            OperatingTime,
            PumpTime,
            CompressorTime,
            VentilatorTime,
            DiFilterTime,
            DustFilterTime,
        }

        public int OperatingTime { get; private set; }

        public int PowerTime { get; private set; }

        public int VentilatorTime { get; private set; }

        public int PumpTime { get; private set; }

        public int CompressorTime { get; private set; }

        public int DiFilterTime { get; private set; }

        public int DustFilterTime { get; private set; }

        public int VentilatorRemainingTime { get; private set; }

        public int PumpRemainingTime { get; private set; }

        public int CompressorRemainingTime { get; private set; }

        /// <summary>
        /// With DiFilterMaintenanceTime left at its default of 0, this is 0 for any non-negative
        /// elapsed time.
        /// </summary>
        public int DiFilterRemainingTime { get { return GetRemaining(DiFilterMaintenanceTime - DiFilterTime); } }

        public int DustFilterRemainingTime { get { return GetRemaining(DustFilterMaintenanceTime - DustFilterTime); } }

        public int VentilatorMaintenanceTime
        {
            get
            {
                return ventilatorMaintenanceTime;
            }
        }

        public int PumpMaintenanceTime
        {
            get
            {
                return pumpMaintenanceTime;
            }
        }

        public int CompressorMaintenanceTime
        {
            get
            {
                return compressorMaintenanceTime;
            }
        }

        public int DiFilterMaintenanceTime { get; set; }

        public int DustFilterMaintenanceTime { get; set; }

        public string RawOperationTimes
        {
            get { return rawOperationTimes; }
            set
            {
                // Starts null, so all counters read 0 until the first assignment.
                if (rawOperationTimes != value)
                {
                    rawOperationTimes = value;
                    ParseOperationTimes(rawOperationTimes);
                }
            }
        }

        public static int GetTimeFromTwoRegisters(short low, short top)
        {
            // Concatenates the high and low words as eight hex digits: low 0x0010 and top 0x0001
            // give "00010010", that is 65552. Because a short formats as its two's complement, a
            // negative word still yields four digits, and a top word of 0x8000 or above makes the
            // Int32 negative.
            return Convert.ToInt32(top.ToString("X4") + low.ToString("X4"), 16);
        }

        public string[] SplitOperationTimes(string rawOperationTimes)
        {
            string[] operationTimes = new string[OperationTimesTypesCount];
            string[] splitRegisters = Helpers.SplitRegisters(rawOperationTimes);

            // Register 2i is the low word and 2i+1 the high word of counter i, so the input must
            // split into at least twenty registers.
            for (int i = 0; i < OperationTimesTypesCount; i++)
            {
                short low = Convert.ToInt16(splitRegisters[i * 2], 16);
                short top = Convert.ToInt16(splitRegisters[i * 2 + 1], 16);
                operationTimes[i] = GetTimeFromTwoRegisters(low, top).ToString();
            }
            return operationTimes;
        }

        private int GetRemaining(int remaining)
        {
            // Clamps an overrun to zero: 20000 - 25000 gives 0, not -5000.
            if (remaining < 0)
                return 0;
            return remaining;
        }

        private void ParseOperationTimes(string rawOperationTimes)
        {
            operationTimes = SplitOperationTimes(rawOperationTimes);
            OperatingTime = Convert.ToInt32(operationTimes[(int)OperationTimeTypes.OperatingTime]);
            VentilatorTime = Convert.ToInt32(operationTimes[(int)OperationTimeTypes.VentilatorTime]);
            VentilatorRemainingTime = GetRemaining(VentilatorMaintenanceTime - VentilatorTime);
            PumpTime = Convert.ToInt32(operationTimes[(int)OperationTimeTypes.PumpTime]);
            PumpRemainingTime = GetRemaining(PumpMaintenanceTime - PumpTime);
            CompressorTime = Convert.ToInt32(operationTimes[(int)OperationTimeTypes.CompressorTime]);
            CompressorRemainingTime = GetRemaining(CompressorMaintenanceTime - CompressorTime);
            DiFilterTime = Convert.ToInt32(operationTimes[(int)OperationTimeTypes.DiFilterTime]);
            DustFilterTime = Convert.ToInt32(operationTimes[(int)OperationTimeTypes.DustFilterTime]);
            // CompressorTime (3) + 6 selects counter 9; the integer division by 3600 truncates, so
            // 7199 becomes 1.
            PowerTime = Convert.ToInt32(operationTimes[(int)OperationTimeTypes.CompressorTime + 6]) / 3600;
        }
    }
}
