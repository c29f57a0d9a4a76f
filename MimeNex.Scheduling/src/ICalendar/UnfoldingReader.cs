/*
 * Wraps a text reader and joins folded lines: a line break followed by one space or tab is dropped
 * together with that character, so the continuation reads as part of the previous line. Every
 * other CRLF or bare LF comes out as CRLF. Read runs a small state machine over the inner reader's
 * characters. Characters read ahead but not yet returned wait in a queue that is drained before
 * any more input is read.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MimeNex.Scheduling.ICalendar
{
    internal class UnfoldingReader : TextReader
    {
        public UnfoldingReader(TextReader textReader)
        {
            if (textReader == null)
                throw new ArgumentNullException("textReader");
            this.textReader = textReader;

            queue = new Queue<char>();
        }

        private TextReader textReader;
        /// <summary>
        /// Holds at most two look-ahead characters, since items are only enqueued once it is empty:
        /// after a line break that is not a fold, the LF and the character that follows.
        /// </summary>
        private Queue<char> queue;
        private State state;

        const char CarriageReturn = '\r';
        const char LineFeed = '\n';
        const char Tab = '\t';
        const char Space = ' ';

        /// <summary>
        /// The wrapper owns the inner reader and disposes it with itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                textReader.Dispose();
            base.Dispose(disposing);
        }

        public override int Read()
        {
            int value = -1;
            do
            {
                if (queue.Count > 0)
                {
                    value = queue.Dequeue();
                    break;
                }

                char c;
                // At end of input, a pending CR is returned alone and a pending line break is
                // completed as CRLF; the state is reset, so the next call returns -1.
                if (!ReadChar(out c))
                {
                    if (state == State.ExpectLineFeed)
                        value = CarriageReturn;
                    else if (state == State.ExpectSpace)
                    {
                        value = CarriageReturn;
                        queue.Enqueue(LineFeed);
                    }
                    state = State.ExpectCarriageReturn;
                    break;
                }

                switch (state)
                {
                    case State.ExpectCarriageReturn:
                        if ((c != CarriageReturn) && (c != LineFeed))
                            value = c;
                        else
                            state = ((c == LineFeed) ? State.ExpectSpace : State.ExpectLineFeed);
                        break;

                    case State.ExpectLineFeed:
                        if (c != LineFeed)
                        {
                            // A CR without an LF is passed through, and the character after it is
                            // returned from the queue on the next call without further state
                            // handling.
                            value = CarriageReturn;
                            queue.Enqueue(c);
                            state = State.ExpectCarriageReturn;
                        }
                        else
                            state = State.ExpectSpace;
                        break;

                    case State.ExpectSpace:
                        switch (c)
                        {
                            // Fold: the line break and this single whitespace character are both
                            // dropped, and the loop continues with value still -1.
                            case Tab:
                                break;

                            case Space:
                                break;

                            default:
                                // Not a fold: the break is returned as CRLF, followed by the
                                // character that was read.
                                value = CarriageReturn;
                                queue.Enqueue(LineFeed);
                                queue.Enqueue(c);
                                break;
                        }
                        state = State.ExpectCarriageReturn;
                        break;
                }
            }
            while (value == -1);

            return value;
        }

        private bool ReadChar(out char c)
        {
            int i = textReader.Read();
            if (i != -1)
            {
                c = (char)i;
                return true;
            }
            c = '\0';
            return false;
        }

        private enum State
        {
            ExpectCarriageReturn,
            ExpectLineFeed,
            ExpectSpace
        }
    }
}
