/*
 * Finds the serial port a chiller answers on. It works either synchronously for one given port or
 * on a BackgroundWorker across a list of port names, and reports the outcome through
 * ChillerConnectionCompleted. The background path runs SearchChiller on a worker thread, which
 * tries ports whose names start with DeviceName and then pings each port. Its result lands in the
 * chillerFound and hrrCommunication fields, which OnChillerSearchCompleted reads once the worker
 * ends. Pinging opens a port, sends a checksummed message and keeps the port only when the parsed
 * reply is accepted; otherwise it closes the port.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace HRR.Model
{
    public class ChillerSearcher
    {
        #region private fields   
        private const string DeviceName = "SELLEZO Thermo Chiller USB Serial";
        private const string PingMessage = "0486670001";
        /// <summary>
        /// These are the accepted values of the two hex characters at PowerSupplyStartIndex in the
        /// ping reply: "64" parses to 100 and "C8" parses to 200.
        /// </summary>
        private const int PowerSupply100 = 100;
        private const int PowerSupply200 = 200;
        private const int PowerSupplyStartIndex = 9;
        private const int HexadecimalBase = 16;

        private bool chillerFound;

        private Communication.HrrCommunication hrrCommunication;

        private List<string> comPorts;

        private BackgroundWorker searcher;
        #endregion

        #region Events
        public event EventHandler<ChillerConnectionCompletedEventArgs> ChillerConnectionCompleted;
        #endregion

        #region Public Members
        /// <summary>
        /// Returns at once and runs the search on a new BackgroundWorker for each call. The port
        /// list is kept in a field because the worker reads it later, and the event fires from
        /// OnChillerSearchCompleted after the work ends.
        /// </summary>
        public void AutomaticallyConnectChiller(List<string> comPorts)
        {
            this.comPorts = comPorts;

            searcher = new BackgroundWorker();
            searcher.DoWork += new DoWorkEventHandler(SearchChiller);
            searcher.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnChillerSearchCompleted);
            searcher.RunWorkerAsync();
        }

        /// <summary>
        /// Blocks the caller while the port is opened and pinged. It then raises the event with
        /// false as the second flag, where the background search passes true; a null connection
        /// means not found.
        /// </summary>
        public void ManuallyConnectChiller(string comPort)
        {
            Communication.HrrCommunication responseChiller = PingChiller(comPort);
            bool chillerFound;
            if (responseChiller != null)
            {
                chillerFound = true;
            }
            else
            {
                chillerFound = false;
            }

            ChillerConnectionCompleted?.Invoke(this, new ChillerConnectionCompletedEventArgs(chillerFound, false, responseChiller));
        }
        #endregion

        #region Private Members
        private void SearchChiller(object sender, DoWorkEventArgs e)
        {
            this.hrrCommunication = null;
            // Matching by device name wins; pinging every port runs only when no port carrying the
            // known name opens.
            this.hrrCommunication = SearchChillerByName(this.comPorts);

            this.chillerFound = false;

            if (this.hrrCommunication != null)
            {
                chillerFound = true;
            }
            else
            {
                this.hrrCommunication = this.SearchChillerByPinging(this.comPorts);
                if (this.hrrCommunication != null)
                {
                    this.chillerFound = true;
                }
                else
                {
                    this.chillerFound = false;
                }
               
            }
        }

        /// <summary>
        /// Captures what sits inside the first "(COM...)" of a display name. "Device (COM3)" gives
        /// "COM3", a name without that pattern gives just "COM", and null gives "COM999".
        /// </summary>
        private string ShortenComPortName(string deviceName)
        {
            if (deviceName != null)
            {
                return "COM" + System.Text.RegularExpressions.Regex.Match(deviceName, @"\(COM([^)]*)\)").Groups[1].Value;
            }
            else
            {
               return "COM999";
            }
        }

        private Communication.HrrCommunication SearchChillerByName(List<string> comPorts)
        {
            foreach (string comPort in comPorts)
            {
                if (comPort.StartsWith(DeviceName))
                {
                    // A name match that opens is returned without pinging, so the power-supply
                    // check is skipped on this path.
                    Communication.HrrCommunication hrrCommunication = new Communication.HrrCommunication(new Communication.CustomSerialPort(ShortenComPortName(comPort)));
                    if (hrrCommunication.SerialPort.IsOpen)
                    {
                        return hrrCommunication;
                    }
                }
            }

            return null;
        }

        private Communication.HrrCommunication PingChiller(string deviceName)
        {
            Communication.HrrCommunication hrrCommunication = new Communication.HrrCommunication(new Communication.CustomSerialPort(ShortenComPortName(deviceName)));
            
            // Whether the port opened is known only from IsOpen; a closed port returns null before
            // anything is sent.
            if (!hrrCommunication.SerialPort.IsOpen)
            {
                return null;
            }

            string response = "";
            // The checksum covers "65" plus the ping message but not the leading colon.
            response = hrrCommunication.Communicate(":65" + ChillerSearcher.PingMessage + Communication.ChecksumCalculator.CalculateChecksum("65" + ChillerSearcher.PingMessage), true);

            Logger.Log("PingResponse:" + response);

            // Both values start at 0, so a reply that cannot be parsed falls to the default branch
            // and is rejected.
            int powerSupply = 0;
            int chillerStatus = 0;
            // A reply shorter than 11 characters makes Substring throw, a null reply throws on the
            // first call, and non-hex characters make Convert.ToInt16 throw. Each of these is
            // caught below, leaving powerSupply at 0.
            try
            {
                powerSupply = Convert.ToInt16(response.Substring(ChillerSearcher.PowerSupplyStartIndex, 2), ChillerSearcher.HexadecimalBase);
                // These three characters overlap the two read as power supply, so a reply can
                // match the status value 400 even when the power-supply value is neither 100 nor
                // 200. Bit 10 is the water-cooled flag, so only bits 0-9 hold the supply.
                chillerStatus = Helpers.ExtractIntegerPart(Convert.ToInt16(response.Substring(8,3), ChillerSearcher.HexadecimalBase), 9);
            }
            catch
            {
                powerSupply = 0;
            }


            // A value of 100 or 200 keeps the port open. Any other value is accepted only when the
            // status value is 400; otherwise the port is closed before null is returned.
            switch (powerSupply)
            {
                case ChillerSearcher.PowerSupply200:
                case ChillerSearcher.PowerSupply100:
                    break;

                default:
                    if(chillerStatus == 400)
                    {
                        break;
                    }

                    hrrCommunication.SerialPort.Close();
                    return null;
            }

            return hrrCommunication;
        }

        private Communication.HrrCommunication SearchChillerByPinging(List<string> comPorts)
        {
            // Pings ports in list order and returns the first one PingChiller accepts, leaving the
            // later ports untried; rejected ports were already closed inside PingChiller.
            foreach (string comPort in comPorts)
            {
                Communication.HrrCommunication hrrCommunication  = PingChiller(comPort);
                if(hrrCommunication != null)
                {
                    return hrrCommunication;
                }
            }

            return null;
        }

        private void OnChillerSearchCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the thread that started the worker; the worker is disposed only after
            // listeners have run. A search that threw counts as no chiller found.
            ChillerConnectionCompleted?.Invoke(this, new ChillerConnectionCompletedEventArgs(this.chillerFound && e.Error == null, true, this.hrrCommunication));
            this.searcher.Dispose();
        }
        #endregion
    }
}
