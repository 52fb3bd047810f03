/*
 * Stands in for the game state and the controller at once, so a strategy under test reads its
 * heading from WinkelByte and leaves its key presses in Calls and its target blocks in Blocks. No
 * target ever counts as blocked, Time stays 0 and Out is null.
 */
using System.Collections.Generic;
using System.IO;

namespace tormedor.asteroids.tests {
    /// <summary>
    /// Records what a strategy asks of the player, for a heading the test sets.
    /// </summary>
    internal class FakeGame : IGameState, IController {
        public readonly List<string> Calls = new List<string>();
        public readonly List<(SpaceObject, int)> Blocks = new List<(SpaceObject, int)>();

        public int WinkelByte { get; set; }
        public int Time { get { return 0; } }
        public TextWriter Out { get { return null; } }

        /// <summary>
        /// Sets -1, the value HeadingTests treats as an unknown heading.
        /// </summary>
        public void ResetWinkelByte() { WinkelByte = -1; }
        public bool IsTargetBlocked(SpaceObject target) { return false; }
        public void BlockTarget(SpaceObject target, int time) { Blocks.Add((target, time)); }

        public void Left() { Calls.Add("Left"); }
        public void Right() { Calls.Add("Right"); }
        public void Hyperspace() { Calls.Add("Hyperspace"); }
        public void Fire() { Calls.Add("Fire"); }
        public void Thrust() { Calls.Add("Thrust"); }
        public void Start() { Calls.Add("Start"); }
    }
}
