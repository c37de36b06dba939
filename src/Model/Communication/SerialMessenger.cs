using HRR.ViewModel;
using System;
using System.ComponentModel;
using System.IO.Ports;

namespace HRR.Model.Communication
{
    public class SerialMessenger
    {
        #region Public
        /// <summary>
        /// Initializes a new <see cref="SerialMessenger"/> class instance
        /// </summary>
        /// <param name="hrrCommunication"> A class that provides the serial port objects and the default port</param>
        /// <param name="messages"> Holds both the requests and the responses between communication cycles</param>
        public SerialMessenger(HrrCommunication hrrCommunication, IProvideMessages messages)
        {
            this.hrrCommunication = hrrCommunication;
            this.messages = messages;
            OnCommunicationCompletedAction = OnCommunicationCompleted;
        }
        public event EventHandler<CommunicationErrorEventArgs> CommunicationErrorOccured;
        public event EventHandler ResponsesReceived;
        /// <summary>
        /// Prompts the workers to initiate serial communication. Once the communication is through, calls upon
        /// ParseResponses and raises the <see cref="ResponsesReceived"/> event
        /// </summary>
        public void InitiateCommunication()
        {
            messages.LoadRequests();
            // The worker instance is not kept; completion comes back only through
            // OnCommunicationCompletedAction.
            new AsyncSerialWorker(new BackgroundWorker(), hrrCommunication, messages, OnCommunicationCompletedAction);
        }
        public void ClosePort()
        {
            try
            {
                hrrCommunication.SerialPort.Close();
            }
            catch { }
        }
        #endregion

        #region Private members
        private readonly IProvideMessages messages;
        private readonly Action OnCommunicationCompletedAction;
        private readonly HrrCommunication hrrCommunication;
        #endregion

        /// <summary>
        /// An empty reply set still raises ResponsesReceived. Only the first response is checked
        /// for the Error type, and in that case the replies are neither parsed nor reported.
        /// </summary>
        private void OnCommunicationCompleted()
        {
            if (messages.Responses.Count == 0)
            {
                ResponsesReceived?.Invoke(this, new EventArgs());
                return;
            }
            if (messages.Responses[0].Type == Request.RequestType.Error)
            {
                CommunicationErrorOccured?.Invoke(this, new CommunicationErrorEventArgs(messages.Responses[0].Content));
                return;
            }
            messages.ParseResponses();
            ResponsesReceived?.Invoke(this, new EventArgs());
        }
    }
}
