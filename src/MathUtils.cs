using System;

namespace tormedor.asteroids {
    /// <summary>
    /// Represents utility functions for basic math operations, specialized in vector calculations.
    /// </summary>
    public static class MathUtils {
        /// <summary>
        /// Converts radians to degrees.
        /// </summary>
        /// <param name="radians">The radians.</param>
        /// <returns></returns>
        public static double Rad2Deg(double radians) {
            return (180/Math.PI) * radians;
        }

        /// <summary>
        /// Converts  degrees to radians.
        /// </summary>
        /// <param name="degree">The degree.</param>
        /// <returns></returns>
        public static double Deg2Rad(double degree) {
            return (Math.PI/180)*degree;
        }

        /// <summary>
        /// Calculates the angle of an inner circle segment.
        /// </summary>
        /// <param name="segments">The segments.</param>
        /// <returns></returns>
        public static int InnerCircleAngle(int segments) {
            // Integer division: 7 segments give 51, not 51.43, and 0 segments throws
            // DivideByZeroException.
            return 360 / segments;
        }

        /// <summary>
        /// Calculates the angle of an outer circle segment.
        /// </summary>
        /// <param name="segments">The segments.</param>
        /// <returns></returns>
        public static int OuterCircleAngle(int segments) {
            // Base angle of the isosceles triangle of one segment, in whole degrees. Example: 8
            // segments give (180 - 45) / 2 = 67.
            return (180 - 360 / segments) / 2;
        }

        /// <summary>
        /// Calculates the chord.
        /// </summary>
        /// <param name="radius">The radius of the circle.</param>
        /// <param name="alpha">The alpha angle of the chord in degree.</param>
        /// <returns></returns>
        public static int Sekante(int radius, int alpha) {
            // Chord 2·r·sin(α/2), truncated toward zero. Example: radius 10 at 90° is 14.14,
            // returned as 14.
            return (int)(2 * radius * Math.Sin(Deg2Rad(alpha) / 2));
        }

        /// <summary>
        /// Calculates the difference between two angles in a range of +180° / -180°.
        /// </summary>
        /// <param name="a">The first angle.</param>
        /// <param name="b">The second angle.</param>
        /// <returns></returns>
        public static double AngleDelta(double a, double b) {
            // Moves negative angles into 180..360 so both operands share 0..360 before
            // subtracting. Example: -170 becomes 190.
            if (a < 0) a = 180 + (180 - Math.Abs(a));
            if (b < 0) b = 180 + (180 - Math.Abs(b));

            // The result lies in -180..180 and is positive when a is less than 180° ahead of b.
            // Example: a = 170 and b = -170 give 170 - 190 = -20.
            double result = a - b;
            if (result < -180) return 360 + result;
            if (result > 180) return result - 360;
            return result;
        }

        /// <summary>
        /// Normalizes the angle to a range of +180° / -180°.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <returns></returns>
        public static double NormalizeAngle(double angle) {
            // Both 180 and -180 are left unchanged, and each pass moves by one full turn.
            // Examples: 540 becomes 180, and -450 becomes -90.
            while (angle < -180 || angle > 180) {
                if (angle < -180) angle += 360;
                if (angle > 180) angle -= 360;
            }

            return angle;

        }

        /// <summary>
        /// Gets the point where a shot meets a target that starts at a and moves by b each step.
        /// </summary>
        /// <param name="a">The target's position.</param>
        /// <param name="b">The target's velocity.</param>
        /// <param name="speed">The shot's speed as a multiple of the length of b.</param>
        /// <returns></returns>
        public static Vector GetIntercept(Vector a, Vector b, double speed) {
            // Reads the rounded X and Y, so the inputs are whole numbers.
            double ax = a.X;
            double ay = a.Y;

            double dx = b.X;
            double dy = b.Y;

            // Solves |a + t·b| = speed·|b|·t: a point starting at a with velocity b meets
            // something leaving the origin at speed·|b| per step. Rearranged, this is (speed² -
            // 1)·|b|²·t² - 2(a·b)·t - |a|² = 0, whose roots are (a·b)/((speed² - 1)·|b|²) ± √m.
            double bSquared = dx * dx + dy * dy;
            double aSquared = ax * ax + ay * ay;
            double aDotB = ax * dx + ay * dy;
            double speedTerm = speed * speed - 1;
            double speedTermSquared = speedTerm * speedTerm;
            double m = aSquared / (speedTerm * bSquared) + aDotB * aDotB / (speedTermSquared * (bSquared * bSquared));
            // A negative m means complex roots, and a near-zero m means nearly equal roots; both
            // report no intercept as null.
            if (m <= 0.0000001) {
                return null;
            }
            double t1 = aDotB / (speedTerm * bSquared) + Math.Sqrt(m);
            double t2 = aDotB / (speedTerm * bSquared) - Math.Sqrt(m);

            double t;
            // Equal speeds (speedTerm = 0) leave the linear -2(a·b)·t - |a|² = 0. When both roots
            // are positive, the earlier meeting is used. Otherwise the larger root is used, which
            // is the positive one when the signs differ.
            if (speedTerm == 0) t = -aSquared / (2 * aDotB);
            else if (t1 > 0 && t2 > 0) t=Math.Min(t1, t2);
            else t=Math.Max(t1, t2);
            // A meeting only in the past (both roots negative), or none at all (NaN), is no
            // intercept.
            if (!(t >= 0)) {
                return null;
            }

            double x = ax + t * dx;
            double y = ay + t * dy;
            // Rounds half up, for negative values too: -2.7 becomes -3.
            return Vector.CreateCartesian((int)Math.Floor(x+0.5), (int)Math.Floor(y+0.5));
        }

        /// <summary>
        /// Gets the hit angle.
        /// </summary>
        /// <param name="target">The target vector.</param>
        /// <param name="radiusA">The radius of the effect object.</param>
        /// <param name="radiusB">The radius of the target object.</param>
        /// <returns></returns>
        internal static double GetHitAngle(Vector target, int radiusA, int radiusB) {
            // Half-angle of the cone, taken as atan(sum of radii / distance) and truncated to
            // whole degrees. The int sum divided by the double length is floating-point, so a
            // rounded length of 0 gives 90.
            return (int)Rad2Deg(Math.Atan((radiusA+radiusB) / target.Length));
        }

        /// <summary>
        /// Gets the hit angle.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="radius">The radius.</param>
        /// <returns></returns>
        internal static double GetHitAngle(Vector target, double radius) {
            // Single-radius form. Example: radius 10 at distance 100 gives atan(0.1) ≈ 5.7°,
            // returned as 5.
            return (int)Rad2Deg(Math.Atan(radius / target.Length));
        }
    }
}
