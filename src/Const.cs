/*
 * Shared game definitions: the key bits sent to the server, the vector opcodes, screen size and
 * tuning limits, and the controller and game-state interfaces through which strategies press keys
 * and ask for frame time, winkelByte and target blocks.
 */
namespace tormedor.asteroids {
    /// <summary>
    /// These bit values are OR-ed together into the single key byte that SendPacket writes into
    /// each packet.
    /// </summary>
    [System.Flags]
    internal enum KeyCode : byte {
        HyperSpace = 1,
        Fire = 2,
        Thrust = 4,
        Right = 8,
        Left = 16,
        Start = 32,
        None = 64
    }

    internal enum OpCodes : byte {
        VCTR = 0x09,
        LABS = 0x0A,
        HALT = 0x0B,
        JSRL = 0x0C,
        RTSL = 0x0D,
        JMPL = 0x0E,
        SVEC = 0x0F,
    }

    internal static class Const {
        public const int WIDTH = 1024;
        public const int HEIGHT = 768;

        public const int SHOT_DISTANCE = 400;
        public const int RUN_TIME = 5;

        public const int MAX_VELOCITY = 15;
    }

    internal interface IController {
        void Left();

        void Right();

        void Hyperspace();

        void Fire();

        void Thrust();

        void Start();
    }

    internal interface IGameState {
        void ResetWinkelByte();

        int WinkelByte { get; }

        int Time { get; }

        System.IO.TextWriter Out { get; }

        bool IsTargetBlocked(SpaceObject target);

        void BlockTarget(SpaceObject target, int time);

    }
}
