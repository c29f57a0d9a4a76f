using System;
using System.IO;

namespace MimeNex.IO {
    /// <summary>
    /// Represents a reader of bits.
    /// </summary>
    public sealed class BitReader : IDisposable {
        private Stream stream;
        /// <summary>
        /// Pending bits sit left-aligned (most significant first) in this 64-bit buffer, and
        /// bufferCount says how many are valid.
        /// </summary>
        private ulong bufferBits;
        private int bufferCount;

        /// <summary>
        /// Initializes a new instance of the <see cref="MimeNex.IO.BitReader"/> class.
        /// </summary>
        /// <param name="stream">Stream</param>
        public BitReader(Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            if (stream.CanRead == false) {
                throw new ArgumentException("The stream must be readable.", "stream");
            }
            this.stream = stream;
            bufferBits = 0UL;
            bufferCount = 0;
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose() {
            stream.Dispose();
        }

        /// <summary>
        /// Reads 1-bit - 8-bit word from the stream.
        /// </summary>
        /// <param name="count">Count of bits to read</param>
        /// <returns>Byte</returns>
        public byte ReadByte(int count) {
            if (count < 0 || count > 8) {
                throw new ArgumentOutOfRangeException("count");
            }
            // The bits are returned in the high end of the byte; reading 3 bits 101 gives
            // 10100000.
            return (byte) (Read(count) << (8 - count));
        }

        /// <summary>
        /// Reads 1-bit - 8 * bytes count bit word from the stream.
        /// </summary>
        /// <param name="count">Count of bits to read</param>
        /// <returns>Bytes</returns>
        public byte[] ReadBytes(int count) {
            if (count < 0) {
                throw new ArgumentOutOfRangeException("count");
            }
            if (count == 0) {
                return new byte[0];
            }
            // This rounds up to whole bytes; 10 bits need 2 bytes, the last holding 2 bits in its
            // top end.
            var length = (count + 8 - 1) / 8;
            var bytes = new byte[length];
            for (var i = 0; i < length; ++i) {
                bytes[i] = ReadByte(Math.Min(count, 8));
                count -= 8;
                if (count <= 0) {
                    break;
                }
            }
            return bytes;
        }

        /// <summary>
        /// Reads 33-bit - 64-bit word from the stream.
        /// </summary>
        /// <param name="count">Count of bits to read</param>
        /// <returns>Word</returns>
        public ulong Read64(int count) {
            if (count < 0 || count > 64) {
                throw new ArgumentOutOfRangeException("count");
            }
            var word = 0UL;
            if (count > 32) {
                // The high part is read first, so the stream order is most significant first.
                word = (ulong) Read(count - 32) << 32;
                count = 32;
            }
            word |= Read(count);
            return word;
        }

        /// <summary>
        /// Reads 1-bit - 32-bit word from the stream.
        /// </summary>
        /// <param name="count">Count of bits to read</param>
        /// <returns>Word</returns>
        public uint Read(int count) {
            if (count < 0 || count > 32) {
                throw new ArgumentOutOfRangeException("count");
            }
            if (count == 0) {
                return 0;
            }
            // At most 32 bits are requested and fewer than 8 can be left over, so the buffer never
            // holds more than 39 of its 64 bits.
            while (bufferCount < count) {
                var b = stream.ReadByte();
                if (b == -1) {
                    throw new EndOfStreamException();
                }
                // Each new byte goes just below the bits already buffered.
                bufferBits |= ((ulong) b) << (64 - bufferCount - 8);
                bufferCount += 8;
            }
            // This takes the top count bits. Disposing the reader discards any bits still in the
            // buffer.
            var bits = (uint) (bufferBits >> (64 - count));
            bufferBits <<= count;
            bufferCount -= count;
            return bits;
        }
    }
}
