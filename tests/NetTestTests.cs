/*
 * These tests run the connection tester against loopback listeners. A listener bound to port 0
 * gives an open port, and one that is started and then stopped gives a closed port. One test
 * starts the built program as a child process and checks its printed lines. The others call the
 * tester's methods directly and then check each entry's State, AddInfo or ToString. Every listener
 * is stopped at the end of its test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace netcheckui.Tests
{
    public class NetTestTests
    {
        private static TcpListener OpenListener()
        {
            // Port 0 makes the OS pick a free port, so parallel tests do not collide; PortOf reads
            // the real number back.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private static string PortOf(TcpListener listener)
        {
            // The listener is bound to an IPAddress, so LocalEndpoint is an IPEndPoint, and after
            // Start its Port is the assigned one.
            return ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
        }

        /// <summary>
        /// A port that a listener took and then released, so nothing answers on it.
        /// </summary>
        private static string ClosedPort()
        {
            TcpListener listener = OpenListener();
            string port = PortOf(listener);
            // Stopping frees the port, so a connect to it is refused; the test expects "Failure. 0
            // ms." for it.
            listener.Stop();
            return port;
        }

        [Fact]
        public void StartPrintsALineForEachEntry()
        {
            TcpListener listener = OpenListener();
            string open = PortOf(listener);
            string closed = ClosedPort();
            // The arguments form two name, IP and port triples, which Main reads in groups of
            // three.
            ProcessStartInfo info = new ProcessStartInfo("dotnet", new string[] { Path.Combine(AppContext.BaseDirectory, "netcheckui.dll"), "web", "127.0.0.1", open, "closed", "127.0.0.1", closed });
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // Reading to the end before WaitForExit keeps a full output pipe from stalling the
                // child.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                // A regex is used because the elapsed milliseconds vary.
                Assert.Matches(@"\+ web IP: 127\.0\.0\.1 Port: " + open + @" => Success\. \d+ ms\.", output);
                Assert.Contains("! closed IP: 127.0.0.1 Port: " + closed + " => Failure. 0 ms.", output);
            }
            listener.Stop();
        }

        [Fact]
        public void ExecuteTestRunsOnlyTheFirstMaxEntries()
        {
            TcpListener listener = OpenListener();
            ConnectionEntry[] entries = new ConnectionEntry[]
            {
                new ConnectionEntry("a", "127.0.0.1", PortOf(listener)),
                new ConnectionEntry("b", "127.0.0.1", PortOf(listener))
            };
            // With a limit of 1, only entries[0] is tested; entries[1] stays NOT_RUN.
            new NetTest().ExecuteTest(entries, 1);
            Assert.Equal(ConnectionEntry.ConnectionState.OK_RUN, entries[0].State);
            Assert.Equal(ConnectionEntry.ConnectionState.NOT_RUN, entries[1].State);
            // The first entry's connection waits in the listen backlog, so AcceptSocket returns
            // it.
            using (Socket accepted = listener.AcceptSocket())
            {
                // This bounds Receive to 2 s so the test cannot hang.
                accepted.ReceiveTimeout = 2000;
                Assert.Equal(0, accepted.Receive(new byte[1])); // the tester closed its socket
            }
            listener.Stop();
        }

        [Fact]
        public void ThreadedTestOfOneEntryHoldsItsResultOnReturn()
        {
            TcpListener listener = OpenListener();
            ConnectionEntry open = new ConnectionEntry("open", "127.0.0.1", PortOf(listener));
            ConnectionEntry closed = new ConnectionEntry("closed", "127.0.0.1", ClosedPort());
            // This overload is expected to have finished when it returns, so the states are
            // checked with no wait.
            NetTest.ExecuteThreadedTest(open);
            NetTest.ExecuteThreadedTest(closed);
            Assert.Equal(ConnectionEntry.ConnectionState.OK_RUN, open.State);
            Assert.Equal(ConnectionEntry.ConnectionState.FAIL_RUN, closed.State);
            Assert.NotEmpty(closed.AddInfo);
            listener.Stop();
        }

        [Fact]
        public void ThreadedTestOfEntriesFillsThemOnTheWorker()
        {
            TcpListener listener = OpenListener();
            ConnectionEntry[] entries = new ConnectionEntry[]
            {
                new ConnectionEntry("a", "127.0.0.1", PortOf(listener)),
                new ConnectionEntry("b", "127.0.0.1", ClosedPort())
            };
            NetTest.ExecuteThreadedTest(entries, 2);
            // The array overload returns before its worker is done, so the test polls for up to 5
            // s on the last entry and then checks entries[0] without a wait of its own.
            SpinWait.SpinUntil(() => entries[1].State != ConnectionEntry.ConnectionState.NOT_RUN, 5000);
            Assert.Equal(ConnectionEntry.ConnectionState.OK_RUN, entries[0].State);
            Assert.Equal(ConnectionEntry.ConnectionState.FAIL_RUN, entries[1].State);
            listener.Stop();
        }

        [Fact]
        public void ResetStateClearsAFailedRun()
        {
            ConnectionEntry entry = new ConnectionEntry("closed", "127.0.0.1", ClosedPort());
            new NetTest().ExecuteTest(entry);
            entry.ResetState();
            Assert.Empty(entry.AddInfo);
            Assert.StartsWith("?", entry.ToString());
            Assert.Contains("Not run", entry.ToString());
        }
    }
}
