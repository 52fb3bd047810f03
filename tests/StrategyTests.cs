/*
 * Checks target choice and the start strategy on hand-built frames: which object SearchNearest
 * picks, how the strategy turns, fires, blocks and jumps through the FakeGame controller, and
 * where GetTarget aims. Frame puts the ship at (512, 512) and normalizes, and Moving places an
 * asteroid relative to it, so every test gives positions as offsets from the ship.
 */
using Xunit;

namespace tormedor.asteroids.tests {
    public class StrategyTests {
        private static GameFrame Frame(FakeGame game, params SpaceObject[] objects) {
            GameFrame frame = new GameFrame(game) { Ship = new Ship(512, 512, 1536, 0) };
            // A Ufo becomes the frame's saucer; any other object is cast to Asteroid, so passing
            // anything else throws.
            foreach (SpaceObject spaceObject in objects)
                if (spaceObject is Ufo ufo)
                    frame.Ufo = ufo;
                else
                    frame.Add((Asteroid)spaceObject);
            frame.Normalize();
            return frame;
        }

        private static Asteroid Moving(int x, int y, int size, int dx, int dy) {
            // Type 1 for every asteroid; the velocity is set directly instead of found by motion
            // detection.
            return new Asteroid(512 + x, 512 + y, size, 1) { Dx = dx, Dy = dy };
        }

        [Fact]
        public void SearchNearest_prefers_the_nearer_target_and_any_that_heads_for_the_ship() {
            FakeGame game = new FakeGame { WinkelByte = 8 };
            Asteroid near = Moving(150, 100, 15, 1, 0), far = Moving(300, 200, 15, 1, 0);
            // Both move alike, so only distance decides: about 180 against about 361.
            Assert.Same(near, Frame(game, far, near).SearchNearest(false).SpaceObject);

            Asteroid coming = Moving(0, -300, 15, 0, 3);
            // coming lies 300 above and moves 3 a frame straight at the ship, so it is chosen over
            // the nearer asteroid, yet not counted as dangerous.
            Target target = Frame(game, far, near, coming).SearchNearest(false);
            Assert.Same(coming, target.SpaceObject);
            Assert.False(target.IsDangerous);

            Ufo ufo = new Ufo(512 - 200, 512, 15) { Dx = 0, Dy = 2 };
            // The saucer 200 to the left, moving sideways, is taken over every asteroid and marked
            // dangerous.
            target = Frame(game, far, near, ufo).SearchNearest(false);
            Assert.Same(ufo, target.SpaceObject);
            Assert.True(target.IsDangerous);
        }

        [Fact]
        public void StartStrategy_turns_toward_the_target_fires_on_it_and_blocks_it() {
            FakeGame game = new FakeGame { WinkelByte = 8 };
            Asteroid near = Moving(150, 100, 15, 1, 0);
            GameFrame frame = Frame(game, near, Moving(300, 200, 15, 1, 0), Moving(-300, 200, 0, 1, 0));
            int angle = frame.SearchNearest(false).Angle;
            var strategy = StrategyFor(game);

            // Three above the target angle turns Right, three below turns Left, and equal fires;
            // the calls pile up in one FakeGame across all the runs below.
            game.WinkelByte = angle + 3;
            // Run returns the same strategy, so it stays in force for the next frame.
            Assert.Same(strategy, strategy.Run(frame));
            game.WinkelByte = angle - 3;
            strategy.Run(frame);
            game.WinkelByte = angle;
            strategy.Run(frame);
            Assert.Equal(new[] { "Right", "Left", "Fire" }, game.Calls);
            // A medium asteroid whose intercept point lies about 200 away: blocked for distance / 8.
            Assert.Equal(new[] { ((SpaceObject)near, 25) }, game.Blocks);

            // A big asteroid, or one of only two, is not blocked.
            Asteroid big = Moving(150, 100, 0, 1, 0);
            // Both runs fire at once, since the heading still equals the angle of an asteroid at
            // (150, 100); neither the big target nor the field of two adds a block.
            strategy.Run(Frame(game, big, Moving(300, 200, 15, 1, 0), Moving(-300, 200, 15, 1, 0)));
            strategy.Run(Frame(game, near, Moving(300, 200, 15, 1, 0)));
            Assert.Equal(new[] { "Right", "Left", "Fire", "Fire", "Fire" }, game.Calls);
            Assert.Single(game.Blocks);

            // The shorter way across byte 0: from byte 2 to a target near byte 251 is a right turn.
            game.WinkelByte = 2;
            strategy.Run(Frame(game, Moving(300, -115, 15, 1, 0)));
            // Calls[5] is the first call of this run.
            Assert.Equal("Right", game.Calls[5]);
        }

        [Theory]
        [InlineData(100, 50, 0, 0, "(100, 50)")]
        [InlineData(200, 0, -8, 0, "(96, 0)")]
        [InlineData(100, 0, 10, 0, "none")]
        public void GetTarget_aims_where_a_shot_meets_a_still_an_equally_fast_or_a_fleeing_object(int x, int y, int dx, int dy, string expected) {
            // Shots fly 8 a frame: the still object is hit where it is, the one coming at 8 halfway,
            // and the one fleeing at 10 never.
            Vector target = GameUtils.GetTarget(new Asteroid(x, y, 15, 1) { Dx = dx, Dy = dy });
            Assert.Equal(expected, target == null ? "none" : string.Format("({0}, {1})", target.X, target.Y));
        }

        private static strategy.AbstractStrategy StrategyFor(FakeGame game) {
            return strategy.StrategyFactory.Create(game);
        }

        [Theory]
        [InlineData(14, 30, -10, true)]
        [InlineData(14, 60, -10, false)]
        [InlineData(15, 40, -7, true)]
        [InlineData(15, 40, -5, false)]
        public void StartStrategy_jumps_when_a_target_would_reach_the_ship_next_frame(int size, int x, int dx, bool jumps) {
            // WinkelByte stays 0; each pair of rows differs only in distance or speed, one jumping
            // and one not.
            FakeGame game = new FakeGame { WinkelByte = 0 };
            // Size 14 is a small asteroid here, size 15 the big saucer.
            SpaceObject spaceObject = size == 14 ? Moving(x, 0, 14, dx, 0) : new Ufo(512 + x, 512, 15) { Dx = dx };
            // HyperSpaceJump is read from the frame alone, before the strategy runs.
            GameFrame frame = Frame(game, spaceObject);
            Assert.Equal(jumps, frame.HyperSpaceJump);
            StrategyFor(game).Run(frame);
            Assert.Equal(jumps, game.Calls.Contains("Hyperspace"));
            // A jump is the only key pressed that frame: no turn or fire with it.
            if (jumps)
                Assert.Single(game.Calls);
        }
    }
}
