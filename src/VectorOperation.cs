/*
 * Decodes one vector instruction from a frame buffer and classifies it for the frame decoder. The
 * constructor reads a little-endian 16-bit word, takes the opcode from its top four bits, reads a
 * second word for LABS and VCTR, and builds operands for LABS, VCTR and SVEC; the caller keeps
 * constructing instructions until HALT. Most Is properties match the low twelve bits of the first
 * word, a subroutine address, against fixed values, while IsShot and IsShip check vector operands.
 * ToString gives one listing line for dump mode.
 */
using System.IO;

namespace tormedor.asteroids {
    internal class VectorOperation {

        private ushort word1;
        private ushort word2;

        private byte op;

        private Operands operands;

        public VectorOperation(BinaryReader reader) {
            word1 = reader.ReadUInt16();
            // The top four bits give 0 to 15, and OpCode reports every value from 0 to 9 as VCTR.
            op = (byte)(word1 >> 12);
            word2 = 0;

            // Only these two formats span two words; reading the wrong count would misalign every
            // later instruction in the stream.
            if (OpCode == OpCodes.LABS || OpCode == OpCodes.VCTR)
                word2 = reader.ReadUInt16();

            // Other opcodes keep default operands; JSRL and JMPL carry their target address in
            // word1.
            switch (OpCode) {
                case OpCodes.LABS:
                    operands = Operands.CreateLABS(word1, word2);
                    break;
                case OpCodes.VCTR:
                    operands = Operands.CreateVCTR(word1, word2);
                    break;
                case OpCodes.SVEC:
                    operands = Operands.CreateSVEC(word1);
                    break;
            }
        }

        /// <summary>
        /// One listing line: the raw word or words in hex, the mnemonic, the operands and an
        /// annotation, with padding in place of the missing second word.
        /// </summary>
        public override string ToString() {
            if (OpCode == OpCodes.LABS || OpCode == OpCodes.VCTR)
                return string.Format("{0:X4} {1:X4}  {2} {3,-10} {4}", word1, word2, Operator, OperandsToString, Comment);
            else
                return string.Format("{0:X4}       {1} {2,-10} {3}", word1, Operator, OperandsToString, Comment);
        }

        public Operands Operands { get { return operands; } }

        /// <summary>
        /// Nibbles 0 to 9 all give VCTR; 10 to 15 map directly onto the named values.
        /// </summary>
        public OpCodes OpCode { get { return op > 9 ? (OpCodes)op : OpCodes.VCTR; } }

        private string Operator {
            get {
                switch (OpCode) {
                    case OpCodes.VCTR: return "VCTR";
                    case OpCodes.LABS: return "LABS";
                    case OpCodes.HALT: return "HALT";
                    case OpCodes.JSRL: return "JSRL";
                    case OpCodes.RTSL: return "RTSL";
                    case OpCodes.JMPL: return "JMPL";
                    case OpCodes.SVEC: return "SVEC";
                    default: return "????";
                }
            }
        }

