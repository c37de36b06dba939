using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;
using HRR.Model.Communication;
using Xunit;

namespace HRR.Tests
{
    /// <summary>
    /// Starts peers behind socat, each on a pseudo-terminal linked under a COM port name in the
    /// working directory, where Mono opens a port of that name, and stops them on Dispose. Opening
    /// the ports needs the modem-line library of stubs/ preloaded, as the README's command does.
    /// </summary>
    public sealed class StandInLines : IDisposable
    {
        public const string ChillerPort = "COM7";
        public const int Timeout = 20000;

        private readonly List<Process> peers = new List<Process>();

        /// <summary>
        /// Starts the chiller stand-in of stubs/ on COM7 and waits for its first answer.
        /// </summary>
        public void StartChiller()
        {
            Start(ChillerPort, "EXEC:mono " + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ChillerStandIn.exe"), true);
        }

        /// <summary>
        /// The peer is a socat address; socat's own stdin and stdout are the test's for STDIO.
        /// </summary>
        public Process Start(string port, string peer, bool waitForAnswer = false)
        {
            var link = Path.Combine(Directory.GetCurrentDirectory(), port);
            File.Delete(link);
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + link + " \"" + peer + "\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            peers.Add(socat);

            var watch = Stopwatch.StartNew();
            while (!File.Exists(link) && watch.ElapsedMilliseconds < Timeout)
            {
                Thread.Sleep(20);
            }
            Assert.True(File.Exists(link), "socat made no pseudo-terminal " + link);

            if (waitForAnswer)
            {
                // A peer that is still starting answers late; one request waits for that answer, so
                // that no request of a test times out or draws a second answer.
                using (var probe = new SerialPort(port) { NewLine = "\r\n", ReadTimeout = Timeout })
                {
                    probe.Open();
                    probe.WriteLine(MessageParser.BuildRequests(MessageParser.RegisterOperations.ReadMultiple, "8667", 1)[0]);
                    probe.ReadLine();
                }
            }
            return socat;
        }

        public void Dispose()
        {
            foreach (var socat in peers)
            {
                if (!socat.HasExited)
                    socat.Kill();
                socat.WaitForExit(Timeout);
            }
        }
    }
}
