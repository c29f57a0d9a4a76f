/*
 * Wraps a readable stream and removes line folding on the fly. A CR LF followed by one space or
 * tab is dropped together with that whitespace byte, joining the folded lines, and every other
 * byte passes through unchanged. ReadByte drives a three-state machine over the wrapped stream,
 * and a queue holds bytes it has already consumed but must still emit after a CR. The stream is
 * read-only and forward-only, and disposing it disposes the wrapped stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MimeNex.Scheduling.ICalendar {

	internal class UnfoldingStream : Stream {
		private static readonly byte CarriageReturn;
		private static readonly byte LineFeed;
		private static readonly byte Tab;
		private static readonly byte Space;
		private Stream stream;
		private Queue<byte> queue;
		private State state;
		private enum State {
			ExpectCarriageReturn,
			ExpectLineFeed,
			ExpectSpace
		}

		static UnfoldingStream() {
			var bytes = Encoding.ASCII.GetBytes("\r\n\t ");
			CarriageReturn = bytes[0];
			LineFeed = bytes[1];
			Tab = bytes[2];
			Space = bytes[3];
		}

		public UnfoldingStream(Stream stream) {
			if (stream == null) {
				throw new ArgumentNullException("stream");
			}

			if (!stream.CanRead) {
				throw new ArgumentException("The stream must be readable.", "stream");
			}

			this.stream = stream;
			this.queue = new Queue<byte>();
			this.state = State.ExpectCarriageReturn;
		}

		public override bool CanRead {
			get { return true; }
		}

		public override bool CanSeek {
			get { return false; }
		}

		public override bool CanWrite {
			get { return false; }
		}

		public override long Length {
			get { throw new NotImplementedException(); }
		}

		public override long Position {
			get { throw new NotImplementedException(); }
			set { throw new NotImplementedException(); }
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				stream.Dispose();
			}

			base.Dispose(disposing);
		}

		public override int ReadByte() {
			int b = -1;

			// Loops until a byte can be returned, because a CR, or a CR LF, is held back until the
			// next byte shows whether it starts a fold. Example: A CR LF space space B yields A
			// space B, since only the first whitespace byte is removed.
			do {
				if (queue.Count > 0) {
					b = queue.Dequeue();
					break;
				}

				byte c;
				if (!ReadByte(out c)) {
					break;
				}

				switch (state) {
				case State.ExpectCarriageReturn:
					if (c != CarriageReturn) {
						b = c;
					}
					else {
						state = State.ExpectLineFeed;
					}
					break;

				case State.ExpectLineFeed:
					// A CR not followed by LF is emitted alone, and the byte read after it is
					// queued so it comes out on the next call.
					if (c != LineFeed) {
						b = CarriageReturn;
						this.queue.Enqueue(c);
						this.state = State.ExpectCarriageReturn;
					}
					else {
						this.state = State.ExpectSpace;
					}
					break;

				case State.ExpectSpace:
					// A CR LF followed by anything else is emitted as CR, with LF and that byte
					// queued. At end of input, a held CR or CR LF is not emitted.
					if (c != Tab && c != Space) {
						b = CarriageReturn;
						this.queue.Enqueue(LineFeed);
						this.queue.Enqueue(c);
					}
					state = State.ExpectCarriageReturn;
					break;
				}
			}
			while (b == -1);

			return b;
		}

		/// <summary>
		/// Fills the buffer byte by byte and returns how many bytes were written, which is 0 once
		/// the input is exhausted.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count) {
			var originalOffset = offset;
			var end = offset + count;
			while (offset != end) {
				var b = ReadByte();
				if (b == -1) {
					break;
				}
				buffer[offset++] = (byte)b;
			}
			return offset - originalOffset;
		}

		private bool ReadByte(out byte b) {
			var i = stream.ReadByte();
			if (i != -1) {
				b = (byte)i;
				return true;
			}
			else {
				b = 0;
				return false;
			}
		}

		public override long Seek(long offset, SeekOrigin origin) {
			throw new NotImplementedException();
		}

		public override void Write(byte[] buffer, int offset, int count) {
			throw new NotImplementedException();
		}

		public override void Flush() {
			throw new NotImplementedException();
		}

		public override void SetLength(long value) {
			throw new NotImplementedException();
		}
	}
}
