/*
 * Sends a batch of serial requests on a BackgroundWorker and stores the replies in the shared
 * IProvideMessages object. The constructor wires its handlers and starts the worker at once, so
 * creating an instance starts the exchange. Requests go out one at a time in list order, and each
 * reply keeps its request's Type and Static flag. When the worker ends, the completion callback
 * runs first, then the handlers are detached and the worker disposed, so a worker serves one batch
 * only.
 */
using System;
using System.ComponentModel;

namespace HRR.Model.Communication
{
    internal class AsyncSerialWorker
    {
        private readonly BackgroundWorker backgroundWorker;
        private readonly HrrCommunication hrrCommunication;
        private readonly Action OnCommunicationCompletedAction;
        private readonly IProvideMessages messages;

        public AsyncSerialWorker(BackgroundWorker backgroundWorker, HrrCommunication hrrCommunication, IProvideMessages messages, Action onCommunicationCompleted)
        {
            this.backgroundWorker = backgroundWorker;
            this.hrrCommunication = hrrCommunication;
            this.messages = messages;
            this.OnCommunicationCompletedAction = onCommunicationCompleted;

            backgroundWorker.DoWork += Communicate;
            backgroundWorker.RunWorkerCompleted += this.OnCommunicationCompleted;
            backgroundWorker.RunWorkerAsync();
        }

        private void OnCommunicationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnCommunicationCompletedAction();
            backgroundWorker.RunWorkerCompleted -= OnCommunicationCompleted;
            backgroundWorker.DoWork -= Communicate;
            backgroundWorker.Dispose();
        }

        private void Communicate(object sender, DoWorkEventArgs e)
        {
            for (var i = 0; i < messages.Requests.Count; i++)
            {
                var response = hrrCommunication.Communicate(messages.Requests[i].Content, false);
                messages.Responses.Add(new Message() { Type = messages.Requests[i].Type, Content = response, Static = messages.Requests[i].Static });

                if (response.Contains(HrrCommunication.ErroneousResponse))
                {
                    // On the first reply carrying the error marker, the replies gathered so far
                    // are dropped so callers see a single Error message; the port is closed and
                    // the loop stops whether Close succeeds or throws.
                    messages.Responses.Clear();
                    messages.Responses.Add(new Message { Type = Request.RequestType.Error, Content = response });
                    try
                    {
                        hrrCommunication.SerialPort.Close();
                    }
                    catch
                    {
                        break;
                    }
                    break;
                }
            }
        }
    }
}
