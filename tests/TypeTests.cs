/*
 * Checks how Type decodes its type and version registers into product number, serial, firmware and
 * option flags, and that reading ProductNumber rewrites the shared setting limit tables of
 * HrrConstants per model and restores their defaults for another model.
 */
using HRR.Model.Chiller;
using Xunit;
using Setting = HRR.Model.Chiller.SettingConstants.Setting;
using Type = HRR.Model.Chiller.Type;

namespace HRR.Tests
{
    /// <summary>
    /// The limit tables are static, so these tests share an xUnit collection and never run in
    /// parallel with other tests of that name.
    /// </summary>
    [Collection("Model statics")]
    public class TypeTests
    {
        [Fact]
        public void TypeAndVersionRegistersGiveProductSerialFirmwareAndOptions()
        {
            // Capacity 12; water cooled, G thread, 20; D and special number 5; T1.
            var type = new Type { RawChillerType = "000C14C801410100", RawChillerVersion = "000000D241420007" };

            Assert.Equal("HRR012-WF-20-DT1-X5", type.ProductNumber);
            Assert.Equal("AB007", type.SerialNumber);
            Assert.Equal("2.10", type.FirmwareVersion);
            Assert.True(type.DiSensor);
            Assert.True(type.NotZorZ1Type);

            // Assigning the raw type again decodes it afresh, so the flags of the first value must
            // not linger.
            type.RawChillerType = "000A006400000002";
            Assert.Equal("HRR010-A-10-Z1", type.ProductNumber);
            Assert.False(type.DiSensor);
            Assert.False(type.NotZorZ1Type);
        }

        [Fact]
        public void ProductNumberAppliesTheModelLimitsAndAnotherModelGetsTheDefaultsBack()
        {
            // The value is discarded; the getter is read only for its side effect on the static
            // limits.
            _ = new Type { RawChillerType = "000A006400000100" }.ProductNumber;
            Assert.Equal(15, HrrConstants.MinimumSettingLimit[Setting.TempSp]);
            Assert.Equal(0.4, HrrConstants.MaximumSettingLimit[Setting.AlmHiPrs]);

            _ = new Type { RawChillerType = "0032019000000100" }.ProductNumber;
            Assert.Equal(40, HrrConstants.MinimumSettingLimit[Setting.PumpOutput]);
            Assert.Equal(5, HrrConstants.MinimumSettingLimit[Setting.AlmLoFlow]);
            Assert.Equal(40, HrrConstants.MaximumSettingLimit[Setting.AlmLoFlow]);

            // Capacity 12 is expected to bring no model limits, so every entry changed by the two
            // earlier models must be back at its default.
            _ = new Type { RawChillerType = "000C006400000000" }.ProductNumber;
            foreach (var setting in new[] { Setting.TempSp, Setting.TOTempHi, Setting.PumpOutput, Setting.AlmLoFlow })
            {
                Assert.Equal(HrrConstants.MinimumSettingLimitDefault[setting], HrrConstants.MinimumSettingLimit[setting]);
            }
            foreach (var setting in new[] { Setting.AlmHiPrs, Setting.PumpOutput, Setting.AlmLoFlow })
            {
                Assert.Equal(HrrConstants.MaximumSettingLimitDefault[setting], HrrConstants.MaximumSettingLimit[setting]);
            }
        }
    }
}
