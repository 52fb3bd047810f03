/*
 * Plays the game over UDP: each loop sends an eight-byte packet with the key bits and a ping
 * counter, receives a frame of vector instructions, and decodes it into a GameFrame with ship,
 * asteroids, shots, UFO, score and lives. The frame goes to the current strategy, which presses
 * keys through the IController methods; these set bits in the shared keys field, which the next
 * iteration sends. As IGameState, Player also keeps a frame counter, the winkelByte value learned
 * from sampled ship directions and then stepped by each turn, and per-id target blocks that expire
 * after some frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using tormedor.asteroids.strategy;

namespace tormedor.asteroids {
    /// <summary>
    /// Read-only holder of an angle, the space object it refers to and a danger flag, all fixed at
    /// construction.
    /// </summary>
    public class Target {

        private int angle;
        private bool isDangerous;

        private SpaceObject spaceObject;

        public Target(int angle, SpaceObject spaceObject, bool isDangerous) {
            this.angle = angle;
            this.spaceObject = spaceObject;
            this.isDangerous = isDangerous;
        }

        public int Angle {
            get {
                return angle;
            }
        }

        public SpaceObject SpaceObject {
            get {
                return spaceObject;
            }
        }

        public bool IsDangerous {
            get {
                return isDangerous;
            }
        }
    }

    internal class Player : IController, IGameState {

        private UdpClient udpClient;
        private IPEndPoint udpEndPoint;

        /// <summary>
        /// Six header bytes are set once in the constructor; byte 6 carries the key bits and byte 7
        /// the ping counter, and SendPacket rewrites both before every send.
        /// </summary>
        private byte[] sendBuffer;
        /// <summary>
        /// Echoed to the server in each packet; Run compares it with the ping of the received frame
        /// to find lagging frames, and advances it only when the two match.
        /// </summary>
        private byte lastPing;
        private int lastFireTime;
        private int lastHyperTime;

        private KeyCode keys;

        private GameFrame currentGame;
        private GameFrame prevGame;

        private TextWriter log;

        private int winkelByte;
        private int time;
        /// <summary>
        /// Holds up to five ship direction samples, taken only on frames after a left turn;
        /// GameUtils.AngleSync derives winkelByte from them.
        /// </summary>
        private List<Point> queue;
        /// <summary>
        /// Set by Left and Right while the strategy runs, read in the next iteration after the
        /// packet with that key has gone out, then cleared.
        /// </summary>
        private bool signalLeft;
        private bool signalRight;

        /// <summary>
        /// Maps a target id to the frame number up to which that target counts as blocked.
        /// </summary>
        private IDictionary<int, int> blocked;

        /// <summary>
        /// The server must be an IP address literal, because IPAddress.Parse throws on a host name;
        /// Connect fixes the endpoint so Send and Receive need no address.
        /// </summary>
        public Player(string server, int port) {
            sendBuffer = new byte[8];
            sendBuffer[0] = (byte)'c';
            sendBuffer[1] = (byte)'t';
            sendBuffer[2] = (byte)'m';
            sendBuffer[3] = (byte)'a';
            sendBuffer[4] = (byte)'m';
            sendBuffer[5] = (byte)'e';

            udpEndPoint = new IPEndPoint(IPAddress.Parse(server), port);
            udpClient = new UdpClient();
            udpClient.Connect(udpEndPoint);

            lastPing = 0;
            lastFireTime = 0;

            // -1 means winkelByte is unknown, so Run starts collecting samples to learn it.
            winkelByte = -1;
            time = 0;
            queue = new List<Point>(5);

            blocked = new Dictionary<int, int>();
        }

        /// <summary>
        /// Diagnostic loop that prints the instruction listing of every received frame; it has no
        /// exit and advances the ping counter on every packet.
        /// </summary>
        public void Dump() {
            keys = KeyCode.None;
            while (true) {
                lastPing++;
                SendPacket(keys);
                FramePacket frame = ReceivePacket();
                Dump(frame);

                keys = KeyCode.None;

                keys = keys | KeyCode.Left;
            }
        }

        /// <summary>
        /// One iteration per frame. A short reply ends the game and the method. Otherwise the frame
        /// is decoded, winkelByte is updated from the turn flags of the previous iteration, and the
        /// strategy runs and sets the keys for the next send.
        /// </summary>
        public void Run() {

            var watch = new System.Diagnostics.Stopwatch();

            prevGame = null;

            AbstractStrategy strategy = null;
            int resyncFailures = 0;
            int latencyCount = 0;
            time = 0;
            currentGame = null;

            keys = KeyCode.None;
            signalLeft = false;
            signalRight = false;

            while (true) {
                SendPacket(keys);
                FramePacket frame = ReceivePacket();

                // Packets under 100 bytes are read as a text message, not a vector frame: it is
                // printed with the play time in minutes, the last score and the lag and resync
                // counts, and Run returns.
                if (frame.Buffer.Length < 100) {
                    Console.WriteLine(new ASCIIEncoding().GetString(frame.Buffer));

                    Console.WriteLine("Total time={0:F1} min / Score = {1}", watch.ElapsedMilliseconds / 60000.0, currentGame != null ? (object)currentGame.Score : "-");
                    Console.WriteLine("Latency #={0} Syncs#={1}", latencyCount, resyncFailures);
                    watch.Stop();
                    watch.Reset();
                    return;
                }

                // Latency is how far lastPing is ahead of the echoed ping, with wraparound at 256:
                // lastPing 2 and frame ping 250 give 2 - 250 + 256 = 8, and equal values give 0.
                int latency = 0;
                if (frame.Ping > lastPing)
                    latency = lastPing - frame.Ping + 256;
                else if (lastPing > frame.Ping)
                    latency = lastPing - frame.Ping;

                // Only an up-to-date frame advances lastPing, so while frames lag, each packet
                // carries the same ping value.
                if (latency != 0) {
                    latencyCount++;
                }
                else lastPing++;

                currentGame = InterpretPacket(frame);

                // The first frame starts the stopwatch and builds the strategy chain; the counters
                // are reset here so the statistics cover only the timed game.
                if (!watch.IsRunning) {
                    Console.WriteLine("Lasst die Spiele beginnen");
                    strategy = StrategyFactory.Create(this);
                    watch.Start();
                    time = 0;
                    lastFireTime = time;
                    lastHyperTime = time;
                    latencyCount = 0;
                    resyncFailures = 0;
                }

                // Cleared before the strategy runs, so each packet carries only the keys pressed
                // for this frame.
                keys = KeyCode.None;
                if (watch.IsRunning) {
                    time++;
                    // While winkelByte is unknown, a sample is taken only on frames that follow a
                    // left turn; with no ship the sample is skipped, but the count check still
                    // runs.
                    if (winkelByte == -1) {
                        if (signalLeft) {
                            if (currentGame.Ship != null)
                                queue.Add(new Point((int)currentGame.Ship.Dx, (int)currentGame.Ship.Dy));

                            // The sync result plus one is stored modulo 256, so 255 becomes 0, and
                            // a result of -1 stores nothing. The queue is cleared either way, so a
                            // failed attempt needs five new samples.
                            if (queue.Count == 5) {
                                int newWinkelByte = GameUtils.AngleSync(queue.ToArray());

                                if (newWinkelByte != -1) {
                                    winkelByte = (newWinkelByte + 1) % 256;
                                }
                                queue.Clear();
                            }
                        }
                    }
                    else { // Vergleichen
                        // Once the heading is tracked, the frame is first checked against the
                        // prediction. If Resync returns -1, sampling restarts and the loss is
                        // counted in resyncFailures. Otherwise each left adds one and each right
                        // subtracts one, modulo 256.
                        if (signalRight || signalLeft) {
                            if (currentGame.IsOutOfSync(winkelByte)) {
                                winkelByte = currentGame.Resync(winkelByte);
                                if (winkelByte == -1) {
                                    Console.WriteLine('*');
                                    ResetWinkelByte();
                                    resyncFailures++;
                                }
                            }

                            // If both flags are set, only the left step applies. For example, 255
                            // with a left wraps to 0, and 0 with a right wraps to 255.
                            if (winkelByte != -1) {
                                if (signalLeft) {
                                    winkelByte++;
                                    if (winkelByte >= 256) winkelByte -= 256;
                                }
                                else if (signalRight) {
                                    winkelByte--;
                                    if (winkelByte < 0) winkelByte += 256;
                                }
                            }
                        }
                    }

                    // Cleared before the strategy runs again, so any flag set from here on stands
                    // only for the turn sent in the next packet.
                    signalRight = false;
                    signalLeft = false;

                    // Normalize and motion handling run before the strategy sees the frame;
                    // MotionDetection receives the previous frame, and without one GenerateIds is
                    // called instead.
                    if (currentGame.Ship != null) {
                        currentGame.Normalize();

                        if (prevGame != null)
                            currentGame.MotionDetection(prevGame, 1);
                        else
                            currentGame.GenerateIds();

                        strategy = strategy.Run(currentGame);
                    }
                    else {
                        // With no ship, both frames and all blocks are dropped, so when the ship
                        // returns its first frame goes through GenerateIds instead of being
                        // compared with an old frame.
                        currentGame = null;
                        prevGame = null;
                        blocked.Clear();
                    }
                }
                else Start();

                // prevGame becomes null here whenever currentGame was cleared, either because the
                // ship was missing or by Hyperspace.
                prevGame = currentGame;
            }
        }

        private GameFrame InterpretPacket(FramePacket frame) {
            GameFrame gameFrame = new GameFrame(this);
            using (Stream stream = new MemoryStream(frame.Buffer))
            using (BinaryReader reader = new BinaryReader(stream)) {
                Operands operands = Operands.Create();
                bool isScore = false;
                bool isPunkteAngabeFound = false;
                bool isShipFound = false;
                int x = 0;
                int y = 0;
                string scoreDigits = string.Empty;

                VectorOperation op = new VectorOperation(reader);
                while (op.OpCode != OpCodes.HALT) {
                    switch (op.OpCode) {
                        case OpCodes.LABS:
                            operands = op.Operands;
                            if (isScore && operands.IsScore) {
                                isPunkteAngabeFound = true;
                            }
                            break;
                        case OpCodes.JMPL: break;
                        case OpCodes.JSRL:

                            if (op.IsLive) {
                                // The first life marker ends the right-aligned score digits.
                                if (isPunkteAngabeFound)
                                    gameFrame.Score = int.Parse(scoreDigits);
                                // Each life marker adds one ship, and clearing the flag stops
                                // digit collection.
                                gameFrame.Ships++;
                                isPunkteAngabeFound = false;
                            }
                            else if (isPunkteAngabeFound) {
                                if (op.IsDigit) {
                                    scoreDigits += op.Digit;
                                }
                            }
                            else if (op.IsAsteroid) {
                                gameFrame.Add(new Asteroid(operands.Dx, operands.Dy, operands.Vz, op.AsteroidType));
                            }
                            else if (op.IsUfo) {
                                gameFrame.Ufo = new Ufo(operands.Dx, operands.Dy, operands.Vz);
                            }
                            else if (op.IsCopyright) {
                                isScore = true;
                            }

                            break;

                        case OpCodes.VCTR:
                            // A shot is a zero-length VCTR with Vz 15, placed at the last LABS
                            // position.
                            if (op.IsShot) {
                                gameFrame.Add(new Shot(operands.Dx, operands.Dy));
                            }
                            else if (op.IsShip) {
                                // Ship vectors come in pairs: the first offset is stored, and the
                                // second builds the Ship at the last LABS position from the
                                // difference of the two offsets, so (10, 4) then (6, 1) gives (4,
                                // 3).
                                if (!isShipFound) {
                                    isShipFound = true;
                                    x = op.Operands.Dx;
                                    y = op.Operands.Dy;
                                }
                                else {
                                    gameFrame.Ship = new Ship(operands.Dx, operands.Dy, x - op.Operands.Dx, y - op.Operands.Dy);
                                    isShipFound = false;
                                }
                            }
                            break;
                    }
                    op = new VectorOperation(reader);
                }
            }
            return gameFrame;
        }

        /// <summary>
        /// Prints every instruction, the final HALT included, then a separator line.
        /// </summary>
        private void Dump(FramePacket frame) {
            using (Stream stream = new MemoryStream(frame.Buffer))
            using (BinaryReader reader = new BinaryReader(stream)) {
                VectorOperation op = new VectorOperation(reader);
                while (op.OpCode != OpCodes.HALT) {
                    Console.WriteLine(op);
                    op = new VectorOperation(reader);
                }
                Console.WriteLine(op);
                Console.WriteLine("---------------------------------");
            }
        }

        /// <summary>
        /// Blocks until a datagram arrives; the sender address is written into the local endpoint
        /// and not looked at.
        /// </summary>
        private FramePacket ReceivePacket() {
            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            return new FramePacket(udpClient.Receive(ref remoteEndPoint));
        }

        /// <summary>
        /// Only the key and ping bytes change here; the header from the constructor goes out as it
        /// is.
        /// </summary>
        private void SendPacket(KeyCode keyCode) {
            sendBuffer[6] = (byte)keyCode;
            sendBuffer[7] = lastPing;
            udpClient.Send(sendBuffer, 8);
        }

        #region IController Members

        public void Left() {
            keys = keys | KeyCode.Left;
            signalLeft = true;
        }

        public void Right() {
            keys = keys | KeyCode.Right;
            signalRight = true;
        }

        /// <summary>
        /// Allowed at most once every three frames: after a jump at time 10, the next one is
        /// accepted at 13. A jump also drops both frames and all blocks, so tracking starts again
        /// from fresh ids.
        /// </summary>
        public void Hyperspace() {
            if (time > lastHyperTime + 2) {
                keys = keys | KeyCode.HyperSpace;
                lastHyperTime = time;

                currentGame = null;
                prevGame = null;
                blocked.Clear();
            }
        }

        /// <summary>
        /// Accepted at most every other frame: after firing at time 10, Fire is ignored at 11 and
        /// accepted at 12.
        /// </summary>
        public void Fire() {
            if (time > lastFireTime + 1) {
                keys = keys | KeyCode.Fire;
                lastFireTime = time;
            }
        }

        public void Thrust() {
            keys = keys | KeyCode.Thrust;
        }

        public void Start() {
            keys = keys | KeyCode.Start;
        }

        #endregion

        #region IGameState Members

        /// <summary>
        /// Also throws away partial samples, so learning starts again from zero samples.
        /// </summary>
        public void ResetWinkelByte() {
            winkelByte = -1;
            queue.Clear();
        }

        public int WinkelByte {
            get {
                return winkelByte;
            }
        }

        public int Time {
            get {
                return time;
            }
        }

        /// <summary>
        /// Objects with id -1 are never blocked. An expired entry is removed only when it is
        /// queried, and the map is cleared when the ship is missing or on hyperspace.
        /// </summary>
        public bool IsTargetBlocked(SpaceObject target) {
            if (target.Id != -1)
                if (blocked.ContainsKey(target.Id)) {
                    if (time < blocked[target.Id])
                        return true;
                    else
                        blocked.Remove(target.Id);
                }

            return false;
        }

        /// <summary>
        /// Stores an absolute end time and replaces any earlier one: timeOfs 5 at time 100 blocks
        /// the target while time is below 105. Ids of -1 are ignored.
        /// </summary>
        public void BlockTarget(SpaceObject target, int timeOfs) {
            if (target.Id != -1) {
                if (blocked.ContainsKey(target.Id))
                    blocked[target.Id] = time + timeOfs;
                else
                    blocked.Add(target.Id, time + timeOfs);
            }
        }

        public TextWriter Out { get { return log; } }
        #endregion
    }
}
