namespace tormedor.asteroids {
    /// <summary>
    /// Represents a simulated shot to handle the AI angle correction.
    /// </summary>
    public class Shot : SpaceObject {
            /// <summary>
            /// The third base argument is fixed at 0 for every simulated shot.
            /// </summary>
            public Shot(int x, int y)
                : base(x, y, 0) {
        }
    }
}
