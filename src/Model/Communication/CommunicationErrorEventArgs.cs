/*
 * Event data carrying the text of a communication error for its subscribers.
 */
using System;

namespace HRR.Model.Communication
{
    public class CommunicationErrorEventArgs : EventArgs
    {
        public CommunicationErrorEventArgs(string errorMessage)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; set; }
    }
}
