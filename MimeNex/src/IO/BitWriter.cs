using System;
using System.IO;

namespace MimeNex.IO {
    /// <summary>
    /// Represents a writer of bits.
    /// </summary>
    public sealed class BitWriter : IDisposable {
        private ulong bufferBits;
        private int bufferCount;
        private Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="MimeNex.IO.BitWriter"/> class.
        /// </summary>
        /// <param name="stream">Stream</param>
        public BitWriter(Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            if (stream.CanWrite == false) {
                throw new ArgumentException("The stream must be writable.", "stream");
            }
            this.stream = stream;
            bufferBits = 0;
            bufferCount = 0;
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose() {
            Flush();
            stream.Dispose();
        }

        /// <summary>
        /// Clears all buffers.
        /// </summary>
        public void Flush() {
            if (bufferCount == 0) {
                return;
            }
            var length = Math.Min((bufferCount + 8 - 1) / 8, 4);
            for (var i = 0; i < length; ++i) {
                // Only the upper 32 bits of the buffer are written. The last byte is padded with
                // zero bits on the right.
                stream.WriteByte((byte) (bufferBits >> (32 + (3 - i) * 8)));
            }
            // After a partial flush bufferCount drops to 0, so the padding zeros are discarded.
            // Later writes then start on a fresh byte.
            bufferBits <<= 32;
            // When more than 32 bits were pending, the remainder moves up and stays buffered for
            // later.
            bufferCount = Math.Max(bufferCount - 32, 0);
            stream.Flush();
        }

        /// <summary>
        /// Writes 1-bit - 8-bit word to the stream.
        /// </summary>
        /// <param name="b">Byte to write</param>
        /// <param name="count">Count of bits to write</param>
        public void WriteByte(byte b, int count) {
            if (count < 0 || count > 8) {
                throw new ArgumentOutOfRangeException("count");
            }
            // This takes the top count bits of b, mirroring BitReader.ReadByte; for b = 10100000
            // and count 3 the bits 101 are written.
            Write((uint) (b >> (8 - count)), count);
        }

        /// <summary>
        /// Writes 1-bit - 8 * bytes length bit word to the stream.
        /// </summary>
        /// <param name="bytes">Bytes to write</param>
        /// <param name="count">Count of bits to write</param>
        public void Write(byte[] bytes, int count) {
            if (bytes == null) {
                throw new ArgumentNullException("bytes");
            }
            if (count < 0 || count > bytes.Length * 8) {
                throw new ArgumentOutOfRangeException("count");
            }
            if (count == 0) {
                return;
            }
            // Every byte but the last contributes 8 bits. The last contributes the rest from its
            // high end.
            foreach (var b in bytes) {
                WriteByte(b, Math.Min(count, 8));
                count -= 8;
                if (count <= 0) {
                    break;
                }
            }
        }

        /// <summary>
        /// Writes 33-bit - 64-bit word to the stream.
        /// </summary>
        /// <param name="bits">Word to write</param>
        /// <param name="count">Count of bits to write</param>
        public void Write64(ulong bits, int count) {
            if (count < 0 || count > 64) {
                throw new ArgumentOutOfRangeException("count");
            }
            if (count > 32) {
                Write((uint) (bits >> 32), count - 32);
                count = 32;
            }
            Write((uint) bits, count);
        }

        /// <summary>
        /// Writes 1-bit - 32-bit word to the stream.
        /// </summary>
        /// <param name="bits">Word to write</param>
        /// <param name="count">Count of bits to write</param>
        public void Write(uint bits, int count) {
            if (count < 0 || count > 32) {
                throw new ArgumentOutOfRangeException("count");
            }
            if (count == 0) {
                return;
            }
            // Make sure the bits are cut in the 1 ~ 32 bits
            var mask = uint.MaxValue >> (32 - count);
            // This appends right after the pending bits. Since the buffer holds at most 32 before
            // this, a 32-bit write still fits in 64.
            bufferBits |= ((ulong) (bits & mask)) << (64 - bufferCount - count);
            bufferCount += count;
            // Flushing above 32 bits keeps room for the next write of up to 32 bits.
            if (bufferCount > 32) {
                Flush();
            }
        }
    }
}
