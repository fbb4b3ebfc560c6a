#region Using

using System;
using System.IO;

#endregion

namespace Seagull.Data.ClientBase
{
    /// <summary>
    /// Class for handling reading a stream one line at a time.
    /// </summary>
    public class LineReader
    {
        #region Fields

        private TextReader _reader;
        private bool _ungetLine;
        private readonly bool _trim;
        private long _lastCapturedPosition;
        private long _seekBase;
        private int _linesRead;
        private int _capturedLines;
        #endregion

        #region Public Properties

        /// <summary>
        /// The last returned line of output
        /// </summary>
        public string BufferedLine { get; private set; }

        /// <summary>
        /// Any error message, only applicable if <see cref="ErrorState"/> is true.
        /// </summary>
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Flag indicating whether there is an error or not.
        /// </summary>
        public bool ErrorState { get; private set; }

        /// <summary>
        /// Property saying the current reader is at EOF.
        /// </summary>
        public bool AtEOF { get; private set; }

        /// <summary>
        /// Property to return position of stream, if it is a StreamReader.
        /// </summary>
        public long Position
        {
            get
            {
                var streamReader = _reader as StreamReader;
                // Readers not backed by a stream, such as a StringReader, report position 0.
                if (streamReader == null || streamReader.BaseStream == null)
                {
                    return 0;
                }
                // This is the raw stream position, which can run ahead of the lines returned
                // because StreamReader reads into a buffer.
                return streamReader.BaseStream.Position;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor with textual reader and trimming setting.
        /// </summary>
        /// <param name="reader">TextReader</param>
        /// <param name="trim">Determines whether whitespace at the
        /// front and end of each retrieved line is removed.</param>
        public LineReader(TextReader reader, bool trim)
        {
            _reader = reader;
            _trim = trim;
            _ungetLine = false;
            BufferedLine = "";
            ErrorMessage = "";
            ErrorState = false;
            AtEOF = false;
            var streamReader = reader as StreamReader;
            _seekBase = streamReader != null && streamReader.BaseStream != null && streamReader.BaseStream.CanSeek
                ? streamReader.BaseStream.Position
                : 0;
        }
        #endregion
        #region Methods
        
        /// <summary>
        /// Append the next line in input sequence to the current line in buffer.
        /// </summary>
        /// <returns>If valid line, returns true, else false.</returns>
        /// <exception cref="IOException"></exception>
        /// <exception cref="OutOfMemoryException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        public bool AppendNextLine()
        {
            var lastLine = BufferedLine;
            var result = GetLine();
            if (result)
            {
                // Joined lines are separated by a single carriage return.
                BufferedLine = lastLine + '\r' + BufferedLine;
            }
            else
            {
                // With no next line, the buffer keeps the old line.
                BufferedLine = lastLine;
            }
            // Set only when input is used up and the buffer is empty, so a final buffered line is
            // not EOF.
            AtEOF = _reader.Peek() < 0 && BufferedLine.Length == 0;
            return result;
        }

        /// <summary>
        /// Get the next available line, if any, into the "BufferedLine" holder.
        /// If this line has been "pushed back" with a call to <see cref="UnGetLine"/>,
        /// returns true with the old line.
        /// </summary>
        /// <returns>If valid line, returns true, else false.</returns>
        public bool GetLine()
        {
            bool result;
            try
            {
                if (_ungetLine)
                {
                    _ungetLine = false;
                    // A pushed-back line counts as valid even if empty, and the buffer stays as it
                    // is.
                    result = true;
                }
                else
                {
                    BufferedLine = "";
                    // Blank lines, and with trim lines of only whitespace, are skipped until a
                    // line with text or the end.
                    while (BufferedLine.Length == 0 && _reader.Peek() != -1)
                    {
                        _linesRead++;
                        if (_trim)
                        {
                            BufferedLine = _reader.ReadLine().Trim();
                        }
                        else
                        {
                            BufferedLine = _reader.ReadLine();
                        }
                    }
                    result = BufferedLine.Length != 0;
                }
                // AtEOF turns true only after a read that found nothing.
                AtEOF = _reader.Peek() < 0 && BufferedLine.Length == 0;
                return result;
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                ErrorState = true;
                // The reader is dropped after any error, so later calls on this instance throw
                // NullReferenceException.
                _reader.Dispose();
                _reader = null;
                return false;
            }
        }

        /// <summary>
        /// Causes the next <see cref="GetLine"/> operation to return the
        /// buffered line once more instead of loading the buffer.
        /// </summary>
        public void UnGetLine()
        {
            // Only one line can be pushed back; calling this twice still replays the same line
            // once.
            _ungetLine = true;
        }

        /// <summary>
        /// Close the underlying reader.
        /// </summary>
        public void Close()
        {
            _reader.Close();
        }

        /// <summary>
        /// Dispose the underlying reader.
        /// </summary>
        public void Dispose()
        {
            _reader.Dispose();
        }
        
        /// <summary>
        /// Records the current position for a later
        /// <see cref="ReturnToLastCapturedPosition"/> operation.
        /// </summary>
        public void CaptureCurrentPosition()
        {
            // The position is kept as the last seek point plus the number of lines read since it,
            // because the raw stream position runs ahead of buffered lines.
            _lastCapturedPosition = _seekBase;
            _capturedLines = _linesRead;
        }

        /// <summary>
        /// Seek to last capture point, if any.
        /// </summary>
        /// <returns>true for success</returns>
        public bool ReturnToLastCapturedPosition()
        {
            var streamReader = _reader as StreamReader;
            if (streamReader == null || streamReader.BaseStream == null || !streamReader.BaseStream.CanSeek)
            {
                return true;
            }
            if (!Seek(_lastCapturedPosition))
            {
                return false;
            }
            try
            {
                while (_linesRead < _capturedLines && _reader.ReadLine() != null)
                {
                    _linesRead++;
                }
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                ErrorState = true;
                _reader.Dispose();
                _reader = null;
                return false;
            }
            return true;
        }
        
        /// <summary>
        /// Wrapper for underlying <see cref="TextReader.Peek()"/> operation.
        /// </summary>
        /// <returns>Next character available of -1 when no buffer available.</returns>
        /// <exception cref="IOException">The text reader is disposed.</exception>
        /// <exception cref="OutOfMemoryException"></exception>
        /// <exception cref="ObjectDisposedException">The text reader is closed.</exception>
        public int Peek()
        {
            return _reader.Peek();
        }

        /// <summary>
        /// Seek to the specified offset, if any.  Readers that cannot seek
        /// are left as they are and report success.
        /// </summary>
        /// <param name="offset">Offset to seek.</param>
        /// <param name="origin">Origin from which previous op based, such as an <see cref="CaptureCurrentPosition"/> op.</param>
        /// <returns>true for success.</returns>
        public bool Seek(long offset, SeekOrigin origin = SeekOrigin.Begin)
        {
            
            var streamReader = _reader as StreamReader;
            // Readers that cannot seek report success even though the position does not change.
            if (streamReader == null || streamReader.BaseStream == null || !streamReader.BaseStream.CanSeek)
            {
                return true;
            }
            try
            {
                streamReader.BaseStream.Seek(offset, origin);
                _seekBase = streamReader.BaseStream.Position;
                _linesRead = 0;
                // The reader's buffer is discarded so the next read starts at the new stream
                // position, not from stale text.
                streamReader.DiscardBufferedData();
            }
            catch (Exception e)
            {
                ErrorMessage = e.Message;
                ErrorState = true;
                // A failed seek drops the reader, as GetLine does on error.
                _reader.Dispose();
                _reader = null;
                return false;
            }
            return true;
        }
        #endregion
    }
}
