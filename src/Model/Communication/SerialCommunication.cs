using HRR.ViewModel;
using System;
using System.IO.Ports;
using System.Threading;

namespace HRR.Model.Communication
{
    public abstract class SerialCommunication
    {
        /// <summary>
        /// Returned results that start with this marker are failures rather than controller data.
        /// </summary>
        public const string ErroneousResponse = "ErroneousResponse";
        private const string IOException = "IOException";
        private const string TimeoutException = "TimeoutException";
        /// <summary>
        /// Number of attempts per request. From the fourth attempt on, the port is reopened before
        /// sending unless pinging.
        /// </summary>
        private const int MaxTimeouts = 7;

        public CustomSerialPort SerialPort { get; set; }
        
        #region Constructor
        /// <summary>
        /// Initializes a new instance of <see cref="SerialCommunication"/> class
        /// </summary>
        /// <param name="serialPort"></param>
        public SerialCommunication(CustomSerialPort serialPort)
        {
            SerialPort = serialPort;
            SetupPort();
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Takes a request as input, translates it to a byte array and sends it to the device using the input serial port
        /// and waits for a response.
        /// Checks whether the structure of the received response follows the protocol and if the checksum is correct.
        /// Checks for various errors such as port timeout or input/output buffer overload.
        /// Check the return variable of the method or the wording in the associated label to identify the errors
        /// </summary>
        /// <param name="request"> Hex string
        /// Example:   8C00 02 0000000000000001 A5</param>
        /// <returns> the response from the controller </returns>
        public string Communicate(string request, bool pinging = false)
        {
            // Characters 3 and 4 are taken as the function code; "04" marks a read, whose reply
            // length is also checked.
            bool readingRequest = request.Substring(3, 2) == "04";
            var response = "";
            var checkedResponse = "";
            for (int i = 0; i < MaxTimeouts; i++)
            {
                // The first three attempts reuse the port as it is; from the fourth on it is reset
                // before writing.
                if (i > 2 && !pinging) Revive();
                try
                {
                    SerialPort.WriteLine(request);
                }
                catch (Exception)
                {
                    response = "ErroneousResponse    IOException    " + Localization.GetLocalizedValue("Reconnection");
                    continue;
                }
                try
                {
                    response = SerialPort.ReadLine();
                }
                catch (TimeoutException)
                {
                    response = "ErroneousResponseTimeoutException    " + Localization.GetLocalizedValue("Reconnection");
                    continue;
                }
                catch (Exception)
                {
                    response = "ErroneousResponse    IOException    " + Localization.GetLocalizedValue("Reconnection");
                    continue;
                }
                checkedResponse = EvaluateResponse(response);
                // A result containing "Wrong" from EvaluateResponse counts as a failed exchange
                // and is retried.
                if (checkedResponse.Contains("Wrong"))
                    continue;

                if (!readingRequest)
                    break;

                // Character 12 is taken as a single digit giving the number of registers read.
                // Example: a digit 2 gives 9 + 2*4 = 17 characters expected.
                uint expectedReadResponseLength = 9 + Convert.ToUInt32(request.Substring(12, 1)) * 4; // 9 characters for the frame and the byte count, 4 for each register read
                if (checkedResponse.Length == expectedReadResponseLength)
                    break;
                // An error reply keeps its own text; a data reply of the wrong length is replaced.
                if (!checkedResponse.StartsWith(ErroneousResponse))
                    checkedResponse = "ErroneousResponse    Wrong response length";
            }
            // If every attempt failed to produce an evaluated reply, the caller receives the last
            // attempt's ErroneousResponse string, never an empty one.
            if (checkedResponse == "")
                checkedResponse = response;
            return checkedResponse;
        }
        #endregion
        #region Checks
        /// <summary>
        /// Checks if the communication response checksum is correct
        /// </summary>
        /// <param name="response"> The communication hex response
        /// Example:   (01 〜 24 〜 E8)
        /// 01             SlaveAddress
        /// 24             FunctionCode
        /// 01             ReturnLength
        /// 00*20          RegisterValue
        /// FC 23          CRC
        /// </param>
        /// <returns> Indicator whether the checksum is correct or not </returns>
        protected abstract bool ReceivedChecksumIsCorrect(string response);
        #endregion
        #region Setup and Connection handling
        /// <summary>
        /// Initializes and opens the serial port connection with the controller using specific settings
        /// </summary>
        protected abstract void SetupPort();

        /// <summary>
        /// Attempts to reestablish the serial port connection
        /// </summary>
        private void Revive()
        {
            try
            {
                SerialPort.DiscardInBuffer();
            }
            catch { }
            try
            {
                SerialPort.DiscardOutBuffer();
            }
            catch { }

            try
            {
                SerialPort.Close();
            }
            catch { }
            Thread.Sleep(250);
            try
            {
                SerialPort.Open();
            }
            catch { }
            Thread.Sleep(250);
        }
        #endregion
        /// <summary>
        /// Evaluates if the response is valid, extracts it to parse it into something readable
        /// </summary>
        /// <param name="response">
        /// Example: 
        /// 01 04 01 00 01 FC 23
        /// 01             SlaveAddress
        /// 04             FunctionCode
        /// 01             ReturnLength
        /// 001            starting from 00 followed by RegisterValue
        /// 00F3           FC 23 = CRC
        /// </param>
        /// <returns>The interpreted values in hex format</returns>
        protected abstract string EvaluateResponse(string response);
    }
}
