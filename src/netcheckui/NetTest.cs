/*
 * Checks TCP reachability by connecting to each entry's IP and port, then writes the state, any
 * failure message and the elapsed milliseconds back into the ConnectionEntry. The array form tests
 * the first max entries in order. The threaded forms run the same work on a new thread: the array
 * form returns at once while the thread fills in the entries, and the single form waits until its
 * check ends. NetTestParams carries the array and the count through Thread.Start, which accepts
 * only one object.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace netcheckui
{
    public class NetTest
    {
        public class NetTestParams
        {
            public ConnectionEntry[] entries;
            public int max;
        }

        public void ExecuteTest(ConnectionEntry[] entries, int max)
        {
            // max must not exceed entries.Length, or indexing throws.
            for (int i = 0; i < max; i++)
            {
                this.ExecuteTest(entries[i]); // create socket and test
            }
        }

        public void ExecuteTest(ConnectionEntry entry)
        {
            try
            {
                long t1 = DateTime.Now.Ticks;
                using Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendTimeout, 1000);
                IPAddress ipAddress = IPAddress.Parse(entry.IP);
                // Only SocketException is caught below, so an unparsable IP or port throws to the
                // caller.
                sock.Connect(ipAddress, System.Convert.ToInt32(entry.Port));
                entry.State = ConnectionEntry.ConnectionState.OK_RUN;
                long t2 = DateTime.Now.Ticks;
                // Ticks are 100 ns units, so a gap of 250000 ticks gives 250000 / 10000 = 25 ms.
                entry.ResponseTime = (int)((t2 - t1) / TimeSpan.TicksPerMillisecond);
            }
            catch (SocketException exp)
            {
                // ResponseTime is not set on failure, so it keeps any earlier value.
                entry.State = ConnectionEntry.ConnectionState.FAIL_RUN;
                entry.AddInfo = exp.Message;
            }
        }

        public static void ExecuteThreadedTest(ConnectionEntry[] entries, int max)
        {
            NetTest.NetTestParams par = new NetTest.NetTestParams();
            par.entries = entries;
            par.max = max;
            Thread t1 = new Thread(ThreadProcAll);
            // Returns without waiting, and the entries change on the background thread while the
            // caller goes on.
            t1.Start(par);
        }

        public static void ExecuteThreadedTest(ConnectionEntry entry)
        {
            Thread t1 = new Thread(ThreadProcSingle);
            t1.Start(entry);
            // Polls every 10 ms, so the caller blocks until the entry holds its result.
            if (t1.IsAlive) {
	            do {
	                Thread.Sleep(10);
	            } while(t1.IsAlive);
            }
        }
        
        public static void ThreadProcSingle(object data) {
            NetTest test = new NetTest();
            test.ExecuteTest(data as ConnectionEntry); // create socket and test
        }

        public static void ThreadProcAll(object data) {
            NetTest test = new NetTest();
            NetTest.NetTestParams par = data as NetTest.NetTestParams;
            int max = par.max;
            ConnectionEntry[] entries = par.entries;
            for (int i = 0; i < max; i++)
            {
                test.ExecuteTest(entries[i]); // create socket and test
            }
        }
    }
}
