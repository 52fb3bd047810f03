/*
 * Models a screen object with position, size, id and a per-frame velocity in Dx and Dy. Setting
 * Previous links an object to its match in the prior frame, copies that match's id and averages
 * displacement back along the chain of earlier links, using GetDelta for screen-wrapped offsets.
 * Ids come from one static counter shared by all objects, and ordering compares Size only.
 */
using System;

namespace tormedor.asteroids
{
    public class SpaceObject : IComparable<SpaceObject>
    {
        public SpaceObject(int x, int y, int size)
        {
            Id = -1;
            X = x;
            Y = y;
            Size = size;
            Dx = 0;
            Dy = 0;
            frameCount = 0;
            totalDx = 0;
            totalDy = 0;
        }

        public int Id { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Size { get; set; }

        public double Dx { get; set; }
        public double Dy { get; set; }

        public void SetPrevious(SpaceObject prev, int latency)
        {
            Previous = prev;
        }

        public SpaceObject Previous
        {
            get
            {
                return previous;
            }

            // Averages over at most maxFrameCount - 1 links back: 16 normally, 4 for a UFO, 64 for
            // Size 14 and 32 for Size 15. With three earlier frames and a limit of 16, the loop
            // ends with first as the oldest and i at 4, so the offset is divided by 3.
            private set
            {
                var maxFrameCount = 16;
                if (this is Ufo)
                    maxFrameCount = 4;
                else if (Size == 14)
                    maxFrameCount = 64;
                else if (Size == 15)
                    maxFrameCount = 32;

                previous = value;
                if (value != null)
                    Id = previous.Id;

                SpaceObject first = null;
                int i = 1;
                for (; value != null && i < maxFrameCount; i++)
                {
                    first = value;
                    value = value.Previous;
                }

                if (first != null)
                {
                    // The offset from the oldest frame to this one, divided by the i - 1 frames it
                    // spans, becomes Dx and Dy. With no previous frame the old values stay.
                    Point diff = first.GetDelta(this);
                    Dx = (double)diff.X / (i - 1);
                    Dy = (double)diff.Y / (i - 1);
                }
            }
        }

        private int frameCount;
        private int totalDx, totalDy;
        SpaceObject previous;

        public virtual int GetRadius()
        {
            return 0;
        }

        /// <summary>
        /// Wraps each axis into [-WIDTH/2, WIDTH/2) and [-HEIGHT/2, HEIGHT/2), giving the shortest
        /// offset from this object to other across the screen edges.
        /// </summary>
        internal Point GetDelta(SpaceObject other)
        {
            int dx = other.X - X;
            while (dx < -Const.WIDTH / 2)
                dx += Const.WIDTH;
            while (dx >= Const.WIDTH / 2)
                dx -= Const.WIDTH;

            int dy = other.Y - Y;
            while (dy < -Const.HEIGHT / 2)
                dy += Const.HEIGHT;
            while (dy >= Const.HEIGHT / 2)
                dy -= Const.HEIGHT;

            return new Point(dx, dy);
        }

        internal Vector Position
        {
            get
            {
                return Vector.CreateCartesian(X, Y);
            }
        }

        internal Vector NextPosition
        {
            get
            {
                return Vector.CreateCartesian(X + Dx, Y + Dy);
            }
        }

        internal Vector Velocity
        {
            get
            {
                return Vector.CreateCartesian(Dx, Dy);
            }
        }

        /// <summary>
        /// Orders by Size alone, with any object after null; equal Sizes compare as 0, which
        /// GameFrame uses to match asteroids across frames.
        /// </summary>
        public int CompareTo(SpaceObject other)
        {
            if (other == null)
                return 1;
            return Size.CompareTo(other.Size);
        }

        /// <summary>
        /// Increments before returning, so the first id handed out is 1; the constructor's -1 means
        /// not yet assigned.
        /// </summary>
        public static int NextId
        {
            get
            {
                idCounter++;
                return idCounter;
            }
        }

        static int idCounter = 0;
    }

    public class Ufo : SpaceObject
    {
        public Ufo(int x, int y, int size) : base(x, y, size)
        {
        }

        /// <summary>
        /// Only sizes 15 and 14 have a radius; any other Size throws InvalidOperationException.
        /// </summary>
        public override int GetRadius()
        {
            switch (Size)
            {
                case 15: return 20;
                case 14: return 10;
            }
            throw new InvalidOperationException();
        }
    }
}
