/*
 * Tests TcpTransmit on loopback. A server and two clients connect, exchange a targeted message and
 * a broadcast that skips one client, and report disconnects and shutdowns. Pump calls Receive on
 * the given endpoints every millisecond until a condition holds or five seconds pass, then asserts
 * the condition. A second test checks that connecting to a port with no listener throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Util.Tests
{
    public class TcpTransmitTests
    {
        static byte[] Bytes(string s)
        {
            return Encoding.UTF8.GetBytes(s);
        }

        /// <summary>
        /// Gives up after five seconds and then asserts, so a hang becomes a test failure instead
        /// of a stuck run.
        /// </summary>
        static void Pump(Func<bool> until, params TcpTransmit[] all)
        {
            var watch = Stopwatch.StartNew();
            while (!until() && watch.ElapsedMilliseconds < 5000)
            {
                foreach (var t in all)
                    t.Receive();
                Thread.Sleep(1);
            }
            Assert.True(until());
        }

        [Fact]
        public void ServerAndClientsOnLoopback()
        {
            var connected = new List<int>();
            var disconnected = new List<int>();
            var received = new List<string>();
            int serverShut = 0, c2Shut = 0;
            var c1Got = new List<string>();
            var c2Got = new List<string>();

            var server = new TcpTransmit();
            server.StartServer((id, data) => received.Add(id + ":" + Encoding.UTF8.GetString(data)),
                               id => connected.Add(id), id => disconnected.Add(id), () => serverShut++);
            var c1 = new TcpTransmit();
            var c2 = new TcpTransmit();
            try
            {
                // The client connects to port 20000, where the server is expected to listen.
                // Connections are numbered in connect order, so c1 is 1 and c2 is 2.
                c1.StartClient("127.0.0.1", 20000, d => c1Got.Add(Encoding.UTF8.GetString(d)), () => { });
                Pump(() => connected.Count == 1, server);
                c2.StartClient("127.0.0.1", 20000, d => c2Got.Add(Encoding.UTF8.GetString(d)), () => c2Shut++);
                Pump(() => connected.Count == 2, server);
                Assert.Equal(new[] { 1, 2 }, connected);

                c1.Send(Bytes("hello"));
                Pump(() => received.Count == 1, server);
                Assert.Equal("1:hello", received[0]);

                server.Send(2, Bytes("only2"));
                // Broadcast with 2 skips connection 2, so c1 receives only "all" and c2 only
                // "only2".
                server.Broadcast(Bytes("all"), 2);
                Pump(() => c1Got.Count == 1 && c2Got.Count == 1, c1, c2);
                Assert.Equal(new[] { "all" }, c1Got);
                Assert.Equal(new[] { "only2" }, c2Got);

                // After c1 stops, three broadcasts sent 20 ms apart must all reach c2, giving
                // "only2bbb". The server must also report exactly one disconnect, for id 1.
                c1.Stop();
                for (int n = 0; n < 3; ++n)
                {
                    server.Broadcast(Bytes("b"));
                    Thread.Sleep(20);
                }
                Pump(() => string.Concat(c2Got) == "only2bbb", c2);
                Pump(() => disconnected.Count == 1, server);
                Assert.Equal(new[] { 1 }, disconnected);
            }
            finally
            {
                server.Stop();
            }
            // Stop runs twice, yet the shutdown callback is counted once, so the second call does
            // not fire it again.
            server.Stop();
            Assert.Equal(1, serverShut);
            // c2 reports its own shutdown exactly once after the server has stopped.
            Pump(() => c2Shut == 1, c2);
        }

        [Fact]
        public void ClientToClosedPortThrows()
        {
            // Binding port 0 gets a free port from the system; stopping the listener leaves
            // nothing listening there.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The connection failure is thrown from StartClient itself.
            Assert.ThrowsAny<SocketException>(() => new TcpTransmit().StartClient("127.0.0.1", port, d => { }, () => { }));
        }
    }
}
