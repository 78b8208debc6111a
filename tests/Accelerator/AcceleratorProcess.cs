/*
 * Runs the accelerator program as a child process in a throwaway Home folder, and gives tests a
 * WCF client and helpers for reading its files. The constructor picks a free port and writes a
 * config and a program copy into Home/app. Start launches that copy with XDG_DATA_HOME set to
 * Home, so the program's cache and logs land under Root. StartAndConnect must run before any call
 * on the client. Dispose closes the channel, kills every process started and deletes Home.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Autodesk.RevitServer.Client.Accelerator.Core;

namespace Tests.Accelerator
{
    /// <summary>
    /// Starts the accelerator as the README does (under a runtime copy named after the program), with its own
    /// home (XDG_DATA_HOME), port and settings, and talks to it over WCF.
    /// </summary>
    internal sealed class AcceleratorProcess : IDisposable
    {
        private const string Name = "Autodesk.RevitServer.Client.Accelerator";
        private static readonly string BinDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "Autodesk.RevitServer.Client.Accelerator", "bin", "Release"));
        private readonly List<Process> processes = new List<Process>();
        private ChannelFactory<IPacService> factory;

        public AcceleratorProcess(IDictionary<string, string> settings = null)
        {
            Home = Path.Combine(Path.GetTempPath(), "acc-" + Guid.NewGuid().ToString("N"));
            Root = Path.Combine(Home, "Autodesk", "Revit", "PacCache");
            var app = Directory.CreateDirectory(Path.Combine(Home, "app")).FullName;
            // Binding port 0 lets the OS pick a free loopback port; the listener is stopped at
            // once so the program can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var config = XDocument.Load(Path.Combine(BinDir, Name + ".exe.config"));
            foreach (var kv in settings ?? new Dictionary<string, string>())
            {
                // A key missing from the built config makes First throw, so settings can only
                // change keys the config already has.
                config.Descendants("add").First(e => (string)e.Attribute("key") == kv.Key).SetAttributeValue("value", kv.Value);
            }
            config.Descendants("endpoint").First().SetAttributeValue("address", Address);
            config.Save(Path.Combine(app, Name + ".exe.config"));
            File.Copy(Path.Combine(BinDir, Name + ".exe"), Path.Combine(app, Name + ".exe"));
            // Because this runtime copy is named after the program, the process that Start
            // launches carries the program's name while it runs the copied exe.
            File.Copy("/proc/self/exe", Path.Combine(app, Name)); // the runtime running the tests
        }

        public string Home { get; }
        public string Root { get; }
        public int Port { get; }
        public string Address => "http://127.0.0.1:" + Port + "/PacService";
        public string PacLog => Path.Combine(Root, "Logs", "pac.log");

        public Process Start()
        {
            var app = Path.Combine(Home, "app");
            // The EnvironmentVariables below reach the child only when UseShellExecute is false.
            var info = new ProcessStartInfo(Path.Combine(app, Name), Path.Combine(app, Name + ".exe")) { UseShellExecute = false };
            info.EnvironmentVariables["XDG_DATA_HOME"] = Home;
            // Only the exe was copied, so the program loads its other assemblies from the build
            // output.
            info.EnvironmentVariables["MONO_PATH"] = BinDir;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            var process = Process.Start(info);
            processes.Add(process);
            return process;
        }

        /// <summary>Starts the program and waits until its service answers.</summary>
        public IPacService StartAndConnect()
        {
            Start();
            factory = new ChannelFactory<IPacService>(new BasicHttpBinding { TransferMode = TransferMode.Streamed, MaxReceivedMessageSize = int.MaxValue }, Address);
            var client = factory.CreateChannel();
            // until bounds the polling below: a refused call is retried every 300 ms, and after 60
            // s the catch filter is false, so the CommunicationException reaches the test.
            var until = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                try
                {
                    // A GetStream with blank arguments serves as a ping, and its answer is
                    // discarded.
                    client.GetStream(" ", " ", " ").Dispose();
                    return client;
                }
                catch (CommunicationException) when (DateTime.UtcNow < until)
                {
                    Thread.Sleep(300);
                }
            }
        }

        public static string Read(Stream stream)
        {
            // Disposing the reader also closes the stream it was given, so a GetStream answer can
            // be read only once.
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Waits until pac.log holds the text (one-way calls are handled after they return).</summary>
        public bool LogHas(string text, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            // Because this is a do-while, a call with seconds 0 still checks the log once, which
            // tests use to assert that text is absent right now.
            do
            {
                if (File.Exists(PacLog) && ReadShared(PacLog).Contains(text))
                {
                    return true;
                }
                Thread.Sleep(200);
            }
            while (DateTime.UtcNow < until);
            return false;
        }

        public static string ReadShared(string path)
        {
            // Sharing ReadWrite and Delete lets this read succeed while the program holds the file
            // open for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            {
                return Read(stream);
            }
        }

        public void Dispose()
        {
            // Close throws on a faulted channel, and Abort then releases it.
            try { factory?.Close(); } catch (Exception) { factory?.Abort(); }
            foreach (var process in processes.Where(p => !p.HasExited))
            {
                process.Kill();
                // Waiting gives each process time to release its files before Home is deleted.
                process.WaitForExit(10000);
            }
            try { Directory.Delete(Home, true); } catch (Exception) { }
        }
    }
}
