// Stands in for the chiller, a device that cannot be had here (see README, Stand-ins).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace HRR.Stubs
{
    /// <summary>
    /// Reads request frames from stdin and answers on stdout as slave 65 (":" + slave + function +
    /// data + LRC + CRLF), from the register table in Registers.txt beside it. Behind socat the two
    /// streams become the serial line.
    /// </summary>
    internal static class ChillerStandIn
    {
        private const string SlaveId = "65";
        private const int SettingsAddress = 0x8600;
        private const int SettingsWriteAddress = 0x8F00;
        private const int SettingsCount = 80;
        private const int OperationModeAddress = 0x8C00;
        private const int OperationRequestAddress = 0x8C04;
        private const int AlarmRecordSelectAddress = 0x8C06;
        private const int AlarmRecordAddress = 0x8500;
        private const int AlarmRecordSize = 26;
        private const int ChillerStatusAddress = 0x8251;
        private const int InitializationBit = 8;
        private const string IllegalAddress = "02";

        private static readonly Dictionary<int, int> registers = new Dictionary<int, int>();
        private static readonly List<int> factorySettings = new List<int>();
        private static readonly List<int[]> alarmRecords = new List<int[]>();

        private static void Main()
        {
            Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Registers.txt"));

            string request;
            while ((request = Console.In.ReadLine()) != null)
            {
                var reply = Answer(request.Trim());
                if (reply != null)
                {
                    Console.Out.Write(reply + Lrc(reply.Substring(1)) + "\r\n");
                    Console.Out.Flush();
                }
            }
        }

        /// <summary>
        /// Each line is a key and hex registers: a 4-digit address holds its registers from there
        /// on, "factory" adds to the factory settings, "record" is one alarm record.
        /// </summary>
        private static void Load(string path)
        {
            foreach (var line in File.ReadAllLines(path))
            {
                var fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length < 2 || fields[0].StartsWith("#"))
                    continue;

                var values = fields.Skip(1).Select(field => Convert.ToInt32(field, 16)).ToArray();
                if (fields[0] == "factory")
                    factorySettings.AddRange(values);
                else if (fields[0] == "record")
                    alarmRecords.Add(values);
                else
                    Store(Convert.ToInt32(fields[0], 16), values);
            }
        }

        /// <summary>
        /// Returns the reply without its LRC, or null for a frame that is not for this slave, fails
        /// its LRC or has a function the program does not use; those are left unanswered.
        /// </summary>
        private static string Answer(string request)
        {
            if (request.Length < 11 || !request.StartsWith(":" + SlaveId)
                || Lrc(request.Substring(1, request.Length - 3)) != request.Substring(request.Length - 2))
                return null;

            var function = request.Substring(3, 2);
            var address = Convert.ToInt32(request.Substring(5, 4), 16);
            var body = request.Substring(9, request.Length - 11);

            switch (function)
            {
                case "04":
                    var count = Convert.ToInt32(body, 16);
                    var data = "";
                    for (int i = 0; i < count; i++)
                    {
                        int value;
                        if (!TryRead(address + i, out value))
                            return ":" + SlaveId + "84" + IllegalAddress;
                        data += value.ToString("X4");
                    }
                    return ":" + SlaveId + "04" + (count * 2).ToString("X2") + data;
                case "06":
                    Write(address, Convert.ToInt32(body, 16));
                    return request.Substring(0, request.Length - 2);
                case "10":
                    for (int i = 0; i < Convert.ToInt32(body.Substring(0, 4), 16); i++)
                    {
                        Write(address + i, Convert.ToInt32(body.Substring(6 + i * 4, 4), 16));
                    }
                    return request.Substring(0, 13);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The record area at 8500 shows the record selected at 8C06; a record the unit has not
        /// logged reads as zeros.
        /// </summary>
        private static bool TryRead(int address, out int value)
        {
            if (address >= AlarmRecordAddress && address < AlarmRecordAddress + AlarmRecordSize)
            {
                var record = registers[AlarmRecordSelectAddress];
                value = record < alarmRecords.Count ? alarmRecords[record][address - AlarmRecordAddress] : 0;
                return true;
            }

            return registers.TryGetValue(address, out value);
        }

        /// <summary>
        /// Settings are written at 8F00 and read back at 8600; the run request shows as the
        /// operating bit of the chiller status, and the initialization mode restores the factory
        /// settings.
        /// </summary>
        private static void Write(int address, int value)
        {
            if (address >= SettingsWriteAddress && address < SettingsWriteAddress + SettingsCount)
                address += SettingsAddress - SettingsWriteAddress;

            registers[address] = value;

            if (address == OperationRequestAddress)
                registers[ChillerStatusAddress] = registers[ChillerStatusAddress] & ~1 | value & 1;

            if (address == OperationModeAddress && (value & InitializationBit) != 0)
                Store(SettingsAddress, factorySettings.ToArray());
        }

        private static void Store(int address, int[] values)
        {
            for (int i = 0; i < values.Length; i++)
            {
                registers[address + i] = values[i];
            }
        }

        /// <summary>
        /// Two's complement of the sum of the hex byte pairs.
        /// </summary>
        private static string Lrc(string hexPairs)
        {
            var sum = 0;
            for (int i = 0; i + 1 < hexPairs.Length; i += 2)
            {
                sum += Convert.ToInt32(hexPairs.Substring(i, 2), 16);
            }
            return (-sum & 0xFF).ToString("X2");
        }
    }
}
