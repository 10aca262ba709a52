/*
 * Portal and Phone each wrap a dotnet child process launched by Phone.Start from the test output
 * folder with redirected standard input and output. Portal returns from its constructor only once
 * its port accepts TCP connections. Phone aims its HTTP proxy at a given port and gathers printed
 * lines into a buffer shared under a lock. Tests write commands with Send, poll with WaitFor, or
 * call Run, which ends input and waits for the process to exit; Dispose kills whatever is still
 * running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace TelviRa.Tests
{
    /// <summary>The portal stand-in, started as its own process on a free port, as the README starts it.</summary>
    public sealed class Portal : IDisposable
    {
        readonly Process process;

        /// <summary>
        /// The parameterless constructor is the one xUnit uses for the class fixture.
        /// </summary>
        public Portal() : this(FreePort())
        {
        }

        internal Portal(int port)
        {
            Port = port;
            process = Phone.Start("Portal.dll", $"--urls http://127.0.0.1:{port}");
            var started = Stopwatch.StartNew();
            // Polls every 100 ms; opening and disposing a client only probes the port. The
            // exception filter stops matching after 60 seconds, so the SocketException escapes and
            // construction fails.
            while (true)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", port);
                    return;
                }
                catch (SocketException) when (started.Elapsed < TimeSpan.FromSeconds(60))
                {
                    Thread.Sleep(100);
                }
            }
        }

        public int Port { get; }

        public static int FreePort()
        {
            // Binding port 0 lets the system choose a port, which is read back and released so the
            // caller can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            process.Kill();
            // Waiting makes Dispose return only after the process has ended.
            process.WaitForExit();
        }
    }

    /// <summary>stubs/Device with the app installed, reaching the portal through the proxy at the port, as the README starts it.</summary>
    public sealed class Phone : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();

        public Phone(int proxyPort, string lang = "en_US.UTF-8")
        {
            process = Start("Device.dll", "", p =>
            {
                // LANG chooses the app's language; a Hebrew locale gives the Hebrew labels.
                p.Environment["TELVIRA_URL_BASE"] = "http://torim.garriza.example";
                p.Environment["http_proxy"] = $"http://127.0.0.1:{proxyPort}";
                p.Environment["LANG"] = lang;
            });
            // The handler runs off the test thread, so appends and reads of the buffer share one
            // lock. At end of stream e.Data is null and AppendLine adds only a newline.
            process.OutputDataReceived += (_, e) =>
            {
                lock (output)
                {
                    output.AppendLine(e.Data);
                }
            };
            // Reading starts only after the handler is attached, so no early line is missed.
            process.BeginOutputReadLine();
        }

        internal static Process Start(string program, string arguments, Action<ProcessStartInfo> setUp = null)
        {
            var start = new ProcessStartInfo("dotnet", $"{Path.Combine(AppContext.BaseDirectory, program)} {arguments}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = AppContext.BaseDirectory
            };
            // setUp may be null; when given, it can set environment variables before launch.
            setUp?.Invoke(start);
            return Process.Start(start);
        }

        public string Output
        {
            get
            {
                lock (output)
                {
                    return output.ToString();
                }
            }
        }

        public void Send(params string[] commands)
        {
            foreach (string command in commands)
            {
                process.StandardInput.WriteLine(command);
            }
            // One flush after all commands makes sure they reach the process.
            process.StandardInput.Flush();
        }

        public void WaitFor(string text)
        {
            var started = Stopwatch.StartNew();
            while (!Output.Contains(text))
            {
                // After 60 seconds the assertion fails, with the awaited text and all output so
                // far in its message.
                Assert.True(started.Elapsed < TimeSpan.FromSeconds(60), $"never shown: {text}\n{Output}");
                Thread.Sleep(50);
            }
        }

        /// <summary>Runs the commands, then ends the phone's input and gives all that it printed.</summary>
        public string Run(params string[] commands)
        {
            Send(commands);
            // Closing input signals the end of commands, so the device can exit.
            process.StandardInput.Close();
            Assert.True(process.WaitForExit(120_000), Output);
            // After the timed wait succeeds, this wait also lets asynchronous output handling
            // finish, so Output is complete.
            process.WaitForExit();
            return Output;
        }

        public void Dispose()
        {
            // After Run the process has already exited, so only phones left running are killed.
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
    }
}
