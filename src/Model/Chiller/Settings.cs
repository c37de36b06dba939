/*
 * Holds the chiller's settings as a raw hex string split into registers, starting from a built-in
 * factory block. It composes a requested settings string by overlaying changed registers on the
 * current ones.
 */
using System;
using System.Text;

namespace HRR.Model.Chiller
{
    public class Settings
    {
        public const string DiFactorySettings = "07D0000000000064000200FA0032000000000DAC03E8000A0064FF9C00B4025800050FA001F4025800050007000001F400050028000501C20FA003E8001E138800000FA013881388001A00FA003202D5000000000000000000000000000000000A0A10000101E4970C00100000080001000000000000000000000000000100021009008500000000000000000000000000000000000000000000000000000000";

        private string rawSettings = DiFactorySettings;
        public string RequestedSettings { get; set; }

        public Settings()
        {
            // Splits the factory block at once, so ProcessedSettings is populated before any read.
            UpdateSettings(rawSettings);
        }

        /// <summary>
        /// True when the CommSet register is odd: "0001" gives true and "0000" false.
        /// </summary>
        public bool IsRtu => Convert.ToInt16(ProcessedSettings[(int)SettingConstants.Setting.CommSet], 16) % 2 == 0 ? false : true;

        public string RawSettings
        {
            get
            {
                return rawSettings;
            }
            set
            {
                if (rawSettings != value)
                {
                    rawSettings = value;
                    UpdateSettings(rawSettings);
                }
            }
        }

        public string[] ProcessedSettings { get; private set; }

        public string SetTemperature { get; set; }

        public void SetRequestedSettings(string[] writeSettings)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < writeSettings.Length; i++)
            {
                // Null entries fall back to the current register; with current {"07D0", "0000"}
                // and input {null, "0010"}, the result is "07D00010", joined without separators.
                if (writeSettings[i] != null)
                    sb.Append(writeSettings[i]);
                else
                    sb.Append(ProcessedSettings[i]);
            }
            RequestedSettings = sb.ToString();
        }

        private void UpdateSettings(string settings)
        {
            ProcessedSettings = Helpers.SplitRegisters(settings);
        }
    }
}
