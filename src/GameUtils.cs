/*
 * Converts angle bytes (0 to 255) into firing points and degrees, keeps a tracked angle byte in
 * step with points observed from the game, and chooses bytes to aim with. The static constructor
 * fills fireAngles, angles and sortedAngles once, and every method afterwards only reads them.
 * AngleSync finds a byte from a run of observed points. IsOutOfSync and Resync then keep that byte
 * current. For aiming, GetTarget computes a wrapped intercept point, GetBestAngle lists up to
 * three bytes whose direction hits it, and GetNearestAngle picks the one closest to the current
 * byte by AngleByteDelta. IsDangerous separately checks whether an object is heading toward the
 * origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace tormedor.asteroids {
    /// <summary>
    /// Provides utility functions for playing Asteroids game.
    /// </summary>
    public class GameUtils {
        /// <summary>
        /// Indexed by angle byte. AngleSync, IsOutOfSync and Resync compare observed points against
        /// its entries with Equals, so an entry that is changed stops matching.
        /// </summary>
        private static Point[] fireAngles = new Point[256];
        /// <summary>
        /// Indexed by angle byte. Holds each byte's direction in degrees, normalized to -180..180,
        /// and is filled by the static constructor.
        /// </summary>
        private static double[] angles = new double[256];

        // to prepare for the search function:
        private static SortedList<double, int> sortedAngles;

        /// <summary>
        /// Initializes the <see cref="GameUtils"/> class.
        /// </summary>
        static GameUtils() {
            // Neighbouring indices often hold equal points, for example 0 and 1. A single point
            // can therefore match several bytes, and the matching methods return the first match
            // in their own search order.
            fireAngles[0] = new Point(1536, 0);
            fireAngles[1] = new Point(1536, 0);
            fireAngles[2] = new Point(1528, 152);
            fireAngles[3] = new Point(1504, 296);
            fireAngles[4] = new Point(1472, 440);
            fireAngles[5] = new Point(1472, 440);
            fireAngles[6] = new Point(1416, 584);
            fireAngles[7] = new Point(1360, 720);
            fireAngles[8] = new Point(1280, 856);
            fireAngles[9] = new Point(1280, 856);
            fireAngles[10] = new Point(1192, 976);
            fireAngles[11] = new Point(1088, 1088);
            fireAngles[12] = new Point(976, 1192);
            fireAngles[13] = new Point(976, 1192);
            fireAngles[14] = new Point(856, 1280);
            fireAngles[15] = new Point(720, 1360);
            fireAngles[16] = new Point(584, 1416);
            fireAngles[17] = new Point(584, 1416);
            fireAngles[18] = new Point(440, 1472);
            fireAngles[19] = new Point(296, 1504);
            fireAngles[20] = new Point(152, 1528);
            fireAngles[21] = new Point(152, 1528);
            fireAngles[22] = new Point(-152, 1528);
            fireAngles[23] = new Point(-296, 1504);
            fireAngles[24] = new Point(-296, 1504);
            fireAngles[25] = new Point(-440, 1472);
            fireAngles[26] = new Point(-584, 1416);
            fireAngles[27] = new Point(-720, 1360);
            fireAngles[28] = new Point(-720, 1360);
            fireAngles[29] = new Point(-856, 1280);
            fireAngles[30] = new Point(-976, 1192);
            fireAngles[31] = new Point(-1088, 1088);
            fireAngles[32] = new Point(-1088, 1088);
            fireAngles[33] = new Point(-1192, 976);
            fireAngles[34] = new Point(-1280, 856);
            fireAngles[35] = new Point(-1360, 720);
            fireAngles[36] = new Point(-1360, 720);
            fireAngles[37] = new Point(-1416, 584);
            fireAngles[38] = new Point(-1472, 440);
            fireAngles[39] = new Point(-1504, 296);
            fireAngles[40] = new Point(-1504, 296);
            fireAngles[41] = new Point(-1528, 152);
            fireAngles[42] = new Point(-1536, 0);
            fireAngles[43] = new Point(-1536, 0);
            fireAngles[44] = new Point(-1528, -152);
            fireAngles[45] = new Point(-1528, -152);
            fireAngles[46] = new Point(-1504, -296);
            fireAngles[47] = new Point(-1472, -440);
            fireAngles[48] = new Point(-1416, -584);
            fireAngles[49] = new Point(-1416, -584);
            fireAngles[50] = new Point(-1360, -720);
            fireAngles[51] = new Point(-1280, -856);
            fireAngles[52] = new Point(-1192, -976);
            fireAngles[53] = new Point(-1192, -976);
            fireAngles[54] = new Point(-1088, -1088);
            fireAngles[55] = new Point(-976, -1192);
            fireAngles[56] = new Point(-856, -1280);
            fireAngles[57] = new Point(-856, -1280);
            fireAngles[58] = new Point(-720, -1360);
            fireAngles[59] = new Point(-584, -1416);
            fireAngles[60] = new Point(-440, -1472);
            fireAngles[61] = new Point(-440, -1472);
            fireAngles[62] = new Point(-296, -1504);
            fireAngles[63] = new Point(-152, -1528);
            fireAngles[64] = new Point(0, -1536);
            fireAngles[65] = new Point(152, -1528);
            fireAngles[66] = new Point(296, -1504);
            fireAngles[67] = new Point(440, -1472);
            fireAngles[68] = new Point(440, -1472);
            fireAngles[69] = new Point(584, -1416);
            fireAngles[70] = new Point(720, -1360);
            fireAngles[71] = new Point(856, -1280);
            fireAngles[72] = new Point(856, -1280);
            fireAngles[73] = new Point(976, -1192);
            fireAngles[74] = new Point(1088, -1088);
            fireAngles[75] = new Point(1192, -976);
            fireAngles[76] = new Point(1192, -976);
            fireAngles[77] = new Point(1280, -856);
            fireAngles[78] = new Point(1360, -720);
            fireAngles[79] = new Point(1416, -584);
            fireAngles[80] = new Point(1416, -584);
            fireAngles[81] = new Point(1472, -440);
            fireAngles[82] = new Point(1504, -296);
            fireAngles[83] = new Point(1528, -152);
            fireAngles[84] = new Point(1528, -152);
            fireAngles[85] = new Point(1536, 0);
            fireAngles[86] = new Point(1536, 0);
            fireAngles[87] = new Point(1528, 152);
            fireAngles[88] = new Point(1504, 296);
            fireAngles[89] = new Point(1504, 296);
            fireAngles[90] = new Point(1472, 440);
            fireAngles[91] = new Point(1416, 584);
            fireAngles[92] = new Point(1360, 720);
            fireAngles[93] = new Point(1360, 720);
            fireAngles[94] = new Point(1280, 856);
            fireAngles[95] = new Point(1192, 976);
            fireAngles[96] = new Point(1088, 1088);
            fireAngles[97] = new Point(1088, 1088);
            fireAngles[98] = new Point(976, 1192);
            fireAngles[99] = new Point(856, 1280);
            fireAngles[100] = new Point(720, 1360);
            fireAngles[101] = new Point(720, 1360);
            fireAngles[102] = new Point(584, 1416);
            fireAngles[103] = new Point(440, 1472);
            fireAngles[104] = new Point(296, 1504);
            fireAngles[105] = new Point(296, 1504);
            fireAngles[106] = new Point(152, 1528);
            fireAngles[107] = new Point(-152, 1528);
            fireAngles[108] = new Point(-152, 1528);
            fireAngles[109] = new Point(-296, 1504);
            fireAngles[110] = new Point(-440, 1472);
            fireAngles[111] = new Point(-584, 1416);
            fireAngles[112] = new Point(-584, 1416);
            fireAngles[113] = new Point(-720, 1360);
            fireAngles[114] = new Point(-856, 1280);
            fireAngles[115] = new Point(-976, 1192);
            fireAngles[116] = new Point(-976, 1192);
            fireAngles[117] = new Point(-1088, 1088);
            fireAngles[118] = new Point(-1192, 976);
            fireAngles[119] = new Point(-1280, 856);
            fireAngles[120] = new Point(-1280, 856);
            fireAngles[121] = new Point(-1360, 720);
            fireAngles[122] = new Point(-1416, 584);
            fireAngles[123] = new Point(-1472, 440);
            fireAngles[124] = new Point(-1472, 440);
            fireAngles[125] = new Point(-1504, 296);
            fireAngles[126] = new Point(-1528, 152);
            fireAngles[127] = new Point(-1536, 0);
            fireAngles[128] = new Point(-1536, 0);
            fireAngles[129] = new Point(-1536, 0);
            fireAngles[130] = new Point(-1528, -152);
            fireAngles[131] = new Point(-1504, -296);
            fireAngles[132] = new Point(-1472, -440);
            fireAngles[133] = new Point(-1472, -440);
            fireAngles[134] = new Point(-1416, -584);
            fireAngles[135] = new Point(-1360, -720);
            fireAngles[136] = new Point(-1280, -856);
            fireAngles[137] = new Point(-1280, -856);
            fireAngles[138] = new Point(-1192, -976);
            fireAngles[139] = new Point(-1088, -1088);
            fireAngles[140] = new Point(-976, -1192);
            fireAngles[141] = new Point(-976, -1192);
            fireAngles[142] = new Point(-856, -1280);
            fireAngles[143] = new Point(-720, -1360);
            fireAngles[144] = new Point(-584, -1416);
            fireAngles[145] = new Point(-584, -1416);
            fireAngles[146] = new Point(-440, -1472);
            fireAngles[147] = new Point(-296, -1504);
            fireAngles[148] = new Point(-152, -1528);
            fireAngles[149] = new Point(-152, -1528);
            fireAngles[150] = new Point(152, -1528);
            fireAngles[151] = new Point(296, -1504);
            fireAngles[152] = new Point(296, -1504);
            fireAngles[153] = new Point(440, -1472);
            fireAngles[154] = new Point(584, -1416);
            fireAngles[155] = new Point(720, -1360);
            fireAngles[156] = new Point(720, -1360);
            fireAngles[157] = new Point(856, -1280);
            fireAngles[158] = new Point(976, -1192);
            fireAngles[159] = new Point(1088, -1088);
            fireAngles[160] = new Point(1088, -1088);
            fireAngles[161] = new Point(1192, -976);
            fireAngles[162] = new Point(1280, -856);
            fireAngles[163] = new Point(1360, -720);
            fireAngles[164] = new Point(1360, -720);
            fireAngles[165] = new Point(1416, -584);
            fireAngles[166] = new Point(1472, -440);
            fireAngles[167] = new Point(1504, -296);
            fireAngles[168] = new Point(1504, -296);
            fireAngles[169] = new Point(1528, -152);
            fireAngles[170] = new Point(1536, 0);
            fireAngles[171] = new Point(1536, 0);
            fireAngles[172] = new Point(1528, 152);
            fireAngles[173] = new Point(1528, 152);
            fireAngles[174] = new Point(1504, 296);
            fireAngles[175] = new Point(1472, 440);
            fireAngles[176] = new Point(1416, 584);
            fireAngles[177] = new Point(1416, 584);
            fireAngles[178] = new Point(1360, 720);
            fireAngles[179] = new Point(1280, 856);
            fireAngles[180] = new Point(1192, 976);
            fireAngles[181] = new Point(1192, 976);
            fireAngles[182] = new Point(1088, 1088);
            fireAngles[183] = new Point(976, 1192);
            fireAngles[184] = new Point(856, 1280);
            fireAngles[185] = new Point(856, 1280);
            fireAngles[186] = new Point(720, 1360);
            fireAngles[187] = new Point(584, 1416);
            fireAngles[188] = new Point(440, 1472);
            fireAngles[189] = new Point(440, 1472);
            fireAngles[190] = new Point(296, 1504);
            fireAngles[191] = new Point(152, 1528);
            fireAngles[192] = new Point(0, 1536);
            fireAngles[193] = new Point(-152, 1528);
            fireAngles[194] = new Point(-296, 1504);
            fireAngles[195] = new Point(-440, 1472);
            fireAngles[196] = new Point(-440, 1472);
            fireAngles[197] = new Point(-584, 1416);
            fireAngles[198] = new Point(-720, 1360);
            fireAngles[199] = new Point(-856, 1280);
            fireAngles[200] = new Point(-856, 1280);
            fireAngles[201] = new Point(-976, 1192);
            fireAngles[202] = new Point(-1088, 1088);
            fireAngles[203] = new Point(-1192, 976);
            fireAngles[204] = new Point(-1192, 976);
            fireAngles[205] = new Point(-1280, 856);
            fireAngles[206] = new Point(-1360, 720);
            fireAngles[207] = new Point(-1416, 584);
            fireAngles[208] = new Point(-1416, 584);
            fireAngles[209] = new Point(-1472, 440);
            fireAngles[210] = new Point(-1504, 296);
            fireAngles[211] = new Point(-1528, 152);
            fireAngles[212] = new Point(-1528, 152);
            fireAngles[213] = new Point(-1536, 0);
            fireAngles[214] = new Point(-1536, 0);
            fireAngles[215] = new Point(-1528, -152);
            fireAngles[216] = new Point(-1504, -296);
            fireAngles[217] = new Point(-1504, -296);
            fireAngles[218] = new Point(-1472, -440);
            fireAngles[219] = new Point(-1416, -584);
            fireAngles[220] = new Point(-1360, -720);
            fireAngles[221] = new Point(-1360, -720);
            fireAngles[222] = new Point(-1280, -856);
            fireAngles[223] = new Point(-1192, -976);
            fireAngles[224] = new Point(-1088, -1088);
            fireAngles[225] = new Point(-1088, -1088);
            fireAngles[226] = new Point(-976, -1192);
            fireAngles[227] = new Point(-856, -1280);
            fireAngles[228] = new Point(-720, -1360);
            fireAngles[229] = new Point(-720, -1360);
            fireAngles[230] = new Point(-584, -1416);
            fireAngles[231] = new Point(-440, -1472);
            fireAngles[232] = new Point(-296, -1504);
            fireAngles[233] = new Point(-296, -1504);
            fireAngles[234] = new Point(-152, -1528);
            fireAngles[235] = new Point(152, -1528);
            fireAngles[236] = new Point(152, -1528);
            fireAngles[237] = new Point(296, -1504);
            fireAngles[238] = new Point(440, -1472);
            fireAngles[239] = new Point(584, -1416);
            fireAngles[240] = new Point(584, -1416);
            fireAngles[241] = new Point(720, -1360);
            fireAngles[242] = new Point(856, -1280);
            fireAngles[243] = new Point(976, -1192);
            fireAngles[244] = new Point(976, -1192);
            fireAngles[245] = new Point(1088, -1088);
            fireAngles[246] = new Point(1192, -976);
            fireAngles[247] = new Point(1280, -856);
            fireAngles[248] = new Point(1280, -856);
            fireAngles[249] = new Point(1360, -720);
            fireAngles[250] = new Point(1416, -584);
            fireAngles[251] = new Point(1472, -440);
            fireAngles[252] = new Point(1472, -440);
            fireAngles[253] = new Point(1504, -296);
            fireAngles[254] = new Point(1528, -152);
            fireAngles[255] = new Point(1536, 0);

            // prepare array for search function
            sortedAngles = new SortedList<double, int>();
            // 256 steps of this size span 1080 degrees, so the byte ring wraps the circle more
            // than once. For example, byte 85 gives 358.59375, which normalizes to -1.40625, and
            // byte 86 gives 362.8125, which normalizes to 2.8125.
            double degreesPerByte = 4.21875;
            for (int i = 0; i < 256; i++) {
                // The step is exactly representable in binary, so i times the step is exact. No
                // two bytes produce the same normalized angle, and SortedList.Add would throw on a
                // duplicate key.
                double angle = MathUtils.NormalizeAngle(i * degreesPerByte);
                angles[i] = angle;
                // The key is the angle and the value is the byte, so GetBestAngle walks the bytes
                // in ascending angle order instead of byte order.
                sortedAngles.Add(angle, i);
            }
        }

        /// <summary>
        /// Searches the nearest asteroid.
        /// </summary>
        /// <param name="asteroids">List of asteroids.</param>
        /// <returns></returns>
        public static Vector SearchNearestAsteroid(IList<Asteroid> asteroids) {
            // Stays null when the list is empty, and that null is what the caller gets back.
            Vector nearest = null;
            foreach (Asteroid a in asteroids) {
                Vector v = Vector.CreateCartesian(a.X, a.Y);
                // Compares the rounded Length values from Vector, and the strict comparison keeps
                // the earlier asteroid on a tie. The result is the asteroid's position as a vector
                // from the origin.
                if (nearest == null || nearest.Length > v.Length) {
                    nearest = v;
                }
            }

            return nearest;
        }

        /// <summary>
        /// Converts the angle given as byte value to an angle in degree.
        /// </summary>
        /// <param name="index">The byte value.</param>
        /// <returns></returns>
        public static double ByteToAngle(int index) {
            // Any index outside 0..255 throws IndexOutOfRangeException, so -1 from AngleSync or
            // Resync must be checked before calling this.
            return angles[index];
        }

        /// <summary>
        /// Returns the fire angle by index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        private static Point GetFireAngle(int index) {
            return fireAngles[index];
        }

        /// <summary>
        /// Synchronizes the actual angle with a set of field coordinates.
        /// </summary>
        /// <param name="points">The points.</param>
        /// <returns></returns>
        public static int AngleSync(Point[] points) {
            // A null array throws here.
            int span = points.Length;

            // Tries every table position as the start of the observed run. Because the table has
            // repeated entries, a short run can fit more than one start, and the lowest start
            // wins.
            for (int start = 0; start < 256; start++) {
                int result = 0;
                bool found = true;
                // Stops at the first mismatch. found stays true only if all span points matched
                // consecutive entries, wrapping past 255 to 0.
                while (result < span && found) {
                    found = fireAngles[(start + result) % 256].Equals(points[result]);
                    result++;
                }

                if (found) {
                    // Returns the byte of the last point in the run. For example, a 3-point run
                    // matching from start 250 gives 252, and a run matching from 255 gives
                    // (255+2)%256 = 1. An empty array matches at once with start 0 and yields
                    // (0-1)%256, which is -1 in C#.
                    return (start + span - 1) % 256;
                }
            }

            // (sync failed)
            return -1;
        }

        /// <summary>
        /// Determines whether the specified actual angle is out of sync.
        /// </summary>
        /// <param name="winkelByte">The actual angle byte.</param>
        /// <param name="v">The coordinate.</param>
        /// <returns></returns>
        public static bool IsOutOfSync(int winkelByte, Point v) {
            // -1 is the failure value of AngleSync and Resync, so an unsynced byte always counts
            // as out of sync.
            if (winkelByte == -1) return true;
            // Indexes the table directly, so values other than -1 must lie in 0..255.
            Point gameAngle = GetFireAngle(winkelByte);
            return !gameAngle.Equals(v);
        }

        /// <summary>
        /// Resynchronizes the specified angle byte.
        /// </summary>
        /// <remarks>
        /// Resyncing is used when the actual angle is out of sync, so the angle byte must be corrected. 
        /// Resyncing works only up to two angles in each direction.
        /// </remarks>
        /// <param name="winkelByte">The angle byte.</param>
        /// <param name="pt">The coordinate of the new angle.</param>
        /// <returns></returns>
        public static int Resync(int winkelByte, Point pt) {
            // Tries the neighbours in the order +1, -1, +2, -2 and returns the first whose entry
            // equals pt. The current byte itself is never tried.
            for (int i = 1; i < 3; i++) {
                if (fireAngles[(winkelByte + i) % 256].Equals(pt)) {
                    return (winkelByte + i) % 256;
                }
                // Adding 256 before the modulo keeps the index non-negative. For byte 0 and i = 1,
                // it gives 255 instead of -1.
                if (fireAngles[(winkelByte - i + 256) % 256 ].Equals(pt)) {
                    return (winkelByte - i + 256) % 256;
                }
            }

            // resync failed
            return -1;
        }

        /// <summary>
        /// Compares the two angle bytes according the wrap around.
        /// </summary>
        /// <param name="a">The first angle.</param>
        /// <param name="b">The second angle.</param>
        /// <returns></returns>
        public static int AngleByteDelta(int a, int b) {
            // Works on the ring of 256 bytes, so the result is the shorter way round.
            int differenz = Math.Abs(a - b);
            // For example, a = 250 and b = 3 give a difference of 247, and |247-256| = 9, so the
            // result is 9. For inputs in 0..255, the result is at most 128.
            return Math.Min(differenz, Math.Abs(differenz - 256));
        }

        /// <summary>
        /// Gets the best angle (byte value) to hit a spaceObject.
        /// </summary>
        /// <param name="target">The target vector.</param>
        /// <param name="spaceObject">The space object.</param>
        /// <returns></returns>
        public static int[] GetBestAngle(Vector target, SpaceObject spaceObject) {
            // Keeps the bytes whose direction lies within the object's hit angle of the target,
            // sorts them by the truncated degree difference, and returns up to three. The result
            // is empty when none hit. LINQ's orderby is stable, so equal differences keep
            // ascending angle order.
            return (from kvp in sortedAngles
                    where IsHitTest(target, kvp.Value, spaceObject)
                    orderby GetDelta(target, kvp.Key)
                    select kvp.Value)
                    .Take(3)
                        .ToArray();
        }

        /// <summary>
        /// Gets the delta between the target angle and the key angle.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="key">The key.</param>
        /// <returns></returns>
        private static int GetDelta(Vector target, double key) {
            // quick and dirty solution
            return (int)Math.Abs(MathUtils.AngleDelta(MathUtils.NormalizeAngle(target.Angle), MathUtils.NormalizeAngle(key)));
        }

        /// <summary>
        /// Gets the nearest angle from destinations of a given source.
        /// </summary>
        /// <param name="source">The source angle.</param>
        /// <param name="destinations">The destination angle.</param>
        /// <returns></returns>
        public static int GetNearestAngle(int source, int[] destinations) {
            // Stays -1 when destinations is empty, for example when GetBestAngle found no hitting
            // byte.
            int nearestAngle = -1;
            // Starts above the largest possible AngleByteDelta of 128, so the first destination is
            // always taken.
            int delta = 256;
            foreach (int destination in destinations) {
                int actualDelta = AngleByteDelta(source, destination);
                // The strict comparison means that on a tie, the earlier destination in the array
                // wins.
                if (actualDelta < delta) {
                    nearestAngle = destination;
                    delta = actualDelta;
                }
            }

            // For example, source 10 with destinations {250, 14, 6} gives deltas 16, 4 and 4, so
            // the result is 14.
            return nearestAngle;
        }


        /// <summary>
        /// Determines whether the specified space object is dangerous.
        /// </summary>
        /// <param name="spaceObject">The space object.</param>
        /// <param name="ship">The ship.</param>
        /// <returns>
        ///   <c>true</c> if the specified space object is dangerous; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsDangerous(SpaceObject spaceObject, Ship ship) {
            // Uses the position one step ahead, measured from the origin, rather than the current
            // position.
            Vector nextpos = spaceObject.NextPosition;
            Vector dir = spaceObject.Velocity;
            // Combines both radii and truncates to whole degrees. At distance 100 with radii
            // summing to 40, atan(0.4) is about 21.8 degrees, so the hit angle is 21. At distance
            // 0, the division gives infinity and the hit angle becomes 90.
            double hitAngle = MathUtils.GetHitAngle(nextpos, ship.GetRadius(), spaceObject.GetRadius());

            // The direction from the origin out to the object.
            double shipangle = MathUtils.NormalizeAngle(nextpos.Angle);
            // The reversed velocity points the way the object came from. If the object moves
            // straight at the origin, this equals shipangle.
            double reverseDir = MathUtils.NormalizeAngle(dir.Angle - 180);
            double delta = MathUtils.AngleDelta(reverseDir, shipangle);
            // For example, an object at (100, 0) moving (-5, 0) has a velocity angle of 180, so
            // the reverse is 0. With shipangle 0, the delta is 0, so it is dangerous. Velocity
            // length is rounded, so a velocity under 0.5 counts as not moving and is never
            // dangerous.
            if (Math.Abs(delta) <= hitAngle && dir.Length > 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the target vector to calculate the best fire angle.
        /// </summary>
        /// <param name="spaceObject">The target space object.</param>
        /// <returns></returns>
        public static Vector GetTarget(SpaceObject spaceObject) {
            // Starts from the object's position one step ahead, the same point the intercept is
            // solved from.
            double tx = spaceObject.X + spaceObject.Dx;
            double ty = spaceObject.Y + spaceObject.Dy;
            Vector target = Vector.CreateCartesian(tx, ty);
            // The object's own velocity, the moving term of the intercept.
            Vector velocity = Vector.CreateCartesian(spaceObject.Dx, spaceObject.Dy);
            // Ratio of shot speed to object speed, with 8 as the shot speed. An object moving 4
            // per step gives 2. An object that doesn't move is hit where it is.
            double speedRatio = 8 / velocity.Length;
            // The zero check comes first because 8 divided by zero gives infinity here. A
            // stationary object is aimed at directly.
            Vector intercept = velocity.Length == 0 ? target : MathUtils.GetIntercept(target, velocity, speedRatio);
            // GetIntercept returns null when the shot can't reach the object, and that null is
            // passed on to the caller.
            if (intercept == null) return null;
            // The two loops move the point into [-WIDTH/2, WIDTH/2), so an intercept just past one
            // edge is aimed at across the wrap. For example, WIDTH/2 + 10 becomes -WIDTH/2 + 10.
            tx = intercept.X;
            while (tx < -Const.WIDTH / 2) tx += Const.WIDTH;
            while (tx >= Const.WIDTH / 2) tx -= Const.WIDTH;

            ty = intercept.Y;
            while (ty < -Const.HEIGHT / 2) ty += Const.HEIGHT;
            while (ty >= Const.HEIGHT / 2) ty -= Const.HEIGHT;


            // Both axes are wrapped the same way, so the returned vector's angle can be compared
            // directly with byte angles in IsHitTest.
            return Vector.CreateCartesian(tx, ty);
        }

        /// <summary>
        /// Determines whether the given angle hits the target.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="dest">The destination.</param>
        /// <param name="spaceObject">The space object.</param>
        /// <returns></returns>
        public static bool IsHitTest(Vector target, int dest, SpaceObject spaceObject) {
            // ByteToAngle already returns a normalized angle, so normalizing again leaves it
            // unchanged.
            double destAngle = MathUtils.NormalizeAngle(ByteToAngle(dest));
            double targetAngle = MathUtils.NormalizeAngle(target.Angle);
            // The single-radius GetHitAngle: no ship radius is added here.
            double hitAngle = MathUtils.GetHitAngle(target, spaceObject.GetRadius());
            // The signed difference in -180..180. Only its size matters below.
            double delta = MathUtils.AngleDelta(targetAngle, destAngle);
            // Counts as a hit when the byte's direction is within the truncated hit angle. For a
            // target at distance 200 and radius 20, atan(0.1) is about 5.7 degrees, so bytes
            // within 5 degrees qualify.
            return Math.Abs(delta) <= hitAngle;
        }
    }
}
