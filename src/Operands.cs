namespace tormedor.asteroids {
    /// <summary>
    /// Represents the operand for calculation of the space objects.
    /// </summary>
    public class Operands {
        /// <summary>
        /// Values decoded from vector-display instruction words; Create leaves all four at 0.
        /// </summary>
        private int dx;
        private int dy;
        private int sf;
        private int vz;

        private Operands(int dx, int dy, int sf, int vz) {
            this.dx = dx;
            this.dy = dy;
            this.sf = sf;
            this.vz = vz;
        }

        /// <summary>
        /// Gets the x delta value.
        /// </summary>
        /// <value>
        /// The x delta value.
        /// </value>
        public int Dx {
            get { return dx; }
        }

        /// <summary>
        /// Gets the y delta value.
        /// </summary>
        /// <value>
        /// The y delta value.
        /// </value>
        public int Dy {
            get { return dy; }
        }

        /// <summary>
        /// Gets the shift factor.
        /// </summary>
        /// <value>
        /// The shift factor.
        /// </value>
        public int Sf {
            get { return sf; }
        }

        /// <summary>
        /// Gets the time delay.
        /// </summary>
        /// <value>
        /// The time delay.
        /// </value>
        public int Vz {
            get { return vz; }
        }

        /// <summary>
        /// Creates this instance.
        /// </summary>
        /// <returns></returns>
        public static Operands Create() {
            return new Operands(0, 0, 0, 0);
        }

        /// <summary>
        /// Creates operands for a 16 bit integer vector.
        /// </summary>
        /// <param name="word1">The word1.</param>
        /// <param name="word2">The word2.</param>
        /// <returns></returns>
        public static Operands CreateLABS(ushort word1, ushort word2) {
            // Both coordinates are unsigned 10-bit values (0..1023) with no sign bit, and dx comes
            // from word2 while dy comes from word1. vz is the top four bits of word2, and sf stays
            // 0.
            return new Operands(word2 & 0x3FF, word1 & 0x3FF, 0, word2 >> 12);
        }

        /// <summary>
        /// Creates operands for a 16 bit short vector.
        /// </summary>
        /// <param name="word1">The word1.</param>
        /// <returns></returns>
        public static Operands CreateSVEC(ushort word1) {
            // Bits 8-9 stay in place, so the magnitude of dy is 0, 256, 512 or 768; bit 10 negates
            // it.
            short dy = (short)(word1 & 0x0300);
            if ((word1 & 0x400) != 0) dy = (short)-dy;
            // Bits 0-1 are shifted into the same 256-unit steps; bit 2 negates dx.
            short dx = (short)((word1 & 3) << 8);
            if ((word1 & 4) != 0) dx = (short)-dx;
            // Bit 3 becomes bit 1 and bit 11 becomes bit 0, and the +2 puts sf in 2..5. Example:
            // 0x0105 decodes to dx -256, dy 256, sf 2, vz 0.
            int sf = ((word1 & 0x08) >> 2) | ((word1 & 0x800) >> 11);
            sf = sf + 2;
            // Bits 4-7, giving 0..15.
            int vz = (word1 & 0xf0) >> 4;
            return new Operands(dx, dy, sf, vz);
        }

        /// <summary>
        /// Creates operands for a 16 bit vector.
        /// </summary>
        /// <param name="word1">The word1.</param>
        /// <param name="word2">The word2.</param>
        /// <returns></returns>
        public static Operands CreateVCTR(ushort word1, ushort word2) {
            // Each word carries a 10-bit magnitude with its sign in bit 10, plus a top four bits
            // that give sf (word1) or vz (word2). Example: 0x9405 and 0x1010 give dy -5, sf 9, dx
            // 16, vz 1.
            short dy = (short)(word1 & 0x3FF);
            if ((word1 & 0x400) != 0) dy = (short)-dy;

            short dx = (short)(word2 & 0x3FF);
            if ((word2 & 0x400) != 0) dx = (short)-dx;

            int sf = (word1 >> 12);
            int vz = (word2 >> 12);

            return new Operands(dx, dy, sf, vz);
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a score indicator.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is a score; otherwise, <c>false</c>.
        /// </value>
        public bool IsScore {
            get {
                // Exact match on dx, dy and vz; sf is not checked. CreateSVEC only yields
                // multiples of 256, so only operands from CreateLABS or CreateVCTR can match.
                return dx == 100 && dy==876 && vz==1;
            }
        }
    }
}
