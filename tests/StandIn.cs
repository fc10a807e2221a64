/*
 * Runs DeviceStandIn.exe under mono as a child process on a unique port path and gathers each line
 * it prints, so tests can wait for the commands it received. A background thread fills a shared
 * list under a lock, and Received polls that list. Dispose closes the process input and waits for
 * it to exit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Program.Tests
{
    /// <summary>
    /// Démarre le stand-in d'appareil (stubs/DeviceStandIn) et recueille les commandes qu'il reçoit
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process _process;
        private readonly List<string> _listReceived = new List<string>();

        public StandIn(string strKind, string strName = "", string strVersion = "")
        {
            // A fresh GUID gives each instance its own path in the temp folder.
            PortName = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            _process = Process.Start(new ProcessStartInfo("mono", string.Format("DeviceStandIn.exe {0} {1} \"{2}\" \"{3}\"", PortName, strKind, strName, strVersion))
            {
                UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
                WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory,
            });
            // Blocks until the process prints its first line, which is dropped, so the reader
            // thread collects only later lines.
            _process.StandardOutput.ReadLine();
            new Thread(() =>
            {
                string strLine;
                while ((strLine = _process.StandardOutput.ReadLine()) != null)
                    lock (_listReceived)
                        _listReceived.Add(strLine);
            }) { IsBackground = true }.Start();
        }

        public string PortName { get; private set; }

        /// <summary>
        /// Vrai quand le stand-in a reçu cette commande (attendue au plus deux secondes)
        /// </summary>
        public bool Received(string strCommand)
        {
            // 200 tries 10 ms apart make the two-second wait.
            for (int i = 0; i < 200; i++)
            {
                lock (_listReceived)
                    if (_listReceived.Contains(strCommand))
                        return true;
                Thread.Sleep(10);
            }
            return false;
        }

        public void Dispose()
        {
            // Closing standard input is the only stop signal given; the wait is capped at five
            // seconds and the process is not killed.
            _process.StandardInput.Close();
            _process.WaitForExit(5000);
        }
    }
}
