/*
 * Checks that GameFrame moves objects into ship-relative coordinates and then matches them against
 * the previous frame to hand on ids and velocities.
 */
using Xunit;

namespace tormedor.asteroids.tests {
    public class MotionTests {
        [Fact]
        public void Normalize_makes_positions_ship_relative_the_shorter_way_round() {
            Asteroid asteroid = new Asteroid(10, 140, 0, 1);
            GameFrame frame = new GameFrame(new FakeGame()) { Ship = new Ship(1000, 850, 1536, 0) };
            frame.Add(asteroid);
            frame.Normalize();
            // 10 - 1000 = -990 wraps by the 1024 width to 34, and 140 - 850 = -710 wraps by the
            // 768 height to 58, both shorter than the raw differences.
            Assert.Equal((34, 58), (asteroid.X, asteroid.Y));
        }

        [Fact]
        public void MotionDetection_carries_ids_and_velocity_between_asteroids_of_equal_size() {
            FakeGame game = new FakeGame();
            Asteroid medium = new Asteroid(600, 500, 15, 1), small = new Asteroid(400, 500, 14, 2);
            GameFrame previous = new GameFrame(game) { Ship = new Ship(500, 500, 1536, 0), Ufo = new Ufo(500, 300, 15) };
            previous.Add(medium);
            previous.Add(small);
            previous.Normalize();
            // Only the previous frame gets ids here; MotionDetection is expected to give the
            // current objects theirs, by match or afresh.
            previous.GenerateIds();

            Asteroid medium2 = new Asteroid(604, 500, 15, 1), small2 = new Asteroid(602, 500, 14, 2), big = new Asteroid(700, 700, 0, 3);
            GameFrame current = new GameFrame(game) { Ship = new Ship(500, 500, 1536, 0), Ufo = new Ufo(503, 300, 15) };
            current.Add(medium2);
            current.Add(small2);
            current.Add(big);
            current.Normalize();
            // The 1 is the number of frames since previous.
            current.MotionDetection(previous, 1);

            Assert.Equal(medium.Id, medium2.Id);
            // Moved 4 in one frame: 4 a frame.
            Assert.Equal((4.0, 0.0), (medium2.Dx, medium2.Dy));
            // small2 lies nearest the old medium asteroid but takes the small one's id: only equal sizes match.
            Assert.Equal(small.Id, small2.Id);
            Assert.Equal(previous.Ufo.Id, current.Ufo.Id);
            // The saucer moved from 500 to 503 in that one frame.
            Assert.Equal(3.0, current.Ufo.Dx);
            // The big asteroid has no size-0 partner in the previous frame, so its id must be new
            // and not -1.
            Assert.DoesNotContain(big.Id, new[] { -1, medium.Id, small.Id, previous.Ufo.Id });
        }
    }
}
