namespace tormedor.asteroids {
    /// <summary>
    /// A pair of whole coordinates, equal by value: AngleSync, IsOutOfSync and Resync match the
    /// observed ship direction against the fire angle table with Equals.
    /// </summary>
    public struct Point {
        public Point(int x, int y) {
            X = x;
            Y = y;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
    }
}
