// A stand-in for the game host, the emulator that runs the game: not the game. It answers each
// key packet with a frame drawn from a scene file, turns, fires and jumps the ship, moves the
// objects and lets shots destroy what they hit. Asteroids don't split, nothing hits the ship and
// there is no thrust.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace GameHost {
    /// <summary>
    /// The key bits of a request, as the player sends them.
    /// </summary>
    [Flags]
    enum Keys : byte {
        HyperSpace = 1,
        Fire = 2,
        Thrust = 4,
        Right = 8,
        Left = 16,
        Start = 32,
        None = 64
    }

    /// <summary>
    /// An asteroid, the saucer or a shot. Life counts down the frames a shot has left.
    /// </summary>
    class Item {
        public string Kind;
        public double X, Y, Dx, Dy;
        public int Size, Type, Life;

        public int Radius {
            get {
                if (Kind == "saucer")
                    return Size == 15 ? 20 : 10;
                return Size == 0 ? 40 : Size == 15 ? 20 : 10;
            }
        }

        public int Points {
            get {
                if (Kind == "saucer")
                    return Size == 15 ? 200 : 1000;
                return Size == 0 ? 20 : Size == 15 ? 50 : 100;
            }
        }
    }

    static class Program {
        static readonly int[] T = { 0, 152, 296, 440, 584, 720, 856, 976, 1088, 1192, 1280, 1360, 1416, 1472, 1504, 1528, 1536 };
        static readonly int[] Glyphs = { 0, 2291, 2303, 2317, 2330 };
        static readonly Dictionary<char, int> Chars = new Dictionary<char, int> {
            { ' ', 2860 }, { '0', 2781 }, { '1', 2862 }, { '2', 2866 }, { '3', 2874 }, { '4', 2881 },
            { '5', 2888 }, { '6', 2895 }, { '7', 2902 }, { '8', 2907 }, { '9', 2915 }
        };

        static List<Item> objects = new List<Item>();
        static List<Item> shots = new List<Item>();
        static double shipX = 512, shipY = 512;
        static int direction, score, lives = 3, frames = 5000, frame;
        static bool ended;

        static int Main(string[] args) {
            if (args.Length < 1) {
                Console.WriteLine("usage: GameHost SCENE [PORT]");
                return 2;
            }
            ReadScene(args[0]);
            int port = args.Length > 1 ? int.Parse(args[1]) : 1979;
            using (UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port))) {
                Console.WriteLine("game host stand-in listening on 127.0.0.1:{0}", port);
                while (true) {
                    IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] request = udp.Receive(ref sender);
                    if (request.Length != 8 || Encoding.ASCII.GetString(request, 0, 6) != "ctmame")
                        continue;
                    if (ended) {
                        byte[] end = Encoding.ASCII.GetBytes("game over");
                        udp.Send(end, end.Length, sender);
                        Console.WriteLine("game over at frame {0}, score {1}", frame, score);
                        return 0;
                    }
                    byte[] answer = Draw(request[7]);
                    udp.Send(answer, answer.Length, sender);
                    // The frame just sent shows the final state, so the next request ends it.
                    ended = objects.Count == 0 || frame + 1 >= frames;
                    Keys keys = (Keys)request[6];
                    Step(keys);
                    Console.WriteLine("frame {0} keys {1} d {2} objects {3} score {4}", frame, keys, direction, objects.Count, score);
                    frame++;
                }
            }
        }

        static void ReadScene(string path) {
            foreach (string raw in File.ReadAllLines(path)) {
                string line = raw.Split('#')[0].Trim();
                if (line.Length == 0)
                    continue;
                string[] f = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                Func<int, double> n = i => double.Parse(f[i], CultureInfo.InvariantCulture);
                switch (f[0]) {
                    case "ship": shipX = n(1); shipY = n(2); break;
                    case "score": score = (int)n(1); break;
                    case "lives": lives = (int)n(1); break;
                    case "frames": frames = (int)n(1); break;
                    case "asteroid":
                    case "saucer":
                        objects.Add(new Item {
                            Kind = f[0], X = n(1), Y = n(2), Dx = n(3), Dy = n(4), Size = (int)n(5),
                            Type = f[0] == "asteroid" ? (int)n(6) : 0
                        });
                        break;
                    default: throw new InvalidDataException("unknown scene line: " + raw);
                }
            }
        }

        /// <summary>
        /// The ship's heading for the direction byte d, the game's quantized ship direction.
        /// </summary>
        static (int X, int Y) Heading(int d) {
            if (d < 64) return (T[16 - (d >> 2)], T[d >> 2]);
            if (d < 128) return (-T[(d - 61) >> 2], T[16 - ((d - 61) >> 2)]);
            if (d < 192) return (-T[16 - ((d - 128) >> 2)], -T[(d - 128) >> 2]);
            return (T[(d - 189) >> 2], -T[16 - ((d - 189) >> 2)]);
        }

        /// <summary>
        /// Draws the state as it is into 1024 bytes of vector RAM, then adds the frame counter and
        /// the request's ping.
        /// </summary>
        static byte[] Draw(byte ping) {
            List<int> words = new List<int>();
            Labs(words, 0, 0, 0);
            words.Add(0xC000 | 2130);
            Labs(words, 100, 876, 1);
            foreach (char c in score.ToString().PadLeft(5))
                words.Add(0xC000 | Chars[c]);
            for (int i = 0; i < lives; i++) {
                Labs(words, 150 + 20 * i, 840, 0);
                words.Add(0xC000 | 2669);
            }
            foreach (Item o in objects) {
                Labs(words, (int)o.X, (int)o.Y, o.Size);
                words.Add(0xC000 | (o.Kind == "saucer" ? 2345 : Glyphs[o.Type]));
            }
            foreach (Item s in shots) {
                Labs(words, (int)s.X, (int)s.Y, 0);
                Vctr(words, 7, 0, 0, 15);
            }
            var h = Heading(direction);
            int px = -h.Y / 4, py = h.X / 4;
            Labs(words, (int)shipX, (int)shipY, 0);
            Vctr(words, 6, h.X / 2 + px, h.Y / 2 + py, 12);
            Vctr(words, 6, -h.X / 2 + px, -h.Y / 2 + py, 12);
            words.Add(0xB000);

            byte[] buffer = new byte[1026];
            for (int i = 0; i < words.Count; i++) {
                buffer[2 * i] = (byte)words[i];
                buffer[2 * i + 1] = (byte)(words[i] >> 8);
            }
            buffer[1024] = (byte)frame;
            buffer[1025] = ping;
            return buffer;
        }

        static void Labs(List<int> words, int x, int y, int scale) {
            words.Add(0xA000 | y);
            words.Add(scale << 12 | x);
        }

        static void Vctr(List<int> words, int opcode, int dx, int dy, int brightness) {
            words.Add(opcode << 12 | (dy < 0 ? 0x400 : 0) | Math.Abs(dy));
            words.Add(brightness << 12 | (dx < 0 ? 0x400 : 0) | Math.Abs(dx));
        }

        /// <summary>
        /// Applies the request's keys, then moves everything one frame and lets shots hit.
        /// </summary>
        static void Step(Keys keys) {
            if ((keys & Keys.Left) != 0) direction = (direction + 3) & 255;
            if ((keys & Keys.Right) != 0) direction = (direction - 3) & 255;
            if ((keys & Keys.Fire) != 0) {
                var h = Heading(direction);
                // Each fire request adds a shot, with no limit on how many fly at once, unlike the
                // game, which keeps at most four of the player's shots on screen.
                shots.Add(new Item { Kind = "shot", X = shipX, Y = shipY, Dx = h.X / 192.0, Dy = h.Y / 192.0, Life = 50 });
            }
            if ((keys & Keys.HyperSpace) != 0) {
                // Hyperspace moves the ship by a fixed offset, where the game puts it at a random
                // place.
                shipX = Wrap(shipX + 300, 0, 1024);
                shipY = Wrap(shipY + 200, 128, 768);
            }
            foreach (Item o in objects)
                Move(o);
            foreach (Item s in shots.ToArray()) {
                Move(s);
                Item hit = objects.Find(o => Distance(s, o) < o.Radius);
                if (hit != null) {
                    objects.Remove(hit);
                    score += hit.Points;
                    Console.WriteLine("frame {0}: shot hits {1} size {2} at ({3:F0}, {4:F0}), score {5}", frame, hit.Kind, hit.Size, hit.X, hit.Y, score);
                }
                if (hit != null || --s.Life == 0)
                    shots.Remove(s);
            }
        }

        static void Move(Item o) {
            o.X = Wrap(o.X + o.Dx, 0, 1024);
            o.Y = Wrap(o.Y + o.Dy, 128, 768);
        }

        static double Wrap(double v, double low, double size) {
            return low + (((v - low) % size) + size) % size;
        }

        /// <summary>
        /// The distance taken the shorter way round the 1024 by 768 screen.
        /// </summary>
        static double Distance(Item a, Item b) {
            double dx = Math.Abs(a.X - b.X) % 1024, dy = Math.Abs(a.Y - b.Y) % 768;
            dx = Math.Min(dx, 1024 - dx);
            dy = Math.Min(dy, 768 - dy);
            return Math.Sqrt(dx * dx + dy * dy);
        }
    }
}
