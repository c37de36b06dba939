/*
 * Configures the serial port for the device and checks each reply's framing, error code and
 * checksum, turning bad replies into strings that contain ErroneousResponse. A valid reply starts
 * with ":" and the device id and ends in two hex checksum characters, which ChecksumCalculator
 * computes over everything between the colon and them. ReceivedChecksumIsCorrect, SetupPort and
 * EvaluateResponse override SerialCommunication members, and the string EvaluateResponse returns
 * stands in place of the raw reply.
 */
using System.IO.Ports;
using HRR.ViewModel;

namespace HRR.Model.Communication
{
    public class HrrCommunication : SerialCommunication
    {
        private const string DeviceId = "65";
        private const string ErrorFunctionCode = "8";
        private const string WriteMultipleErrorFunctionCode = "9";
        private const string ChecksumError = "CRC Error   ";
        private const string RequestError = "Erroneous Request   ";

        private const int BaudRate = 115200;
        private const int ChecksumLength = 2;
        private const int RelevantStartIndex = 1;
        private const int WrappedCutOffLength = 3;
        private const int ChecksumStartIndexCutOffLength = 2;
        private const int NumberOfDataBits = 7;
        private const int Timeout = 200;

        /// <summary>
        /// The views whose requests are keyed in Request, by their view model names.
        /// </summary>
        public static class Window
        {
            public const string MainWindow = ViewModelDescriptor.MainWindowViewModelName;
            public const string DiagramAir = ViewModelDescriptor.DiagramAirViewModelName;
            public const string DiagramWater = ViewModelDescriptor.DiagramWaterViewModelName;
            public const string CustomerCommunication = ViewModelDescriptor.CustomerCommunicationViewModelName;
            public const string Maintenance = ViewModelDescriptor.MaintenanceViewModelName;
            public const string Settings = ViewModelDescriptor.SettingsViewModelName;
        }

        public HrrCommunication(CustomSerialPort serialPort) : base(serialPort) { }

        protected override bool ReceivedChecksumIsCorrect(string wrappedMessage)
        {
            // Compares the last two characters with the checksum of the text between the colon and
            // them: in ":6504ABEC" the sum 0x65+0x04+0xAB=276 has low byte 20, giving "EC", so it
            // passes.
            return ExtractChecksum(wrappedMessage).Equals(ChecksumCalculator.CalculateChecksum(ExtractChecksumRelevantContent(wrappedMessage)));
        }

        protected override void SetupPort()
        {
                // The settings are applied on every call, even when the port is already open, and
                // the port is opened only if closed; timeouts are in milliseconds, so 200 here.
                SerialPort.DataBits = NumberOfDataBits;
                SerialPort.StopBits = StopBits.One;
                SerialPort.Parity = Parity.Even;
                SerialPort.Handshake = Handshake.None;
                SerialPort.NewLine = "\r\n";
                SerialPort.ReadTimeout = Timeout;
                SerialPort.WriteTimeout = Timeout;
                SerialPort.BaudRate = BaudRate;

            if (!SerialPort.IsOpen)
            {
                SerialPort.Open();
            }
        }

        private string ExtractChecksum(string wrappedMessage)
        {
            return wrappedMessage.Substring(wrappedMessage.Length - ChecksumLength, ChecksumLength);
        }

        private string ExtractChecksumRelevantContent(string wrappedMessage)
        {
            // Substring(1, Length-3) skips the colon and the two checksum characters, so the last
            // two characters of the reply must be the checksum.
            return wrappedMessage.Substring(RelevantStartIndex, wrappedMessage.Length - WrappedCutOffLength);
        }

        protected override string EvaluateResponse(string response)
        {
            // Checks run in this order and the first failure wins: an existing error marker, a
            // wrong start, a device error code, then the checksum.
            if (response.Contains(ErroneousResponse)) return response;
            if (!response.StartsWith(@":" + DeviceId))
            {
                return ErroneousResponse + "    Wrong Start" + "    Message:    " + response;
            }

            // An "8" right after the device id, or a "9" for a write-multiple request, marks an
            // error reply, and its checksum is not checked.
            if (response.StartsWith(@":" + DeviceId + ErrorFunctionCode) || response.StartsWith(@":" + DeviceId + WriteMultipleErrorFunctionCode))
            {
                return ErroneousResponse + " " + RequestError + "    Message:    " + response;
            }

            if (!ReceivedChecksumIsCorrect(response))
            {
                // Unlike the other error strings, this one leaves out the received text.
                return ErroneousResponse + ChecksumError;
            }
            return response;
        }
    }
}
