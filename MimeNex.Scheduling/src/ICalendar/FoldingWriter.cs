using System;
using System.IO;
using System.Text;

namespace MimeNex.Scheduling.ICalendar
{
    /// <summary>
    /// Folds content lines, the writing counterpart of <see cref="UnfoldingReader"/>: a line that
    /// would grow beyond the limit is broken by CRLF followed by one space, which counts towards the
    /// next line. The length of a line is its UTF-8 octet count without the line break, and a
    /// character, a surrogate pair included, is never split.
    /// </summary>
    internal class FoldingWriter : TextWriter
    {
        public FoldingWriter(TextWriter textWriter, int maxBytesPerLine)
        {
            if (textWriter == null)
                throw new ArgumentNullException("textWriter");
            // One octet goes to the space of a continuation line and a character takes up to four.
            if (maxBytesPerLine < 5)
                throw new ArgumentOutOfRangeException("maxBytesPerLine");
            this.textWriter = textWriter;
            this.maxBytesPerLine = maxBytesPerLine;
        }

        private TextWriter textWriter;
        private int maxBytesPerLine;
        private int bytesInLine;
        /// <summary>
        /// A high surrogate held back until its low surrogate arrives, or '\0'.
        /// </summary>
        private char highSurrogate;

        const char CarriageReturn = '\r';
        const char LineFeed = '\n';
        const char Space = ' ';

        public override Encoding Encoding
        {
            get { return textWriter.Encoding; }
        }

        public override void Write(char value)
        {
            if (highSurrogate != '\0')
            {
                var high = highSurrogate;
                highSurrogate = '\0';
                if (char.IsLowSurrogate(value))
                {
                    Fold(4);
                    textWriter.Write(high);
                    textWriter.Write(value);
                    return;
                }

                // An unpaired surrogate is encoded as a replacement character of three octets.
                Fold(3);
                textWriter.Write(high);
            }

            if (value == CarriageReturn)
            {
                textWriter.Write(value);
            }
            else if (value == LineFeed)
            {
                textWriter.Write(value);
                bytesInLine = 0;
            }
            else if (char.IsHighSurrogate(value))
            {
                highSurrogate = value;
            }
            else
            {
                Fold(value < 0x80 ? 1 : value < 0x800 ? 2 : 3);
                textWriter.Write(value);
            }
        }

        public override void Flush()
        {
            textWriter.Flush();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // A high surrogate left at the end is written as it stands rather than lost.
                if (highSurrogate != '\0')
                {
                    Fold(3);
                    textWriter.Write(highSurrogate);
                    highSurrogate = '\0';
                }

                textWriter.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Breaks the line if a character of the given octet count does not fit into it any more,
        /// and counts the character.
        /// </summary>
        private void Fold(int bytes)
        {
            if (bytesInLine + bytes > maxBytesPerLine)
            {
                textWriter.Write(CarriageReturn);
                textWriter.Write(LineFeed);
                textWriter.Write(Space);
                bytesInLine = 1;
            }

            bytesInLine += bytes;
        }
    }
}
