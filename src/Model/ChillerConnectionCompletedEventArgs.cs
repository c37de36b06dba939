namespace HRR.Model
{
    using Communication;
    using System;

    /// <summary>
    /// Arguments containing connection results
    /// </summary>
    public class ChillerConnectionCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ChillerConnectionCompletedEventArgs class
        /// </summary>
        /// <param name="chillerConnected">Indicates whether the chiller is connected or not</param>
        /// <param name="automatic">Indicates whether the connection is automatic or not</param>
        /// <param name="hrrCommunication">Contains the messenger to communicate with the device</param>
        public ChillerConnectionCompletedEventArgs(bool chillerConnected, bool automatic, HrrCommunication hrrCommunication)
        {
            this.ChillerConnected = chillerConnected;
            this.Automatic = automatic;
            this.HrrCommunication = hrrCommunication;
        }

        /// <summary>
        /// Gets a value indicating whether the chiller is connected or not
        /// </summary>
        public bool ChillerConnected { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the connection is automatic or not
        /// </summary>
        public bool Automatic { get; private set; }

        /// <summary>
        /// Gets the HRR communication instance
        /// </summary>
        public HrrCommunication HrrCommunication { get; private set; }
    }
}
