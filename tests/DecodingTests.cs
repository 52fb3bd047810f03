using Xunit;

namespace tormedor.asteroids.tests {
    public class DecodingTests {
        [Fact]
        public void Instructions_decode_their_operands_and_consume_their_words() {
            // Vctr(9, 16, -5, 1) writes 0x9405 then 0x1010: a negative component sets bit 0x400
            // beside its magnitude, and the opcode and brightness fill the top four bits.
            TestFrames words = new TestFrames().Labs(100, 876, 1).Vctr(9, 16, -5, 1).Jsrl(2130);
            // A raw word pushed after the builder's words; the test expects it to read as an SVEC
            // with the operands asserted below.
            words.Words.Add(0xF105);
            var reader = words.Reader();

            // The four operations share one reader, so each constructor must consume exactly its
            // own words for the next one to start at its opcode.
            VectorOperation labs = new VectorOperation(reader);
            Assert.Equal(OpCodes.LABS, labs.OpCode);
            // (100, 876) at scale 1 is where the host and Header draw the score; IsScore is
            // expected for this LABS and not for the VCTR.
            Assert.Equal((100, 876, 1), (labs.Operands.Dx, labs.Operands.Dy, labs.Operands.Vz));
            Assert.True(labs.Operands.IsScore);

            VectorOperation vctr = new VectorOperation(reader);
            Assert.Equal(OpCodes.VCTR, vctr.OpCode);
            Assert.Equal((16, -5, 9, 1), (vctr.Operands.Dx, vctr.Operands.Dy, vctr.Operands.Sf, vctr.Operands.Vz));
            Assert.False(vctr.Operands.IsScore);

            VectorOperation jsrl = new VectorOperation(reader);
            Assert.Equal(OpCodes.JSRL, jsrl.OpCode);
            Assert.True(jsrl.IsCopyright);

            VectorOperation svec = new VectorOperation(reader);
            Assert.Equal(OpCodes.SVEC, svec.OpCode);
            Assert.Equal((-256, 256, 2, 0), (svec.Operands.Dx, svec.Operands.Dy, svec.Operands.Sf, svec.Operands.Vz));
        }

        [Theory]
        [InlineData(2291, "asteroid 1")]
        [InlineData(2330, "asteroid 4")]
        [InlineData(2345, "saucer")]
        [InlineData(2781, "digit 0")]
        [InlineData(2860, "digit  ")]
        [InlineData(2915, "digit 9")]
        [InlineData(2669, "life")]
        [InlineData(2130, "copyright")]
        [InlineData(2176, "")]
        public void Jsrl_addresses_name_their_glyph(int address, string glyph) {
            // The glyph predicates are tried in this order and the first true one names the
            // address; 2176 is expected to match none.
            VectorOperation op = new VectorOperation(new TestFrames().Jsrl(address).Reader());
            string found = op.IsAsteroid ? "asteroid " + op.AsteroidType
                : op.IsUfo ? "saucer"
                : op.IsDigit ? "digit " + op.Digit
                : op.IsLive ? "life"
                : op.IsCopyright ? "copyright" : "";
            Assert.Equal(glyph, found);
            // IsAsteroid and a nonzero AsteroidType must agree for every address.
            Assert.Equal(op.IsAsteroid, op.AsteroidType != 0);
        }

        [Theory]
        [InlineData(7, 0, 0, 15, "shot")]
        [InlineData(7, 0, 1, 15, "")]
        [InlineData(6, 768, -384, 12, "ship")]
        [InlineData(6, 0, 384, 12, "")]
        [InlineData(5, 768, 384, 12, "")]
        [InlineData(6, 768, 384, 11, "")]
        public void Vectors_tell_shots_from_the_ship(int opcode, int dx, int dy, int brightness, string kind) {
            // The shot is a zero-length opcode-7 vector at brightness 15 and the ship an opcode-6
            // vector at brightness 12; each other row changes components, opcode or brightness and
            // must match neither.
            VectorOperation op = new VectorOperation(new TestFrames().Vctr(opcode, dx, dy, brightness).Reader());
            Assert.Equal(kind, op.IsShot ? "shot" : op.IsShip ? "ship" : "");
        }
    }
}
