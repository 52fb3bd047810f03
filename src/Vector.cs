using System;

namespace tormedor.asteroids {
    /// <summary>
    /// Represents a vector.
    /// </summary>
    public class Vector {
        /// <summary>
        /// Stored in polar form with angle in degrees. Fields keep full precision; only the public
        /// getters round.
        /// </summary>
        private double length;
        private double angle;

        private Vector(double length, double angle) {
            this.length = length;
            this.angle = angle;
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="System.String"/> that represents this instance.
        /// </returns>
        public override string ToString() {
            return String.Format("(x={0};y={1})  (angle={2};len={3})", X, Y, Angle, Length);
        }

        /// <summary>
        /// Creates a vector in cartesian coordinates.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <returns></returns>
        public static Vector CreateCartesian(int x, int y) {
            // Atan2 yields an angle in -180..180; (0, 0) gives length 0 and angle 0.
            return new Vector(Math.Sqrt(x * x + y * y), MathUtils.Rad2Deg(Math.Atan2(y, x)));
        }

        /// <summary>
        /// Creates a vector in cartesian coordinates.
        /// </summary>
        /// <param name="x">The x coordinate.</param>
        /// <param name="y">The y coordinate.</param>
        /// <returns></returns>
        public static Vector CreateCartesian(double x, double y) {
            return new Vector(Math.Sqrt(x * x + y * y), MathUtils.Rad2Deg(Math.Atan2(y, x)));
        }

        /// <summary>
        /// Creates a vector in polar coordinates.
        /// </summary>
        /// <param name="value">The length of the vector.</param>
        /// <param name="angle">The angle of the vector.</param>
        /// <returns></returns>
        public static Vector CreatePolar(double value, double angle) {
            return new Vector(value, angle);
        }

        /// <summary>
        /// Gets the Length of the vector.
        /// </summary>
        /// <value>
        /// The Length of the vector.
        /// </value>
        public double Length {
            // Math.Round uses banker's rounding (2.5 gives 2). Distance comparisons and hit-angle
            // divisions see this value, and any length below 0.5 reads as 0.
            get { return Math.Round(length); }
        }

        /// <summary>
        /// Gets the angle of the vector.
        /// </summary>
        /// <value>
        /// The angle of the vector.
        /// </value>
        public double Angle {
            // Whole degrees, for example 44.6° reads as 45.
            get { return Math.Round(angle); }
        }

        /// <summary>
        /// Gets the x coordinate of the vector in cartesian coordinates.
        /// </summary>
        /// <value>
        /// The x coordinate of the vector.
        /// </value>
        public int X {
            // X and Y are recomputed from the polar fields, so rounding is what turns
            // CreateCartesian(3, 4) back into exactly 3 and 4.
            get { return (int)Math.Round(length * Math.Cos(MathUtils.Deg2Rad(angle))); }
        }

        /// <summary>
        /// Gets the y coordinate of the vector in cartesian coordinates.
        /// </summary>
        /// <value>
        /// The y coordinate of the vector.
        /// </value>
        public int Y {
            get { return (int)Math.Round(length * Math.Sin(MathUtils.Deg2Rad(angle))); }
        }

        /// <summary>
        /// Implements the operator +.
        /// </summary>
        /// <param name="v1">The v1.</param>
        /// <param name="v2">The v2.</param>
        /// <returns>The result of the operator.</returns>
        public static Vector operator +(Vector v1, Vector v2) {
            // Uses the unrounded fields, so the rounding in Length, Angle, X and Y does not
            // accumulate across additions.
            double x = v1.length * Math.Cos(MathUtils.Deg2Rad(v1.angle)) + v2.length * Math.Cos(MathUtils.Deg2Rad(v2.angle));
            double y = v1.length * Math.Sin(MathUtils.Deg2Rad(v1.angle)) + v2.length * Math.Sin(MathUtils.Deg2Rad(v2.angle));

            double length = Math.Sqrt(x * x + y * y);
            double angle = MathUtils.Rad2Deg(Math.Atan2(y, x));

            return new Vector(length, angle);
        }
    }
}
