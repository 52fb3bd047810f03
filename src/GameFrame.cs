/*
 * Holds one frame's ship, UFO, asteroids and shots, and answers targeting and escape questions
 * about them. Normalize turns every other object's position into a wrapped offset from the ship,
 * and GetDangerous and HyperSpaceJump treat positions as ship-relative. MotionDetection links this
 * frame's objects to the previous frame's, passing on ids and velocity, and removes matched
 * asteroids from that frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace tormedor.asteroids
{
    class GameFrame
    {
        public GameFrame(IGameState gameState)
        {
            asteroids = new List<SpaceObject>();
            shots = new List<Shot>();
            velocity = 0;
            Ufo = null;
            Score = 0;
            Ships = 0;
            GameState = gameState;
        }

        public int Score { get; set; }

        public int Velocity
        {
            get
            {
                return velocity;
            }
        }

        public IGameState GameState { get; private set; }
        public int Ships { get; set; }
        public Ufo Ufo { get; set; }
        public Ship Ship { get; set; }

        /// <summary>
        /// Without a ship the frame counts as out of sync; the ship's Dx and Dy are truncated to
        /// integers for the check.
        /// </summary>
        public bool IsOutOfSync(int winkelByte)
        {
            if (Ship == null)
                return true;
            return GameUtils.IsOutOfSync(winkelByte, new Point((int)Ship.Dx, (int)Ship.Dy));
        }

        public int Resync(int winkelByte)
        {
            if (Ship == null)
                return -1;
            return GameUtils.Resync(winkelByte, new Point((int)Ship.Dx, (int)Ship.Dy));
        }

        public void Add(Asteroid asteroid)
        {
            asteroids.Add(asteroid);
        }

        void Delete(Asteroid asteroid)
        {
            asteroids.Remove(asteroid);
        }

        public void Add(Shot shot)
        {
            shots.Add(shot);
        }

        /// <summary>
        /// Needs Ship set and only one call per frame, since Ship keeps absolute coordinates and a
        /// second pass would subtract them from already relative ones. Afterwards the asteroids are
        /// ordered by Size.
        /// </summary>
        public void Normalize()
        {
            foreach (Asteroid asteroid in asteroids)
                Normalize(asteroid);
            foreach (Shot shot in shots)
                Normalize(shot);
            if (Ufo != null)
                Normalize(Ufo);
            asteroids.Sort();
        }

        /// <summary>
        /// Wraps the offset into [-WIDTH/2, WIDTH/2) and [-HEIGHT/2, HEIGHT/2), so an object just
        /// across a screen edge from the ship gets a small offset rather than one close to a full
        /// width.
        /// </summary>
        private void Normalize(SpaceObject spaceObject)
        {
            int sx = spaceObject.X - Ship.X;
            while (sx < -Const.WIDTH / 2) sx += Const.WIDTH;
            while (sx >= Const.WIDTH / 2) sx -= Const.WIDTH;
            int sy = spaceObject.Y - Ship.Y;
            while (sy < -Const.HEIGHT / 2) sy += Const.HEIGHT;
            while (sy >= Const.HEIGHT / 2) sy -= Const.HEIGHT;
            spaceObject.X = sx;
            spaceObject.Y = sy;
        }

        /// <summary>
        /// The UFO always counts. An asteroid counts when its reversed heading lies within the
        /// GetHitAngle cone around the direction to it, meaning it moves toward the ship;
        /// stationary asteroids are skipped, as their heading has no direction.
        /// </summary>
        IList<SpaceObject> GetDangerous()
        {
            List<SpaceObject> result = new List<SpaceObject>();
            if (Ufo != null)
                result.Add(Ufo);

            foreach (Asteroid asteroid in asteroids)
            {
                Vector position = asteroid.Position;
                Vector velocity = asteroid.Velocity;

                double alpha = MathUtils.GetHitAngle(position, Ship.GetRadius(), asteroid.GetRadius());
                double middleOfAsteroid = MathUtils.NormalizeAngle(position.Angle);
                double middleOfVelocity = MathUtils.NormalizeAngle(velocity.Angle - 180);
                double deltaAngle = MathUtils.AngleDelta(middleOfVelocity, middleOfAsteroid);

                if (Math.Abs(deltaAngle) <= alpha)
                    if (velocity.Length > 0)
                    {
                        result.Add(asteroid);
                    }
            }
            return result;
        }

        public Target SearchNearest(bool searchAll)
        {
            IList<SpaceObject> searchList = new List<SpaceObject>(asteroids);
            if (Ufo != null)
                searchList.Add(Ufo);
            return SearchNearest(searchList, searchAll);
        }

        public Target SearchDangerous()
        {
            return SearchNearest(GetDangerous(), true);
        }

        public IEnumerable<SpaceObject> Asteroids
        {
            get { return asteroids; }
        }

        /// <summary>
        /// Lowest score wins, ties keep the earlier object, and scores of 256 or more never win. An
        /// asteroid scores its turn in angle bytes plus its target vector's length over its radius,
        /// divided by 20 when GameUtils.IsDangerous holds; a UFO scores its turn over 30. A 40-byte
        /// turn to an asteroid 300 away with radius 10 gives 70, or 3 when dangerous. Blocked
        /// objects, missing targets and unreachable angles are skipped, and null means nothing
        /// qualified.
        /// </summary>
        Target SearchNearest(IEnumerable<SpaceObject> objects, bool searchAll)
        {
            int aktWinkelByte = GameState.WinkelByte;
            int minDelta = 256;
            int nextWinkelByte = -1;
            bool isDangerous = false;
            SpaceObject nextSpaceObject = null;
            foreach (var spaceObject in objects)
            {
                if (GameState.IsTargetBlocked(spaceObject))
                    continue;

                Vector target = GameUtils.GetTarget(spaceObject);
                if (target == null)
                    continue;
                int newWinkelByte = GameUtils.GetNearestAngle(aktWinkelByte, GameUtils.GetBestAngle(target, spaceObject));
                if (newWinkelByte == -1)
                    continue;

                int delta = GameUtils.AngleByteDelta(aktWinkelByte, newWinkelByte);
                bool hasMoment = true;
                if (spaceObject is Asteroid)
                {
                    delta += (int)target.Length / spaceObject.GetRadius();
                    hasMoment = GameUtils.IsDangerous(spaceObject, Ship);
                    if (hasMoment)
                        delta /= 20;
                }
                else
                {
                    delta /= 30;
                }
                if (delta < minDelta)
                {
                    minDelta = delta;
                    nextWinkelByte = newWinkelByte;
                    nextSpaceObject = spaceObject;
                    isDangerous = spaceObject is Ufo;
                }
            }
            if (nextWinkelByte == -1)
                return null;
            return new Target(nextWinkelByte, nextSpaceObject, isDangerous);
        }

        internal bool HasAsteroids
        {
            get
            {
                return asteroids.Count > 0;
            }
        }

        internal bool HasOnlyFewAsteroids
        {
            get
            {
                return asteroids.Count < 3;
            }
        }

        /// <summary>
        /// True as soon as any asteroid has Size 0; an empty list gives false.
        /// </summary>
        internal bool HasBigAsteroids
        {
            get
            {
                foreach (var asteroid in asteroids)
                    if (asteroid.Size == 0)
                        return true;
                return false;
            }
        }

        /// <summary>
        /// True when an object's next predicted position, less its radius, comes inside the ship's
        /// radius; asteroids use 1.2 times their radius. One of radius 10 predicted 25 away gives
        /// 25 - 12 = 13, under the ship's 14, so a jump is signalled.
        /// </summary>
        internal bool HyperSpaceJump
        {
            get
            {
                if (HasAsteroids)
                {
                    double minDistance = asteroids.Min((asteroid) =>
                        asteroid.NextPosition.Length - asteroid.GetRadius() * 1.2);
                    if (minDistance < Ship.GetRadius())
                    {
                        return true;
                    }
                }
                if (Ufo != null)
                    if (Ufo.NextPosition.Length - Ufo.GetRadius() < Ship.GetRadius())
                    {
                        return true;
                    }
                return false;
            }
        }

        /// <summary>
        /// True when any asteroid's aim vector lies within 10 angle units of the direction given by
        /// the ship's Dx and Dy.
        /// </summary>
        internal bool HasAsteroidInView
        {
            get
            {
                Vector ship = Vector.CreateCartesian(Ship.Dx, Ship.Dy);
                foreach (var asteroid in asteroids)
                {
                    Vector target = GameUtils.GetTarget(asteroid);
                    if (target != null)
                    {
                        var delta = MathUtils.AngleDelta(target.Angle, ship.Angle);
                        if (Math.Abs(delta) < 10)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Velocity becomes the squared length of the ship's wrapped displacement, or 0 unless both
        /// frames have a ship. Each asteroid takes the previous one of equal Size nearest by
        /// squared wrapped distance, inheriting its id via SetPrevious; the match is removed from
        /// prevGame so none is paired twice, leaving list order to settle contested ones. Unmatched
        /// objects get fresh ids.
        /// </summary>
        internal void MotionDetection(GameFrame prevGame, int latency)
        {
            if (Ship != null && prevGame.Ship != null)
            {
                var shipDelta = Ship.GetDelta(prevGame.Ship);
                velocity = shipDelta.X * shipDelta.X + shipDelta.Y * shipDelta.Y;
            }
            else
                velocity = 0;

            if (Ufo != null)
                if (prevGame.Ufo != null)
                {
                    Ufo.SetPrevious(prevGame.Ufo, latency);
                }
                else
                    Ufo.Id = SpaceObject.NextId;

            foreach (Asteroid asteroid in asteroids)
            {
                int min = Int32.MaxValue;
                Asteroid found = null;
                foreach (Asteroid prevAsteroid in prevGame.GetMatched(asteroid))
                {
                    Point delta = asteroid.GetDelta(prevAsteroid);
                    int diff = delta.X * delta.X + delta.Y * delta.Y;
                    if (diff < min)
                    {
                        min = diff;
                        found = prevAsteroid;
                    }
                }
                if (found != null)
                {
                    // Only after the inner loop, since GetMatched lazily enumerates prevGame's
                    // list and removing from a List during enumeration throws.
                    prevGame.Delete(found);
                    asteroid.SetPrevious(found, latency);
                }
                else
                    asteroid.Id = SpaceObject.NextId;
            }
        }
        internal void GenerateIds()
        {
            foreach (Asteroid asteroid in asteroids)
                asteroid.Id = SpaceObject.NextId;
            if (Ufo != null)
                Ufo.Id = SpaceObject.NextId;
        }

        IEnumerable<SpaceObject> GetMatched(SpaceObject other)
        {
            return from asteroid in asteroids where asteroid.CompareTo(other) == 0 select asteroid;
        }

        /// <summary>
        /// Holds only Asteroid objects: Add takes Asteroid, and the loops cast every element to
        /// Asteroid.
        /// </summary>
        List<SpaceObject> asteroids;
        List<Shot> shots;
        int velocity;
    }

    /// <summary>
    /// Dx and Dy hold the direction passed in, read by the sync and in-view checks; the radius of
    /// 14 sets the danger and hyperspace margins.
    /// </summary>
    public class Ship : SpaceObject
    {
        public Ship(int x, int y, int dx, int dy)
            : base(x, y, 0)
        {
            Dx = dx;
            Dy = dy;
        }

        public override int GetRadius()
        {
            return 14;
        }
    }
}
