namespace tormedor.asteroids {
    /// <summary>
    /// One datagram received from the host. A frame is 1026 bytes: 1024 bytes of vector RAM, the
    /// frame counter, then the ping byte of the request that the host echoes. A datagram under 100
    /// bytes is the host's text message that ends the session.
    /// </summary>
    internal class FramePacket {
        public FramePacket(byte[] buffer) {
            Buffer = buffer;
        }

        public byte[] Buffer { get; private set; }

        public byte Ping {
            get { return Buffer[1025]; }
        }
    }
}
