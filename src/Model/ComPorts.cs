namespace HRR.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Management;
    using System.Threading;

    /// <summary>
    /// Functionallity to get COM ports list
    /// </summary>
    public class ComPorts
    {
        private BackgroundWorker comPortFetcher;

        /// <summary>
        /// Initializes a new instance of ComPorts class
        /// </summary>
        public ComPorts()
        {
            this.RefreshComPorts();
        }

        /// <summary>
        /// Occurs when the com ports are fetched
        /// </summary>
        public event EventHandler<EventArgs> ComPortsFetched;

        /// <summary>
        /// Gets the com ports
        /// </summary>
        public List<string> Ports { get; private set; }

        /// <summary>
        /// Fetches the connected COM ports asynchronously
        /// </summary>
        public void RefreshComPorts()
        {
            // A refresh while a fetch is running is left to that fetch and its ComPortsFetched.
            if (this.comPortFetcher != null && this.comPortFetcher.IsBusy)
            {
                return;
            }

            this.comPortFetcher = new BackgroundWorker();
            this.comPortFetcher.DoWork += this.FetchComPorts;
            this.comPortFetcher.RunWorkerCompleted += this.OnComPortsFetched;
            this.comPortFetcher.RunWorkerAsync();
        }

        private void FetchComPorts(object sender, DoWorkEventArgs e)
        {
            // Ports is replaced with a new list on the worker thread, so readers should wait for
            // ComPortsFetched.
            Thread.Sleep(100);
            this.Ports = new List<string>();

            // Queries Plug and Play devices of the ports device class and keeps only those whose
            // caption contains "(COM".
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE ClassGuid=\"{4d36e978-e325-11ce-bfc1-08002be10318}\""))
            {
                foreach (ManagementObject port in searcher.Get())
                {
                    if (port["Caption"] != null && port["Caption"].ToString().Contains("(COM"))
                    {
                        this.Ports.Add(port["Caption"].ToString());
                    }
                }
            }

            foreach (var port in this.Ports)
            {
                Logger.Log(port);
            }
        }

        private void OnComPortsFetched(object sender, RunWorkerCompletedEventArgs e)
        {
            // Raised on the worker's completion, then that worker is disposed, not one a listener
            // started meanwhile.
            this.ComPortsFetched?.Invoke(this, new EventArgs());
            ((BackgroundWorker)sender).Dispose();
        }
    }
}
