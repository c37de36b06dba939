/*
 * Enums that name register positions in the settings block and the coded values some of those
 * registers hold.
 */
using System;

namespace HRR.Model.Chiller
{
    public static class SettingConstants
    {
        /// <summary>
        /// Used as register indexes into Settings.ProcessedSettings, as IsRtu does with CommSet.
        /// Explicit values break the sequence: DiSp and DiHys are 37 and 38, ExCtrl restarts at 7
        /// so MentDiTm is 35, AlmDiHi is 41 and TemperatureControl 42, and AlmWrnLo restarts at 48,
        /// running to IntDt at 65.
        /// </summary>
        public enum Setting
        {
            TempSp,
            OffsetMd,
            Offset,
            PumpOutput,
            DiType,
            DiSp = 37,
            DiHys,
            ExCtrl = 7,
            ExOff,
            ExTempHi,
            ExTempLo,
            ExDelay,
            TempHBand,
            TempLBand,
            TBTm,
            TBStrTm,
            TBOutTm,
            TOTempHi,
            TOTempLo,
            TOStrTm,
            TOOutTm,
            TOSet,
            sp,
            AlmHiPrs,
            AlmHiPrsTm,
            AlmLoFlow,
            AlmLoFlowTm,
            AlmDiHiusmHi,
            AlmExTempHi,
            AlmExTempLo,
            AlmCommTm,
            DiDuty,
            AlmPumpTm,
            AlmPumpTemp,
            MentFilterTm,
            MentDiTm,
            AlmDiHi = 41,
            TemperatureControl,
            AlmWrnLo = 48,
            AlmWrnHi,
            AlmFltLo,
            AlmFltHi,
            AlmAutoLo,
            AlmAutoHi,
            CommSet,
            CommSAdr,
            DI1Sel,
            DI1DelayTm,
            DI1AlmTm,
            DI2Sel,
            DI2DelayTm,
            DI2AlmTm,
            DO1Sel,
            DO2Sel,
            DO3Sel,
            IntDt,
            /// <summary>
            /// These aliases share values 48 to 51 with AlmWrnLo to AlmFltHi, so Enum.ToString on
            /// those values may return either name.
            /// </summary>
            AlarmBehaviour1To16 = AlmWrnLo,
            AlarmBehaviour17To32 = AlmWrnHi,
            CriticalAlarmBehaviour1To16 = AlmFltLo,
            CriticalAlarmBehaviour17To32 = AlmFltHi,
        }

        public enum AlarmBehaviour
        {
            OFF,
            Warning,
            Fault,
        }

        /// <summary>
        /// Codes here and in DOContent, DI1Sel and DI2Sel are explicit and non-consecutive; only
        /// members without a value follow their predecessor.
        /// </summary>
        public enum DiType
        {
            Ctrl,
            OPEN = 16,
            CLSE = 32
        }

        public enum DOFunctions
        {
            OFF,
            RUN,
            RMT,
            EXT_C,
            RDY,
            T_OUT,
            FLT,
            WRN,
            MENT,
            ALM,
            SW1,
            SW2,
            A_SEL,
            M_SEL
        }

        public enum DOContent
        {
            Function = 7,
            Alarm,
            Maintenance,
            Operation = 12
        }

        public enum DI1Sel
        {
            RN_ST,
            RUN,
            SW = 4,
            Type = 8,
            Operation
        }

        public enum DI2Sel
        {           
            STOP = 2,            
            SW = 5,
            Type = 8,
            Operation
        }
    }
}
