/*
 * Decodes the chiller's four type registers and its version block into capacity, cooling type,
 * thread type, power supply, option letters and a special number. From these it composes a product
 * number, firmware version and serial number. RawChillerType parses on change, while
 * RawChillerVersion is only stored and decoded by the FirmwareVersion and SerialNumber getters.
 * Reading ProductNumber also rewrites shared setting limits in HrrConstants and sets PowerSupply
 * and TemperatureControl, and its firmware checks use the value the last FirmwareVersion read
 * stored.
 */
using System;
using System.Globalization;
using System.Linq;

namespace HRR.Model.Chiller
{
    public class Type
    {
        /// <summary>
        /// Hex text of each type register, "0" until the first parse, so before it DiSensor and
        /// T1Type are false and the NotZ properties true.
        /// </summary>
        private string register8666 = "0";
        private string register8667 = "0";
        private string register8668 = "0";
        private string register8669 = "0";

        private const string DefaultChillerVersion = "000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000";
        private string rawChillerVersion = DefaultChillerVersion;

        private int chillerCapacity;

        private int powerSupply;

        private int specialNumber;

        /// <summary>
        /// Set only by the FirmwareVersion getter; 0 until that getter runs.
        /// </summary>
        private int firmwareVersionTimes100;
        private string options;
        private string rawChillerType;
        private ThreadTypes threadType;

        private enum ThreadTypes
        {
            N,
            F,
            NIL
        }

        public enum CoolingTypes
        {
            A,
            W
        }

        /// <summary>
        /// Bit positions in register 8667; bit 10 selects water cooling.
        /// </summary>
        private enum Register8667
        {
            G = 12,
            NPT = 13,
            IsWaterCooled = 10
        }

        /// <summary>
        /// Bit positions 0 to 3 in register 8668, whose names double as option letters.
        /// </summary>
        private enum Register8668
        {
            D,
            M,
            T,
            U
        }

        public CoolingTypes CoolingType { get; set; }

        public int ChillerCapacity { get { return chillerCapacity; } }

        public bool AirCooled { get { return !WaterCooled; } }


        public bool ValidFirmware { get; set; }

        /// <summary>
        /// Bit 0 of register 8668, the same bit GetOptions reports as "D".
        /// </summary>
        public bool DiSensor { get { return Helpers.ExtractBitStateAsBool(int.Parse(register8668, NumberStyles.HexNumber), 0); } }

        public bool NotZType { get { return !Helpers.ExtractBitStateAsBool(int.Parse(register8669, NumberStyles.HexNumber), 0); } }

        public bool NotZ1Type { get { return !Helpers.ExtractBitStateAsBool(int.Parse(register8669, NumberStyles.HexNumber), 1); } }

        /// <summary>
        /// True only when both bit 0 (Z) and bit 1 (Z1) of register 8669 are clear.
        /// </summary>
        public bool NotZorZ1Type { get { return !Helpers.ExtractBitStateAsBool(int.Parse(register8669, NumberStyles.HexNumber), 0) && !Helpers.ExtractBitStateAsBool(int.Parse(register8669, NumberStyles.HexNumber), 1); } }

        /// <summary>
        /// Bits 8 and 9 of register 8669, the bits GetOptions reports as T1 and T2.
        /// </summary>
        public bool T1Type { get { return Helpers.ExtractBitStateAsBool(int.Parse(register8669, NumberStyles.HexNumber), 8) || Helpers.ExtractBitStateAsBool(int.Parse(register8669, NumberStyles.HexNumber), 9); } }

        public string RawChillerType
        {
            get { return rawChillerType; }
            set
            {
                if (rawChillerType != value)
                {
                    rawChillerType = value;
                    ParseType(RawChillerType);
                }
            }
        }

        public string RawChillerVersion
        {
            get { return rawChillerVersion; }
            set
            {
                if (rawChillerVersion != value)
                {
                    // Only stored; FirmwareVersion and SerialNumber split it again on every read.
                    rawChillerVersion = value;
                }
            }
        }

        public bool WaterCooled { get { if (CoolingType == CoolingTypes.W) return true; return false; } }

        public bool TemperatureControl { get; private set; }

        public string PowerSupply { get; private set; }

        public string ProductNumber
        {
            get
            {

                // Capacity follows a literal "HRR0" without padding, so 20 gives "HRR020" and 5
                // gives "HRR05".
                string productNumber = "HRR0" + chillerCapacity.ToString() + "-" + CoolingType.ToString();

                if (threadType != ThreadTypes.NIL)
                    productNumber += threadType.ToString();

                productNumber = productNumber + "-" + powerSupply.ToString();
                PowerSupply = powerSupply.ToString();

                if (options != "")
                    productNumber = productNumber + "-" + options;

                if (specialNumber != 0)
                    productNumber = productNumber + "-X" + specialNumber.ToString();
                // Limits are first restored to their defaults so values set for a previously read
                // type do not carry over; TemperatureControl is not reset, so combinations
                // SetLimits leaves untouched keep its previous value.
                ResetLimits();
                SetLimits();
                // Applied after SetLimits, so this ExTempHi maximum holds for every type.
                HrrConstants.MaximumSettingLimit[SettingConstants.Setting.ExTempHi] = 9.9;
                // Capacity 20, water cooling, NPT thread, supply 20, options "DT1" and special
                // number 0 give "HRR020-WN-20-DT1".
                return productNumber;
            }
        }

