/*
 * Runs the real Player and the program's entry point against a host the test plays itself on a
 * loopback UDP socket, capturing console output. One test drives a whole session of built frames
 * and checks the keys sent, the heading sync and the final totals; the others check Main's first
 * request, its totals on an early end message, and its dump mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace tormedor.asteroids.tests {
    /// <summary>
    /// Runs the player against a host played by the test on loopback, as the program runs it.
    /// </summary>
    public class PlayerTests {
        /// <summary>
        /// Captures everything written to the console while body runs, and gives stdin an empty
        /// reader so any read gets end of input at once; Out is restored even if body throws.
        /// </summary>
        private static string WithOutput(Action body) {
            TextWriter original = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            Console.SetIn(new StringReader(string.Empty));
            try {
                body();
            }
            finally {
                Console.SetOut(original);
            }
            return output.ToString();
        }

        private static Task StartMain(params string[] args) {
            // Calls the entry point by reflection on a pool thread; an exception from Main reaches
            // Wait wrapped in an AggregateException.
            return Task.Run(() => typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args }));
        }

        [Fact]
        public void Run_syncs_the_heading_aims_fires_and_prints_the_score_on_the_end_message() {
            // The player's private table of directions, indexed by heading byte, so the fake host
            // draws the ship exactly as the player expects each heading to look.
            Point[] headings = (Point[])typeof(GameUtils).GetField("fireAngles", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            List<KeyCode> sent = new List<KeyCode>();
            int heading = 0;
            Player player = null;

            string output = WithOutput(() => {
                // Port 0 lets the system pick a free port, which the player is then given.
                using (UdpClient host = TestFrames.Host("127.0.0.1", 0)) {
                    player = new Player("127.0.0.1", ((IPEndPoint)host.Client.LocalEndPoint).Port);
                    Task run = Task.Run(player.Run);
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    // Sixty frames are answered before the end message, each echoing the request's
                    // ping byte.
                    for (int frame = 0; frame < 60; frame++) {
                        byte[] request = TestFrames.Request(host, ref remote);
                        KeyCode keys = (KeyCode)request[6];
                        sent.Add(keys);
                        // A medium asteroid 150 right of and 100 above the ship, moving right.
                        TestFrames scene = new TestFrames().Header().Labs(662 + frame, 612, 15).Jsrl(2291)
                            .Ship(512, 512, headings[heading]);
                        TestFrames.Send(host, remote, scene.Packet(request[7]));
                        // As the host does: the keys turn the ship after the frame is answered.
                        if ((keys & KeyCode.Left) != 0) heading = (heading + 1) % 256;
                        // Right steps back one entry; adding 255 keeps the index in 0 to 255.
                        if ((keys & KeyCode.Right) != 0) heading = (heading + 255) % 256;
                    }
                    // One more request, answered with a short text, which ends Run.
                    TestFrames.Request(host, ref remote);
                    TestFrames.Send(host, remote, Encoding.ASCII.GetBytes("game over"));
                    Assert.True(run.Wait(10000));
                }
            });

            // The first request goes out before any frame is seen and holds only the None bit;
            // every request carries None, so a turn shows as None | Left.
            Assert.Equal(KeyCode.None, sent[0]);
            // Frames one to five hold Left while the player finds its heading; after sixty frames
            // its byte must equal the host's.
            Assert.All(sent.Skip(1).Take(5), keys => Assert.Equal(KeyCode.None | KeyCode.Left, keys));
            Assert.Equal(heading, player.WinkelByte);
            Assert.Contains(sent, keys => (keys & KeyCode.Fire) != 0);
            // No two consecutive requests may both hold Fire.
            for (int i = 1; i < sent.Count; i++)
                Assert.False((sent[i] & sent[i - 1] & KeyCode.Fire) != 0, "fired on two frames in a row");
            Assert.Contains("game over", output);
            // 1230 is the score Header draws; the counts on the last line are expected to stay 0
            // in this run.
            Assert.Contains("Score = 1230", output);
            Assert.Contains("Latency #=0 Syncs#=0", output);
        }

        [Fact]
        public void Main_talks_to_the_server_argument_and_prints_the_totals_on_the_end_message() {
            string output = WithOutput(() => {
                using (UdpClient host = TestFrames.Host("127.0.0.2", 1979)) {
                    Task main = StartMain("127.0.0.2");
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = TestFrames.Request(host, ref remote);
                    // Bytes 6 and 7 are the keys and the ping: only None, with ping 0.
                    Assert.Equal(new byte[] { (byte)KeyCode.None, 0 }, request.Skip(6));
                    // A datagram this short is the host's end message.
                    TestFrames.Send(host, remote, Encoding.ASCII.GetBytes("bye"));
                    Assert.True(main.Wait(10000));
                }
            });

            string[] lines = output.Split(Environment.NewLine);
            // Banner, the server argument, the host's message, then the totals; the score reads -
            // since no frame arrived.
            Assert.Equal(new[] { "Tormedor's Asteroids Player", "127.0.0.2", "bye" }, lines.Take(3));
            Assert.StartsWith("Total time=", lines[3]);
            Assert.EndsWith("Score = -", lines[3]);
            Assert.Equal("Latency #=0 Syncs#=0", lines[4]);
        }

        [Fact]
        public void Main_dump_lists_each_frame_while_holding_left() {
            KeyCode second = 0;
            string output = WithOutput(() => {
                using (UdpClient host = TestFrames.Host("127.0.0.2", 1979)) {
                    Task main = StartMain("127.0.0.2", "dump");
                    IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                    TestFrames.Request(host, ref remote);
                    // One frame holding only the Header words and HALT, with ping 1.
                    TestFrames.Send(host, remote, new TestFrames().Header().Packet(1));
                    second = (KeyCode)TestFrames.Request(host, ref remote)[6];
                    // Dump never returns by itself: the short message stops it on its missing HALT.
                    TestFrames.Send(host, remote, Encoding.ASCII.GetBytes("bye"));
                    Assert.Throws<AggregateException>(() => main.Wait(10000));
                }
            });

            // In dump mode the player still holds Left on its next request.
            Assert.Equal(KeyCode.None | KeyCode.Left, second);
            string[] lines = output.Split(Environment.NewLine).Select(line => line.TrimEnd()).ToArray();
            Assert.Equal(new[] {
                "A000 0000  LABS (0, 0), s0",
                "C852       JSRL $852       ; Copyright",
                "A36C 1064  LABS (100, 876), s1",
                "CB2C       JSRL $B2C",
                "CB2E       JSRL $B2E       ; 1",
            }, lines.Skip(2).Take(5));
            // 2669, the life marker, is listed with the label the dump gives it.
            Assert.Contains("CA6D       JSRL $A6D       ; Schiff", lines);
            Assert.Equal(new[] { "B000       HALT", "---------------------------------" }, lines.Skip(14).Take(2));
        }
    }
}
