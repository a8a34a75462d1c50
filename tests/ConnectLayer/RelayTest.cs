/*
 * Starts a TransTcpServer on a free loopback port and connects two TransTcpClients, with IDs 1 and
 * 2, under the same key. Each client then exchanges one frame with the other through a Packer and
 * the relay. The host's exchange runs on its own thread, so its Update calls can wait on the relay
 * while the guest connects and exchanges on the test thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ConnectLayer;
using PackingLayer;
using Xunit;

namespace Tests.ConnectLayer
{
    public class RelayTest
    {
        const int Key = 0x1234;

        /// <summary>
        /// Binding to port 0 lets the system pick a free port. The listener is stopped so the
        /// server can bind that port itself.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static TransTcpClient Connect(int port, int id)
        {
            var client = new TransTcpClient("127.0.0.1", port);
            client.PrintsDebug = false;
            client.SetID(id);
            client.Key = Key;
            Assert.True(client.Start());
            var until = DateTime.Now.AddSeconds(10);
            while (client.State != ClientState.Connected && DateTime.Now < until) Thread.Sleep(10);
            Assert.Equal(ClientState.Connected, client.State);
            return client;
        }

        // As GameNetwork does each frame: send through the Packer, Update (blocks until the relay answers), read what came.
        // The client sends its one frame once the relay has told it of the other client, and empty frames until it has the other's.
        static byte[] Exchange(TransTcpClient client, int otherID, byte[] frame, int otherLength)
        {
            var packer = new Packer(client);
            bool sent = false;
            byte[] got = null;
            // Up to 500 rounds, ending early once the frame is sent and the other's frame has
            // arrived.
            for (int i = 0; i < 500 && !(sent && got != null); i++)
            {
                if (!sent && client.GetClientIDs().ContainsKey(otherID))
                {
                    packer.SendData(frame);
                    sent = true;
                }
                // A failed Update makes Exchange return null, so the equality asserts in the test
                // fail.
                if (!packer.Update()) return null;
                foreach (var data in packer.GetReceivedData())
                {
                    // Skips the client's own frame and keeps only data of the other frame's
                    // length. "frame of host" is 13 bytes and "frame of guest" is 14.
                    if (!data.SequenceEqual(frame) && data.Length == otherLength) got = data;
                }
            }
            return got;
        }

        [Fact]
        public void TwoClientsReceiveEachOthersFrameThroughTheRelay()
        {
            int port = FreePort();
            var server = new TransTcpServer(port, 8, 1, false);
            server.Key = Key;
            Assert.True(server.StartListening(port));
            TransTcpClient host = null, guest = null;
            try
            {
                host = Connect(port, 1);
                byte[] hostFrame = Encoding.ASCII.GetBytes("frame of host");
                byte[] hostGot = null;
                // The host thread starts before the guest exists. Its Exchange sends nothing until
                // ID 2 shows up in its client list.
                var hostThread = new Thread(() => hostGot = Exchange(host, 2, hostFrame, 14));
                hostThread.Start();

                guest = Connect(port, 2);
                byte[] guestFrame = Encoding.ASCII.GetBytes("frame of guest");
                byte[] guestGot = Exchange(guest, 1, guestFrame, 13);

                // Waits up to 30 seconds for the host's exchange, so that hostGot is set before it
                // is compared.
                Assert.True(hostThread.Join(30000));
                Assert.Equal(guestFrame, hostGot);
                Assert.Equal(hostFrame, guestGot);
            }
            finally
            {
                // The clients are stopped before the server, and only those that connected.
                if (guest != null) guest.Stop();
                if (host != null) host.Stop();
                server.Stop();
            }
        }
    }
}
