/*
 * Checks the Alarms model through its public members. Eight hex digits of RawAlarms become current
 * and newly raised alarm bits; the settings decide when the chiller must stop; a record selection
 * echo gives the selected alarm; and the alarm records are filtered to the active alarms. Newness
 * is judged against the status set before it, so the order of the assignments in a test matters.
 */
using System.Linq;
using HRR.Model.Chiller;
using HRR.Model.Communication;
using Xunit;

namespace HRR.Tests
{
    public class AlarmsTests
    {
        /// <summary>
        /// Lists the indexes out of 32 whose NewAlarmTable flag is set, so the new alarms can be
        /// compared as one array.
        /// </summary>
        private static int[] NewAlarms(Alarms alarms) => Enumerable.Range(0, 32).Where(i => alarms.NewAlarmTable[i]).ToArray();

        [Fact]
        public void OnlyAlarmsThatWereClearInTheLastStatusAreNew()
        {
            var alarms = new Alarms { RawAlarms = "00010000" };
            Assert.True(alarms.NewAlarmOccured);
            Assert.Equal(new[] { 0 }, NewAlarms(alarms));

            // The same value again raises nothing new, because only bits that were clear in the
            // previous status count as new.
            alarms.RawAlarms = "00010000";
            Assert.False(alarms.NewAlarmOccured);

            // Bit 1 of the second register becomes index 16 + 1 = 17, and it is the only new one.
            alarms.RawAlarms = "00010002";
            Assert.Equal(new[] { 17 }, NewAlarms(alarms));
            // The indexer counts from one where NewAlarmTable counts from zero: new index 17 reads
            // as alarms[18], and the older index 0 reads as alarms[1].
            Assert.True(alarms[1] && alarms[18]);
        }

        [Fact]
        public void AlarmOccuredWhileAnyAlarmBitIsSet()
        {
            var alarms = new Alarms { RawAlarms = "00000002" };
            Assert.True(alarms.AlarmOccured);

            alarms.RawAlarms = "00000000";
            Assert.False(alarms.AlarmOccured);
        }

        [Fact]
        public void ChillerMustStopOnlyForNewAlarmsThatSettingsRegister51MarksAsStopping()
        {
            var settings = new Settings();
            var registers = (string[])settings.ProcessedSettings.Clone();
            // Register 51 is given 0002, which per the test name marks bit 1, index 17, as
            // stopping, while register 50 marks nothing.
            registers[50] = "0000";
            registers[51] = "0002";
            settings.RawSettings = string.Concat(registers);
            var alarms = new Alarms();
            alarms.UpdateAlarmConfiguration(settings.ProcessedSettings);

            // Index 0 is new but not marked, so there is no stop; index 17 then becomes new and
            // marked, so the chiller must stop; the repeat leaves nothing new, so the flag clears.
            alarms.RawAlarms = "00010000";
            Assert.False(alarms.ChillerMustStop);
            alarms.RawAlarms = "00010002";
            Assert.True(alarms.ChillerMustStop);
            alarms.RawAlarms = "00010002";
            Assert.False(alarms.ChillerMustStop);
        }

        [Fact]
        public void SelectedAlarmIsTheNumberEchoedByTheRecordSelection()
        {
            var alarms = new Alarms();

            // A write-single echo to 8C06 carrying 0005, with XX in the checksum place, which
            // ExtractResponse is expected to accept.
            alarms.ParseSelectedAlarm(MessageParser.ExtractResponse(":65068C060005XX"));

            Assert.Equal(5, alarms.SelectedAlarm);
        }

        [Fact]
        public void CurrentAlarmFilterKeepsOneRecordPerActiveAlarm()
        {
            // 00030000 sets indexes 0 and 1, and of the records coded 1 to 3 only codes 1 and 2
            // stay, so codes count from one.
            var alarms = new Alarms { RawAlarms = "00030000" };
            foreach (var code in new[] { 1, 2, 3 })
            {
                alarms.Records.Add(new AlarmRecord { Code = code });
            }

            alarms.FilterCurrentAlarms();

            Assert.Equal(new[] { 1, 2 }, alarms.Records.Select(r => r.Code));
        }
    }
}
