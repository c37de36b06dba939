/*
 * Turns the chiller's raw operation-status and port I/O register strings into flags and a
 * localized communication text. Assigning RawOperationStatus or RawPortIoStatus reparses only when
 * the text changes. The operation-status parse picks registers by the OperationStati indexes and
 * single bits by the ChillerStatus and LogStatus positions. The port parse reads bits of the first
 * port register by PortInputL positions. The communication text is rebuilt from its leading
 * register whenever the application language changes.
 */
using System;

namespace HRR.Model.Chiller
{
    public class OperationStatus
    {
        private string rawPortIoStatus;
        private const string DefaultRawOperationStatus = "000000000000";
        /// <summary>
        /// Parsed in the constructor, so the flags and Communication hold defined values before any
        /// status arrives.
        /// </summary>
        private string rawOperationStatus = DefaultRawOperationStatus;

        public OperationStatus()
        {
            ParseOperationStatus(rawOperationStatus);
            // The handler cuts the first four characters of Communication, which the parse just
            // above has already set.
            ViewModel.Localization.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Publicly settable, but every operation-status parse overwrites it with bit 1
        /// (RemoteStatus) of the chiller-status register.
        /// </summary>
        public bool CustomerRights { get; set; }

        /// <summary>
        /// Member values are bit positions inside the chiller-status register; only OperatingStatus
        /// (bit 0) and RemoteStatus (bit 1) are read here.
        /// </summary>
        public enum ChillerStatus
        {
            OperatingStatus,
            RemoteStatus,
            ExternalTuning,
            TempReady,
            TempOut,
            FLT,
            WRN,
            MENT,
            ALM,
            IN1,
            IN2
        }

        public enum CommunicationStatus
        {
            receive,
            overrun_err,
            parity_err,
            framing_err,
            receive_over,
            lrc_err,
            crc_err,
            slv_err,
            format_err,
            function_err,
            data_add_err,
            data_ver_err,
            /// <summary>
            /// Numbering skips 12 and 13: send_errmsg is 14 and send_msg 15.
            /// </summary>
            send_errmsg = 14,
            send_msg
        }

        public enum LogStatus
        {
            OperatingStatus,
            PumpDrive,
            DIStatus,
            InterruptionFlag,
        }

        /// <summary>
        /// Register indexes into the split operation-status string: 0 communication, 1 chiller
        /// status, 2 log status.
        /// </summary>
        public enum OperationStati
        {
            CommunicationStatus,
            ChillerStatus,
            LogStatus,
        }

        /// <summary>
        /// Bit positions in the low port-input register: LevelFault 0, LevelWarning 1, WaterLeak 7,
        /// BootSwitch 13.
        /// </summary>
        public enum PortInputL
        {
            LevelFault,
            LevelWarning,
            WaterLeak = 7,
            ZeroOut,
            ContactInput1,
            ContactInput2,
            BootSwitch = 13,
        }

        public enum PortIoStatus
        {
            PortInputL,
            PortInputH,
            PortOutputL,
            PortOutputH,
            V1MinimumAngle,
            V2MinimumAngle,
            MinimumAngleControl
        }

        public bool DiValve { get; private set; }

        public bool Chiller { get; private set; }

        public bool WaterLeakage { get; private set; }

        public bool LevelSwitchWarning { get; private set; }

        public bool LevelSwitchFault { get; private set; }

        public string RawOperationStatus
        {
            get { return rawOperationStatus; }
            set
            {
                if (value != rawOperationStatus)
                {
                    rawOperationStatus = value;
                    ParseOperationStatus(rawOperationStatus);
                }
            }
        }

        /// <summary>
        /// Starts null, so the port flags stay false until a first value is assigned.
        /// </summary>
        public string RawPortIoStatus
        {
            get { return rawPortIoStatus; }
            set
            {
                if (value != rawPortIoStatus)
                {
                    rawPortIoStatus = value;
                    ParsePortIoStatus(rawPortIoStatus);
                }
            }
        }

        public string Communication { get; private set; }

        private void ParsePortIoStatus(string rawPortIoStatus)
        {
            // Only register 0 (PortInputL) of the split string is decoded, and the resulting array
            // is indexed up to WaterLeak (7), so it needs at least eight entries.
            bool[] status = Helpers.ParseRegisterState(Helpers.SplitRegisters(rawPortIoStatus)[(int)PortIoStatus.PortInputL]);
            WaterLeakage = status[(int)PortInputL.WaterLeak];
            LevelSwitchWarning = status[(int)PortInputL.LevelWarning];
            LevelSwitchFault = status[(int)PortInputL.LevelFault];
        }

        private void ParseOperationStatus(string rawOperationStatus)
        {
            string[] operationStatusRegisters = Helpers.SplitRegisters(rawOperationStatus);
            int[] operationStatus = new int[operationStatusRegisters.Length];
            // Base-16 Int16 conversion reads four hex digits as two's complement, so "8000" and
            // above come out negative.
            for (int i = 0; i < operationStatusRegisters.Length; i++)
                operationStatus[i] = Convert.ToInt16(operationStatusRegisters[i], 16);
            // Keeps the raw register text, two spaces, then the localized text for the key built
            // from it; "0003" looks up "CommunicationStatusCode0003".
            Communication = operationStatusRegisters[(int)OperationStati.CommunicationStatus] + "  " +
                            ViewModel.Localization.GetLocalizedValue("CommunicationStatusCode" + operationStatusRegisters[(int)OperationStati.CommunicationStatus]);
            DiValve = Helpers.ExtractBitStateAsBool(operationStatus[(int)OperationStati.LogStatus], (int)LogStatus.DIStatus);
            Chiller = Helpers.ExtractBitStateAsBool(operationStatus[(int)OperationStati.ChillerStatus], (int)ChillerStatus.OperatingStatus);
            CustomerRights = Helpers.ExtractBitStateAsBool(operationStatus[(int)OperationStati.ChillerStatus], (int)ChillerStatus.RemoteStatus);
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            string previousCommunication = Communication;
            // Takes exactly four characters from the start as the register text and rebuilds the
            // same format as ParseOperationStatus in the new language.
            Communication = previousCommunication.Substring(0, 4) + "  " + ViewModel.Localization.GetLocalizedValue("CommunicationStatusCode" + previousCommunication.Substring(0, 4));
        }
    }
}
