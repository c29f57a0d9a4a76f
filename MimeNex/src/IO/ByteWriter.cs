using System;
using System.IO;
using System.Text;

namespace MimeNex.IO {
    /// <summary>
    /// Represents a writer of bytes.
    /// </summary>
    public sealed class ByteWriter : IDisposable {
        private Stream stream;

        /// <summary>
        /// Initializes a new instance of the <see cref="MimeNex.IO.ByteWriter"/> class.
        /// </summary>
        /// <param name="stream">Stream</param>
        public ByteWriter(Stream stream) {
            if (stream == null) {
                throw new ArgumentNullException("stream");
            }
            if (stream.CanWrite == false) {
                throw new ArgumentException("The stream must be writable.", "stream");
            }
            this.stream = stream;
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
            stream.Flush();
        }

        /// <summary>
        /// Writes 16-bit word to the stream.
        /// </summary>
        /// <param name="word">Two bytes to write</param>
        public void WriteWord(ushort word) {
            // High byte first, matching ByteReader.ReadWord.
            Write((byte) (word >> 8));
            Write((byte) word);
        }

        /// <summary>
        /// Writes 32-bit word to the stream.
        /// </summary>
        /// <param name="dword">Four bytes to write</param>
        public void WriteDWord(uint dword) {
            WriteWord((ushort) (dword >> 16));
            WriteWord((ushort) dword);
        }

        /// <summary>
        /// Writes 64-bit word to the stream.
        /// </summary>
        /// <param name="qword">Eight bytes to write</param>
        public void WriteQWord(ulong qword) {
            // High half first, so 0x0102030405060708 is written as the bytes 01 through 08.
            WriteDWord((uint) (qword >> 32));
            WriteDWord((uint) qword);
        }

        /// <summary>
        /// Writes a string to the stream.
        /// </summary>
        /// <param name="str">Text</param>
        /// <param name="encoding"><see cref="System.Text.Encoding"/> to use</param>
        public void Write(string str, Encoding encoding) {
            if (str == null) {
                throw new ArgumentNullException("str");
            }
            if (encoding == null) {
                throw new ArgumentNullException("encoding");
            }
            // No length or terminator is written, so a reader must already know the byte count.
            Write(encoding.GetBytes(str));
        }

        /// <summary>
        /// Writes bytes to the stream.
        /// </summary>
        /// <param name="bytes">Bytes to write</param>
        public void Write(byte[] bytes) {
            if (bytes == null) {
                throw new ArgumentNullException("bytes");
            }
            stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Writes a byte to the stream.
        /// </summary>
        /// <param name="b">Byte to write</param>
        public void Write(byte b) {
            stream.WriteByte(b);
        }
    }
}
