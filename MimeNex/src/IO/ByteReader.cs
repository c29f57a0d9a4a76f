using System;
using System.IO;
using System.Text;

namespace MimeNex.IO {
    /// <summary>
    /// Represents a reader of bytes.
    /// </summary>
    public sealed class ByteReader : IDisposable {
        private Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="MimeNex.IO.ByteReader"/> class.
        /// </summary>
        /// <param name="stream">Stream</param>
        public ByteReader(Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            if (stream.CanRead == false) {
                throw new ArgumentException("The stream must be readable.", "stream");
            }
            this.stream = stream;
        }

        /// <summary>
        /// Dispose this instance.
        /// </summary>
        public void Dispose() {
            stream.Dispose();
        }

        /// <summary>
        /// Reads 16-bit word from the stream.
        /// </summary>
        /// <returns>Two bytes</returns>
        public ushort ReadWord() {
            // The operands are evaluated left to right, so the first byte read becomes the high
            // byte (big-endian).
            return (ushort) ((Read() << 8) | Read());
        }

        /// <summary>
        /// Reads 32-bit word from the stream.
        /// </summary>
        /// <returns>Four bytes</returns>
        public uint ReadDWord() {
            // This is big-endian as well; the bytes 01 02 03 04 give 0x01020304.
            return (uint) (ReadWord() << 16 | ReadWord());
        }

        /// <summary>
        /// Reads 64-bit word from the stream.
        /// </summary>
        /// <returns>Eight bytes</returns>
        public ulong ReadQWord() {
            return (ulong) ReadDWord() << 32 | ReadDWord();
        }

        /// <summary>
        /// Reads a designated length string from the stream.
        /// </summary>
        /// <param name="count">Count of bytes to read</param>
        /// <param name="encoding"><see cref="System.Text.Encoding"/> to use</param>
        /// <returns>String</returns>
        public string ReadString(int count, Encoding encoding) {
            if (count < 0) {
                throw new ArgumentOutOfRangeException("count");
            }
            if (encoding == null) {
                throw new ArgumentNullException("encoding");
            }
            // An encoding with a byte order mark does not strip it here, so the mark comes back as
            // a character.
            return encoding.GetString(ReadBytes(count), 0, count);
        }

        /// <summary>
        /// Reads a designated bytes from the stream.
        /// </summary>
        /// <param name="count">Count of bytes to read</param>
        /// <returns>Bytes</returns>
        public byte[] ReadBytes(int count) {
            if (count < 0) {
                throw new ArgumentOutOfRangeException("count");
            }
            var bytes = new byte[count];
            var offset = 0;
            while (count != 0) {
                // Stream.Read may return fewer bytes than asked, so this loops until count bytes
                // have arrived.
                var read = stream.Read(bytes, offset, count);
                // A stream that ends early throws, and the bytes read so far are lost.
                if (read == 0) {
                    throw new EndOfStreamException();
                }
                offset += read;
                count -= read;
            }
            return bytes;
        }

        /// <summary>
        /// Reads a byte from the stream.
        /// </summary>
        /// <returns>Byte</returns>
        public byte Read() {
            var read = stream.ReadByte();
            if (read == -1) {
                throw new EndOfStreamException();
            }
            return (byte) read;
        }
    }
}
