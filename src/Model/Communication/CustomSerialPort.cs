/*
 * Serial port whose Open and Dispose hide the base versions: Open logs failures instead of
 * throwing, and a successful open suppresses finalization of the underlying stream, which
 * Dispose(bool) re-registers before the base disposal runs.
 */
using System;
using System.ComponentModel;
using System.IO.Ports;

namespace HRR.Model.Communication
{
    public class CustomSerialPort:SerialPort
    {
        public CustomSerialPort(IContainer container)
            : base(container)
        {
        }

        public CustomSerialPort(string portName)
            : base(portName)
        {
        }

        public CustomSerialPort()
            : base()
        {
        }

        /// <summary>
        /// Hides rather than overrides SerialPort.Open, so it runs only when called through a
        /// CustomSerialPort reference; after a failure the port stays closed and callers must check
        /// IsOpen.
        /// </summary>
        public new void Open()
        {
            try
            {
                base.Open();
                GC.SuppressFinalize(BaseStream);// Suppresses crashes caused by serial port disposal
            }
            catch (Exception exception)
            {
                Logger.Log("Opening Serial Port failed;;" + exception.Message);
            }
        }

        public new void Dispose()
        {
            try
            {
                // BaseStream throws when the port is not open, so this and the re-registration
                // below are guarded.
                BaseStream.Close();
            }
            catch
            {
                //Do Nothing
            }
            Dispose(true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Container != null)
            {
                Container.Remove(this);
            }

            try
            {
                GC.ReRegisterForFinalize(BaseStream);// Calling original destructor 
            }
            catch
            {
                //Do Nothing
            }
            base.Dispose(disposing);
        }
    }
}
