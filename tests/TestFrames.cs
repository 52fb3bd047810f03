using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace tormedor.asteroids.tests {
    /// <summary>
    /// Writes display-list words the way the game host draws them, and plays the host's side of
    /// the UDP exchange for the tests that run the player.
    /// </summary>
    internal class TestFrames {
        public readonly List<ushort> Words = new List<ushort>();

        public TestFrames Labs(int x, int y, int scale) {
            Words.Add((ushort)(0xA000 | y));
            Words.Add((ushort)(scale << 12 | x));
            return this;
        }

        public TestFrames Jsrl(int address) {
            Words.Add((ushort)(0xC000 | address));
            return this;
        }

        public TestFrames Vctr(int opcode, int dx, int dy, int brightness) {
            Words.Add((ushort)(opcode << 12 | (dy < 0 ? 0x400 : 0) | Math.Abs(dy)));
            Words.Add((ushort)(brightness << 12 | (dx < 0 ? 0x400 : 0) | Math.Abs(dx)));
            return this;
        }

        /// <summary>
        /// Copyright, the score " 1230" at (100, 876) and two life markers.
        /// </summary>
        public TestFrames Header() {
            Labs(0, 0, 0).Jsrl(2130).Labs(100, 876, 1);
            foreach (int digit in new[] { 2860, 2862, 2866, 2874, 2781 })
                Jsrl(digit);
            return Labs(150, 840, 0).Jsrl(2669).Labs(170, 840, 0).Jsrl(2669);
        }

        /// <summary>
        /// The ship at (x, y) heading h, drawn as two vectors whose difference is h.
        /// </summary>
        public TestFrames Ship(int x, int y, Point h) {
            int px = -h.Y / 4, py = h.X / 4;
            return Labs(x, y, 0).Vctr(6, h.X / 2 + px, h.Y / 2 + py, 12).Vctr(6, -h.X / 2 + px, -h.Y / 2 + py, 12);
        }

        /// <summary>
        /// A 1026-byte frame: the words and HALT, zero-filled, then the frame counter and ping.
        /// </summary>
        public byte[] Packet(byte ping) {
            byte[] buffer = new byte[1026];
            Words.Add(0xB000);
            for (int i = 0; i < Words.Count; i++)
                BitConverter.GetBytes(Words[i]).CopyTo(buffer, 2 * i);
            buffer[1025] = ping;
            return buffer;
        }

        public BinaryReader Reader() {
            return new BinaryReader(new MemoryStream(Packet(0)));
        }

        /// <summary>
        /// Binds a host on a loopback address and port 0 for a free one.
        /// </summary>
        public static UdpClient Host(string address, int port) {
            UdpClient host = new UdpClient(new IPEndPoint(IPAddress.Parse(address), port));
            host.Client.ReceiveTimeout = 10000;
            return host;
        }

        public static byte[] Request(UdpClient host, ref IPEndPoint player) {
            byte[] request = host.Receive(ref player);
            Xunit.Assert.Equal("ctmame", Encoding.ASCII.GetString(request, 0, 6));
            return request;
        }

        public static void Send(UdpClient host, IPEndPoint player, byte[] datagram) {
            host.Send(datagram, datagram.Length, player);
        }
    }
}