        private void ResetLimits()
        {                        
            HrrConstants.MaximumSettingLimit[SettingConstants.Setting.AlmHiPrs] = HrrConstants.MaximumSettingLimitDefault[SettingConstants.Setting.AlmHiPrs];
            HrrConstants.MaximumSettingLimit[SettingConstants.Setting.PumpOutput] = HrrConstants.MaximumSettingLimitDefault[SettingConstants.Setting.PumpOutput];
            HrrConstants.MaximumSettingLimit[SettingConstants.Setting.AlmLoFlow] = HrrConstants.MaximumSettingLimitDefault[SettingConstants.Setting.AlmLoFlow];            
            HrrConstants.MinimumSettingLimit[SettingConstants.Setting.TempSp] = HrrConstants.MinimumSettingLimitDefault[SettingConstants.Setting.TempSp];
            HrrConstants.MinimumSettingLimit[SettingConstants.Setting.TOTempHi] = HrrConstants.MinimumSettingLimitDefault[SettingConstants.Setting.TOTempHi];
            HrrConstants.MinimumSettingLimit[SettingConstants.Setting.PumpOutput] = HrrConstants.MinimumSettingLimitDefault[SettingConstants.Setting.PumpOutput];
            HrrConstants.MinimumSettingLimit[SettingConstants.Setting.AlmLoFlow] = HrrConstants.MinimumSettingLimitDefault[SettingConstants.Setting.AlmLoFlow];
        }

        private void SetLimits()
        {
            // Capacities 12 to 18 on supply 10 get temperature control from firmware 1.10 (110)
            // upward.
            if (ChillerCapacity >= 12 && ChillerCapacity <= 18 && powerSupply == 10)
            {
                if (firmwareVersionTimes100 >= 110)
                    TemperatureControl = true;
                else
                    TemperatureControl = false;
            }

            if (ChillerCapacity >= 12 && ChillerCapacity <= 30)
            {
                // Contains("T1") is true only when the T1 bit is set: in the order GetOptions
                // builds, T is followed by T1, T2, U, Y or Z, none starting with 1.
                if (options.Contains("T1") && powerSupply == 10)                
                    HrrConstants.MaximumSettingLimit[SettingConstants.Setting.AlmHiPrs] = 0.45;                               

                if (powerSupply == 20)
                {
                    if (firmwareVersionTimes100 >= 210)
                        TemperatureControl = true;
                    else
                        TemperatureControl = false;
                }

                // Checked after the firmware test, so a T1 unit on supply 20 gets temperature
                // control whatever its firmware.
                if (options.Contains("T1") && powerSupply == 20)
                {
                    TemperatureControl = true;
                    HrrConstants.MaximumSettingLimit[SettingConstants.Setting.AlmHiPrs] = 0.45;
                    HrrConstants.MinimumSettingLimit[SettingConstants.Setting.PumpOutput] = 60d;
                    HrrConstants.MaximumSettingLimit[SettingConstants.Setting.PumpOutput] = 100d;
                }                                                                                 
             }
            else if (ChillerCapacity == 10)
            {
                // Capacity 10 always gets temperature control and a minimum of 15 for TempSp and
                // TOTempHi.
                TemperatureControl = true;
                HrrConstants.MinimumSettingLimit[SettingConstants.Setting.TempSp] = 15d;
                HrrConstants.MinimumSettingLimit[SettingConstants.Setting.TOTempHi] = 15d;
                if (options.Contains("T1"))
                {
                    HrrConstants.MaximumSettingLimit[SettingConstants.Setting.AlmHiPrs] = 0.4;
                    HrrConstants.MinimumSettingLimit[SettingConstants.Setting.PumpOutput] = 60d;
                    HrrConstants.MaximumSettingLimit[SettingConstants.Setting.PumpOutput] = 100d;                  
                }
            }
            else
            {
                // Capacities other than 10 and 12 to 30 get a low-flow alarm range of 5 to 40.
                HrrConstants.MaximumSettingLimit[SettingConstants.Setting.AlmLoFlow] = 40d;
                HrrConstants.MinimumSettingLimit[SettingConstants.Setting.AlmLoFlow] = 5d;

                if (ChillerCapacity == 50)
                {
                    TemperatureControl = true;
                }

                // PowerSupply was set by ProductNumber just before SetLimits, so it matches
                // powerSupply here.
                if (ChillerCapacity == 50 && PowerSupply == "40")
                {
                    if (options.Contains("T1"))
                    {
                        HrrConstants.MinimumSettingLimit[SettingConstants.Setting.PumpOutput] = 40d;
                        HrrConstants.MaximumSettingLimit[SettingConstants.Setting.PumpOutput] = 100d;
                    }

                    // Checked after T1, so a unit with both options ends with the T2 pump range of
                    // 50 to 100.
                    if(options.Contains("T2"))
                    {
                        HrrConstants.MinimumSettingLimit[SettingConstants.Setting.PumpOutput] = 50d;
                        HrrConstants.MaximumSettingLimit[SettingConstants.Setting.PumpOutput] = 100d;
                    }
                }
            }
        }
            

       