        /// <summary>
        /// Jump targets print as the low twelve bits in three hex digits, so word1 0xC123 prints as
        /// $123.
        /// </summary>
        private string OperandsToString {
            get {
                if (OpCode == OpCodes.LABS)
                    return string.Format("({0}, {1}), s{2}", operands.Dx, operands.Dy, operands.Vz);
                else if (OpCode == OpCodes.SVEC || OpCode == OpCodes.VCTR)
                    return string.Format("({0}, {1}), s{2}, z{3}", operands.Dx, operands.Dy, operands.Sf, operands.Vz);
                else if (OpCode == OpCodes.JMPL || OpCode == OpCodes.JSRL)
                    return string.Format("${0:X3}", word1 & 0xFFF);
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Maps a 12-bit subroutine address to a character, and any address not listed to '?'.
        /// </summary>
        public char ToChar(ushort addr) {
            switch (addr) {
                case 2680: return 'A';
                case 2688: return 'B';
                case 2701: return 'C';
                case 2707: return 'D';
                case 2715: return 'E';
                case 2730: return 'G';
                case 2739: return 'H';
                case 2746: return 'I';
                case 2765: return 'L';
                case 2776: return 'N';
                case 2787: return 'P';
                case 2759: return 'K';
                case 2803: return 'R';
                case 2811: return 'S';
                case 2818: return 'T';
                case 2824: return 'U';
                case 2835: return 'W';
                case 2847: return 'Y';
                case 2854: return 'Z';
                case 2860: return ' ';
                case 2781: return '0';
                case 2862: return '1';
                case 2866: return '2';
                case 2874: return '3';
                case 2881: return '4';
                case 2888: return '5';
                case 2895: return '6';
                case 2902: return '7';
                case 2907: return '8';
                case 2915: return '9';
                default: return '?';
            }
        }

        /// <summary>
        /// True for the addresses ToChar maps to '0' and to a space, and for the whole range from
        /// its '1' address to its '9' address, so the collected score text can hold spaces.
        /// </summary>
        public bool IsDigit {
            get {
                ushort addr = (ushort)(word1 & 0xFFF);

                return (addr == 2781 || addr == 2860 || (addr >= 2862 && addr <= 2915));
            }
        }

        /// <summary>
        /// Covers the range from ToChar's 'A' address to its 'Z' address, which also contains the
        /// '0' address.
        /// </summary>
        public bool IsCharacter {
            get {
                ushort addr = (ushort)(word1 & 0xFFF);
                return (addr >= 2680 && addr <= 2854);
            }
        }

        public char Digit {
            get { return ToChar((ushort)(word1 & 0xFFF)); }
        }

        public bool IsLive {
            get {
                ushort addr = (ushort)(word1 & 0xFFF);
                return addr == 2669;
            }
        }

        public bool IsUfo {
            get {
                ushort addr = (ushort)(word1 & 0xFFF);
                return addr == 2345;
            }
        }

        public bool IsCopyright {
            get {
                ushort addr = (ushort)(word1 & 0xFFF);
                return addr == 2130;
            }
        }

        public bool IsAsteroid {
            get {
                ushort addr = (ushort)(word1 & 0xFFF);
                return addr == 2291 || addr == 2303 || addr == 2317 || addr == 2330;
            }
        }

        /// <summary>
        /// Looks only at the operands, so the caller uses it only on VCTR: a zero offset with Vz
        /// 15.
        /// </summary>
        public bool IsShot {
            get {
                return operands.Dx == 0 && operands.Dy == 0 && operands.Vz == 15;
            }
        }

        /// <summary>
        /// Tests the raw nibble 6 rather than OpCode, which reports every nibble below 10 as VCTR;
        /// both offsets must be non-zero and Vz must be 12.
        /// </summary>
        public bool IsShip {
            get {
                return op == 6 && operands.Vz == 12 && operands.Dx != 0 && operands.Dy != 0;
            }
        }

        /// <summary>
        /// The four asteroid addresses give types 1 to 4, in the order IsAsteroid lists them, and
        /// any other address gives 0.
        /// </summary>
        public int AsteroidType {
            get {
                ushort addr = (ushort)(word1 & 0xFFF);
                if (addr == 2291) return 1;
                else if (addr == 2303) return 2;
                else if (addr == 2317) return 3;
                else if (addr == 2330) return 4;
                else return 0;
            }
        }

        /// <summary>
        /// Annotation for the dump listing: JSRL targets get an object label or their ToChar
        /// character, the space address gets none, and other opcodes get none.
        /// </summary>
        private string Comment {
            get {
                if (OpCode == OpCodes.LABS || OpCode == OpCodes.JMPL)
                    return string.Empty;
                if (OpCode == OpCodes.JSRL) {
                    ushort addr = (ushort)(word1 & 0xFFF);
                    switch (addr) {
                        case 2291: return "; Metorid Typ 1";
                        case 2303: return "; Metorid Typ 2";
                        case 2317: return "; Metorid Typ 3";
                        case 2330: return "; Metorid Typ 4";
                        case 2345: return "; UFO";
                        case 2669: return "; Schiff";
                        case 2130: return "; Copyright";
                        case 2860: return string.Empty;
                        case 2176:
                        case 2198:
                        case 2229:
                        case 2256: return "; Explosion";
                        default: return "; " + ToChar(addr);
                    }
                }
                return string.Empty;
            }
        }
    }
}
