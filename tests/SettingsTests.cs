/*
 * Checks that Settings splits its raw hex string into 80 four-character registers and builds a
 * request string that keeps unchanged registers, and that OperationTimes joins register pairs into
 * ten values and clamps the remaining times.
 */
using HRR.Model.Chiller;
using Xunit;

namespace HRR.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void RawSettingsSplitIntoEightyRegistersAndTheRequestKeepsTheUnchangedOnes()
        {
            var settings = new Settings();
            // Cloned so that editing register 54 changes only the raw string fed back, not the
            // array the settings object holds.
            var registers = (string[])settings.ProcessedSettings.Clone();
            registers[54] = "0009";
            settings.RawSettings = string.Concat(registers);

            Assert.Equal(80, settings.ProcessedSettings.Length);
            Assert.True(settings.IsRtu);

            var changed = new string[80];
            changed[1] = "0898";
            // Null entries leave a register as it is; only register 1, characters 4 to 7 of the
            // raw string, takes the new value.
            settings.SetRequestedSettings(changed);
            Assert.Equal(settings.RawSettings.Substring(0, 4) + "0898" + settings.RawSettings.Substring(8), settings.RequestedSettings);
        }

        [Fact]
        public void OperationTimesJoinTwentyRegistersIntoTenValuesAndClampTheRemainingTimes()
        {
            // Low word first: operating 1234 h, pump 70000 h, compressor 1000 h, ventilator 500 h,
            // DI filter 300 h, dust filter 100 h, power 100000 s.
            var times = new OperationTimes { DiFilterMaintenanceTime = 200, DustFilterMaintenanceTime = 1000 };
            // Each eight-character group is one value, low word first: 11700001 is 0x1170 = 4464
            // plus 1 × 65536, giving 70000 pump hours.
            times.RawOperationTimes = "00000000" + "04D20000" + "11700001" + "03E80000" + "01F40000" + "012C0000" + "00640000" + "00000000" + "00000000" + "86A00001";

            Assert.Equal(1234, times.OperatingTime);
            Assert.Equal(70000, times.PumpTime);
            Assert.Equal(0, times.PumpRemainingTime);
            Assert.Equal(59000, times.CompressorRemainingTime);
            Assert.Equal(19500, times.VentilatorRemainingTime);
            // Clamped at zero: 300 used DI filter hours against a 200-hour maintenance time would
            // otherwise give -100.
            Assert.Equal(0, times.DiFilterRemainingTime);
            Assert.Equal(900, times.DustFilterRemainingTime);
            // 100000 seconds make 27 whole hours, with the fraction dropped.
            Assert.Equal(27, times.PowerTime);
        }
    }
}
