/*
 * Tests the two TCP ports of the communications layer against a loopback peer. SocketCYMEMEX sends
 * and receives bare PROCOME frames, while SocketZIVSCU puts a 10-byte gateway header in front of
 * each frame it sends and removes it from replies. Every test starts a TcpListener on port 0 so
 * the system picks a free port, and starts Peer so the accept is already pending. It then opens
 * the port with that number, trades frames, waits up to 5 s for the peer task, closes the port and
 * stops the listener in finally. FinFrame supplies the end-of-frame check the ports call while
 * receiving, and ReadExactly lets the peer collect whole frames.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using CYMEMEX.Common.CommsMgr;
using CYMEMEX.Common.CommsPortManager;
using Xunit;

namespace CYMEMEX.Tests
{
    /// <summary>
    /// The TCP ports of the communications layer against a peer on 127.0.0.1 played by the test.
    /// </summary>
    public class PortTests
    {
        // End-of-frame test of the PROCOME link layer (10h short frames, 68h long frames, E5 single
        // character) as the protocol hands it to the ports, with the gateway header in front when there is one.
        static TestFinFrame FinFrame(int header)
        {
            // The delegate gets the receive buffer and the count read so far; buf[header] is the
            // first byte of the PROCOME frame, past any gateway header.
            return (buf, n, ignored) =>
            {
                // Until the first frame byte has arrived, nothing can be judged.
                if (n <= header) return StatusLeido.no_completado;
                switch (buf[header])
                {
                    case 0xE5: return StatusLeido.rx_bien;
                    // A short frame is 5 bytes ending in 16h: ShortFrame 10 5A 01 5B 16 with n = 5
                    // gives rx_bien, with n = 3 no_completado.
                    case 0x10: return n < header + 5 ? StatusLeido.no_completado : buf[header + 4] == 0x16 ? StatusLeido.rx_bien : StatusLeido.rx_mal;
                    case 0x68:
                        // A long frame needs its 4-byte start (68 L L 68) before its length is
                        // known.
                        if (n < header + 4) return StatusLeido.no_completado;
                        if (buf[header + 1] != buf[header + 2] || buf[header + 3] != 0x68) return StatusLeido.rx_mal;
                        // L user bytes plus 68 L L 68, the checksum and 16h make L + 6 bytes:
                        // LongFrame has L = 8, so total = 14, its full length, and byte 13 must be
                        // 16h.
                        int total = buf[header + 1] + 6;
                        return n < header + total ? StatusLeido.no_completado : buf[header + total - 1] == 0x16 ? StatusLeido.rx_bien : StatusLeido.rx_mal;
                    // Any other first byte, such as the stray FFh in the realignment test, is
                    // reported as a bad frame.
                    default: return StatusLeido.rx_mal;
                }
            };
        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so it reads until count bytes are in; a 0
        /// return means the port closed the connection, and the exception fails the peer task
        /// instead of looping forever.
        /// </summary>
        static byte[] ReadExactly(Stream s, int count)
        {
            var buffer = new byte[count];
            for (int got = 0; got < count; )
            {
                int n = s.Read(buffer, got, count - got);
                if (n == 0) throw new EndOfStreamException();
                got += n;
            }
            return buffer;
        }

        // Accepts one connection and runs the peer's side on it.
        static Task Peer(TcpListener listener, Action<NetworkStream> run)
        {
            // The accept runs on a worker task so the test thread is free to connect the port to
            // it.
            return Task.Run(() =>
            {
                using (var client = listener.AcceptTcpClient())
                using (var s = client.GetStream())
                {
                    // A 5 s read timeout makes a peer waiting for bytes that never come throw
                    // instead of hanging the test.
                    s.ReadTimeout = 5000;
                    // Leaving the using blocks closes the connection, which the mid-frame close
                    // tests rely on.
                    run(s);
                }
            });
        }

        static readonly byte[] ShortFrame = { 0x10, 0x5A, 0x01, 0x5B, 0x16 };
        /// <summary>
        /// 68 08 08 68, eight user bytes, a checksum byte and 16h: 14 bytes in all, as FinFrame's L
        /// + 6 expects.
        /// </summary>
        static readonly byte[] LongFrame = { 0x68, 0x08, 0x08, 0x68, 0x53, 0x01, 0x05, 0x81, 0x05, 0x01, 0xFE, 0x00, 0xDB, 0x16 };

        [Fact]
        public void SocketCYMEMEX_SendsFrameAndRealignsReply()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                byte[] seen = null;
                var peer = Peer(listener, s =>
                {
                    seen = ReadExactly(s, LongFrame.Length);
                    // a stray byte on the line before the reply
                    var reply = new byte[] { 0xFF, 0x10, 0x00, 0x01, 0x01, 0x16 };
                    s.Write(reply, 0, reply.Length);
                    // Waiting for the E5 acknowledgement keeps the connection open until the port
                    // has finished receiving the reply.
                    ReadExactly(s, 1);
                });
                var port = new SocketCYMEMEX(3000, "127.0.0.1", false, ((IPEndPoint)listener.LocalEndpoint).Port, 3000);
                port.DelegadoTrazas = (f, a) => { };
                // Offset 0: this port's buffer holds the frame from its first byte.
                port.DelegadoTestFinFrame = FinFrame(0);
                Assert.True(port.OpenPort());

                port.TransmitFrame(LongFrame, LongFrame.Length);
                var rx = new byte[261];
                int n;
                // The reply's leading FFh is expected to be dropped, leaving only the 5-byte short
                // frame in rx.
                port.ReceiveFrame(rx, out n);
                port.TransmitFrame(new byte[] { 0xE5 }, 1);
                // Wait rethrows a failure of the peer task, such as an EndOfStreamException from
                // ReadExactly.
                Assert.True(peer.Wait(5000));
                port.ClosePort();

                // The peer must have received the long frame byte for byte, with nothing added in
                // front.
                Assert.Equal(LongFrame, seen);
                Assert.Equal(5, n);
                Assert.Equal(new byte[] { 0x10, 0x00, 0x01, 0x01, 0x16 }, new ArraySegment<byte>(rx, 0, 5));
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void SocketCYMEMEX_ReturnsWhenPeerClosesMidFrame()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // the peer sends the first 3 bytes of a short frame and closes the connection
                var peer = Peer(listener, s => s.Write(ShortFrame, 0, 3));
                var port = new SocketCYMEMEX(3000, "127.0.0.1", false, ((IPEndPoint)listener.LocalEndpoint).Port, 3000);
                port.DelegadoTrazas = (f, a) => { };
                port.DelegadoTestFinFrame = FinFrame(0);
                Assert.True(port.OpenPort());
                // Waiting for the peer first ensures its 3 bytes are sent and the connection is
                // closed before the port starts reading.
                Assert.True(peer.Wait(5000));

                int n = -1;
                // ReceiveFrame runs on its own task so that, if it never returns, the 5 s Wait
                // fails the test instead of blocking it.
                var receive = Task.Run(() => port.ReceiveFrame(new byte[261], out n));
                Assert.True(receive.Wait(5000));
                port.ClosePort();
                // The 3 bytes that arrived before the close are reported as received.
                Assert.Equal(3, n);
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void SocketZIVSCU_AddsGatewayHeaderPerFrameType()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var seen = new byte[3][];
                // Each read takes the 10-byte gateway header plus the frame behind it, in send
                // order.
                var peer = Peer(listener, s =>
                {
                    seen[0] = ReadExactly(s, 10 + LongFrame.Length);
                    seen[1] = ReadExactly(s, 10 + ShortFrame.Length);
                    seen[2] = ReadExactly(s, 10 + 1);
                });
                // No DelegadoTestFinFrame is set, as this test only transmits.
                var port = new SocketZIVSCU(3000, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 3000);
                port.DelegadoTrazas = (f, a) => { };
                Assert.True(port.OpenPort());
                port.TransmitFrame(LongFrame, LongFrame.Length);
                port.TransmitFrame(ShortFrame, ShortFrame.Length);
                port.TransmitFrame(new byte[] { 0xE5 }, 1);
                Assert.True(peer.Wait(5000));
                port.ClosePort();

                // nTipoMsj, nRxFunN2, nTxFunN2 (function code of the control byte), nLongMsj, Resultado = -1
                AssertHeader(seen[0], CommsConstants.PROCOME_FTV_68H, 0x3, (ushort)LongFrame.Length);
                Assert.Equal(LongFrame, new ArraySegment<byte>(seen[0], 10, LongFrame.Length));
                // The function code is the low nibble of the control byte: 53h gives 3 for the
                // long frame and 5Ah gives Ah for the short one, while the E5 character has no
                // control byte and gets 0. The long frame's nLongMsj is its own length, 14; the
                // other two carry the header size constants.
                AssertHeader(seen[1], CommsConstants.PROCOME_FTF_10H, 0xA, CommsConstants.PROCOME_FTF_HEADER_SIZE);
                Assert.Equal(ShortFrame, new ArraySegment<byte>(seen[1], 10, ShortFrame.Length));
                AssertHeader(seen[2], CommsConstants.PROCOME_FTC_E5H, 0, CommsConstants.PROCOME_E5_HEADER_SIZE);
                // The single character follows the header at offset 10.
                Assert.Equal(0xE5, seen[2][10]);
            }
            finally { listener.Stop(); }
        }

        /// <summary>
        /// Reads the header as five 16-bit fields at offsets 0, 2, 4, 6 and 8 in BitConverter's
        /// byte order; the second must be 0 and the last, read signed, -1 (FFFFh).
        /// </summary>
        static void AssertHeader(byte[] msg, ushort tipo, ushort fun, ushort longMsj)
        {
            Assert.Equal(tipo, BitConverter.ToUInt16(msg, 0));
            Assert.Equal(0, BitConverter.ToUInt16(msg, 2));
            Assert.Equal(fun, BitConverter.ToUInt16(msg, 4));
            Assert.Equal(longMsj, BitConverter.ToUInt16(msg, 6));
            Assert.Equal(-1, BitConverter.ToInt16(msg, 8));
        }

        [Fact]
        public void SocketZIVSCU_StripsGatewayHeaderFromReply()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                var peer = Peer(listener, s =>
                {
                    // Every header field but the type and the length stays zero.
                    var msg = new byte[10 + LongFrame.Length];
                    BitConverter.GetBytes(CommsConstants.PROCOME_FTV_68H).CopyTo(msg, 0);
                    BitConverter.GetBytes((ushort)LongFrame.Length).CopyTo(msg, 6);
                    LongFrame.CopyTo(msg, 10);
                    // sent in two pieces: the port reads on until the frame after the header is whole
                    s.Write(msg, 0, 12);
                    s.Flush();
                    // The pause lets the first 12 bytes (the header and two frame bytes) arrive as
                    // a separate read before the rest.
                    System.Threading.Thread.Sleep(100);
                    s.Write(msg, 12, msg.Length - 12);
                    // 11 bytes: the port's E5 acknowledgement behind its 10-byte header.
                    ReadExactly(s, 11);
                });
                var port = new SocketZIVSCU(3000, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 3000);
                port.DelegadoTrazas = (f, a) => { };
                // Offset 10, because the port's receive buffer holds the gateway header ahead of
                // the frame.
                port.DelegadoTestFinFrame = FinFrame(10);
                Assert.True(port.OpenPort());
                var rx = new byte[271];
                int n;
                port.ReceiveFrame(rx, out n);
                port.TransmitFrame(new byte[] { 0xE5 }, 1);
                Assert.True(peer.Wait(5000));
                port.ClosePort();

                // n counts only the frame and rx starts at its first byte, so the header has been
                // removed.
                Assert.Equal(LongFrame.Length, n);
                Assert.Equal(LongFrame, new ArraySegment<byte>(rx, 0, n));
            }
            finally { listener.Stop(); }
        }

        [Fact]
        public void SocketZIVSCU_ReturnsWhenPeerClosesMidHeader()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                // the peer sends 4 bytes of the 10-byte gateway header and closes the connection
                var peer = Peer(listener, s => s.Write(new byte[] { 0x01, 0x00, 0x00, 0x00 }, 0, 4));
                var port = new SocketZIVSCU(3000, "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, 3000);
                port.DelegadoTrazas = (f, a) => { };
                port.DelegadoTestFinFrame = FinFrame(10);
                Assert.True(port.OpenPort());
                Assert.True(peer.Wait(5000));

                int n = -1;
                var receive = Task.Run(() => port.ReceiveFrame(new byte[271], out n));
                Assert.True(receive.Wait(5000));
                port.ClosePort();
                // With the header incomplete, no frame byte has been delivered, so n is 0.
                Assert.Equal(0, n);
            }
            finally { listener.Stop(); }
        }
    }
}
