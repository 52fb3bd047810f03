using System;

namespace tormedor.asteroids
{
    /// <summary>
    /// An asteroid as drawn by the frame. Size is the LABS scale (0 big, 15 medium, 14 small) and
    /// Type the glyph 1 to 4 from VectorOperation.AsteroidType.
    /// </summary>
    public class Asteroid : SpaceObject
    {
        public Asteroid(int x, int y, int size, int type)
            : base(x, y, size)
        {
            Type = type;
        }

        public int Type { get; private set; }

        public override int GetRadius()
        {
            switch (Size)
            {
                case 0: return 40;
                case 15: return 20;
                case 14: return 10;
            }
            // Only sizes 0, 15 and 14 have a radius; any other Size throws, as for the Ufo.
            throw new InvalidOperationException();
        }
    }
}
