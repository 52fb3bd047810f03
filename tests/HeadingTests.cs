/*
 * Checks how GameUtils and GameFrame relate the heading byte to the ship direction seen in a
 * frame: finding the byte from a run of directions, telling when a byte no longer matches, and
 * resyncing from a nearby byte.
 */
using Xunit;

namespace tormedor.asteroids.tests {
    public class HeadingTests {
        [Fact]
        public void AngleSync_finds_the_byte_of_the_newest_heading_in_a_left_turn() {
            Point[] run = { new Point(720, 1360), new Point(720, 1360), new Point(584, 1416), new Point(440, 1472), new Point(296, 1504) };
            // The run holds its first direction for two frames and then changes every frame; the
            // byte expected is that of the last point.
            Assert.Equal(104, GameUtils.AngleSync(run));

            Point[] nowhere = { new Point(1536, 0), new Point(1536, 0), new Point(1536, 0), new Point(1536, 0), new Point(1536, 0) };
            // A run whose direction never changes gives -1.
            Assert.Equal(-1, GameUtils.AngleSync(nowhere));
        }

        [Theory]
        [InlineData(11, 976, 1192, 12)]
        [InlineData(11, 1192, 976, 10)]
        [InlineData(6, 1280, 856, 8)]
        [InlineData(11, 1280, 856, 9)]
        [InlineData(0, 1528, -152, 254)]
        [InlineData(11, 1536, 0, -1)]
        public void Resync_finds_the_heading_up_to_two_steps_either_way(int winkelByte, int x, int y, int expected) {
            // Every row is out of sync first. The same point (1280, 856) resolves to 8 from byte 6
            // and to 9 from byte 11, so the answer depends on where the search starts; from 0 it
            // wraps to 254, and (1536, 0) is out of reach of 11 and gives -1.
            Assert.True(GameUtils.IsOutOfSync(winkelByte, new Point(x, y)));
            Assert.Equal(expected, GameUtils.Resync(winkelByte, new Point(x, y)));
        }

        [Fact]
        public void IsOutOfSync_holds_for_an_unknown_heading_a_mismatch_and_a_frame_without_ship() {
            Assert.False(GameUtils.IsOutOfSync(11, new Point(1088, 1088)));
            Assert.True(GameUtils.IsOutOfSync(-1, new Point(1088, 1088)));

            GameFrame frame = new GameFrame(new FakeGame());
            // A frame without a Ship counts as out of sync and cannot be resynced.
            Assert.True(frame.IsOutOfSync(11));
            Assert.Equal(-1, frame.Resync(11));
        }
    }
}