        public string FirmwareVersion
        {

            get
            {
                string[] splitChillerVersion = Helpers.SplitRegisters(RawChillerVersion);
                // Register 1 of the version block holds the version times 100: "00D2" is 210 and
                // formats as "2.10".
                firmwareVersionTimes100 = Convert.ToInt16(splitChillerVersion[1], 16);
                return (Convert.ToDouble(firmwareVersionTimes100) / 100).ToString("F2", CultureInfo.InvariantCulture);
            }
        }

        public string SerialNumber
        {
            get
            {
                string[] splitChillerVersion = Helpers.SplitRegisters(RawChillerVersion);
                // Register 2 supplies two characters, one per hex byte, and register 3 a
                // zero-padded three-digit number: "4142" and "0007" give "AB007".
                return
                     ((char)Convert.ToInt16(splitChillerVersion[2].Substring(0, 2), 16)).ToString() +
                     ((char)Convert.ToInt16(splitChillerVersion[2].Substring(2, 2), 16)).ToString() +
                     Convert.ToInt16(splitChillerVersion[3], 16).ToString("D3");
            }
        }

        private void ParseType(string rawChillerType)
        {
            // Registers 8666 to 8669 are read as consecutive four-character slices, so the input
            // needs at least sixteen characters.
            register8666 = rawChillerType.Substring(0, 4);
            // Read as hex, so "0014" gives a capacity of 20.
            chillerCapacity = Convert.ToInt16(register8666, 16);
            register8667 = rawChillerType.Substring(4, 4);

            bool[] boolRegister = Helpers.RegisterToTruthTable(register8667);

            CoolingType = GetCoolingType(boolRegister[(int)Register8667.IsWaterCooled]);
            threadType = GetThreadType(boolRegister);

            powerSupply = Helpers.ExtractIntegerPart(Convert.ToInt16(register8667, 16), 9) / 10;
            register8668 = rawChillerType.Substring(8, 4);
            register8669 = rawChillerType.Substring(12, 4);
            bool[] boolRegister8668 = Helpers.RegisterToTruthTable(register8668);
            bool[] boolRegister8669 = Helpers.RegisterToTruthTable(register8669);
            options = GetOptions(boolRegister8668, boolRegister8669);
            specialNumber = GetSpecialNumber(register8668);

        }

        private CoolingTypes GetCoolingType(bool truthValue)
        {
            if (truthValue)
                return CoolingTypes.W;
            else
                return CoolingTypes.A;
        }

        private ThreadTypes GetThreadType(bool[] register)
        {
            // NPT is checked before G, so a register with both bits set yields N.
            if (register[(int)Register8667.NPT])
                return ThreadTypes.N;
            if (register[(int)Register8667.G])
                return ThreadTypes.F;

            return ThreadTypes.NIL;
        }

        /// <summary>
        /// Letters are appended in the fixed order D, M, T, T1, T2, U, Y, Z, Z1, so the D, T1 and Z
        /// bits together give "DT1Z".
        /// </summary>
        private string GetOptions(bool[] boolRegister8668, bool[] boolRegister8669)
        {
            string options = "";

            if (boolRegister8668[(int)Register8668.D])
                options += Register8668.D.ToString();
            if (boolRegister8668[(int)Register8668.M])
                options += Register8668.M.ToString();
            if (boolRegister8668[(int)Register8668.T])
                options += Register8668.T.ToString();
            if (boolRegister8669[8])
                options += "T1";
            if (boolRegister8669[9])
                options += "T2";
            if (boolRegister8668[(int)Register8668.U])
                options += Register8668.U.ToString();
            if (boolRegister8668[4])
                options += "Y";
            if (boolRegister8669[0])
                options += "Z";
            if (boolRegister8669[1])
                options += "Z1";
            return options;
        }

        private int GetSpecialNumber(string register)
        {
            int[] specialNumberPositions = {6,7,8,9,10,11,12,13,14,15 };

            // Passes bits 6 to 15 of register 8668 to Helpers.ExtractBits and shifts the result
            // right by six.
            return Helpers.ExtractBits(specialNumberPositions, Int32.Parse(register,NumberStyles.HexNumber)) >> 6;            
        }
    }
}
