namespace Seagull.Integrations.Integrations {
    using System;
    using System.Text;
    using System.Threading;
    using System.Xml.Serialization;

    /// <summary>
    /// Abstract base class for data stream events.
    /// </summary>
    [Serializable]
    public abstract class StreamDataEvent : ICloneable {
        /// <summary>
        /// Concrete data event will implement the ProcessData method and return true if the condition was met.
        /// </summary>
        /// <param name="bIsConnected">Whether the connection is active (true) or has been disconnected (false).</param>
        /// <returns>True if the condition was met; false otherwise.</returns>
        internal abstract bool ProcessData(bool bIsConnected);

        /// <summary>
        /// Gets or sets a thread synchronized buffer with data already ready for processing.
        /// </summary>
        [XmlIgnore]
        protected internal StringBuilder StringRead { get; protected set; }

        /// <summary>
        /// Gets or sets a thread synchronized buffer with data that gets appended as it arrives.
        /// </summary>
        [XmlIgnore]
        protected internal StringBuilder StringBuffer { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether the stream read condition
        /// has been met and the stream reading can proceed.
        /// </summary>
        [XmlIgnore]
        protected internal bool ConditionMet { get; protected set; }

        /// <summary>
        /// Gets or sets the received data bytes.
        /// </summary>
        [XmlIgnore]
        protected internal int ReceivedDataBytes { get; set; }

        /// <summary>
        /// Gets an autoreset event to be signalled when new data arrives.
        /// </summary>
        [XmlIgnore]
        public AutoResetEvent DataArrivedEvent { get; protected internal set; }

        /// <summary>
        /// Gets or sets the decoder object to use for Encoding conversions.
        /// </summary>
        [XmlIgnore]
        protected internal Decoder Decoder { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public StreamDataEvent() {
            this.StringRead = new StringBuilder();
            this.StringBuffer = new StringBuilder();
            this.DataArrivedEvent = new AutoResetEvent(false);
        }

        /// <summary>
        /// Internal call that indicates whether the read buffer contains unread data; used internally and not during user call-backs.
        /// </summary>
        /// <returns>True if there are unread data; false otherwise.</returns>
        internal bool HasMoreData() {
            // lockTaken ensures Monitor.Exit runs only if the lock was acquired, even if Enter is
            // interrupted.
            bool lockTaken = false;
            try {
                Monitor.Enter(this.StringBuffer, ref lockTaken);
                return (this.StringBuffer.Length > 0);
            }
            finally {
                if (lockTaken) {
                    Monitor.Exit(this.StringBuffer);
                }
            }
        }

        /// <summary>
        /// Creates a deep copy of this object.
        /// </summary>
        /// <returns>Returns a deep copy of this object.</returns>
        public virtual object Clone() {
            // MemberwiseClone shares everything; buffers and the event are replaced so the copy
            // neither shares data nor signals with the original.
            StreamDataEvent obj = (StreamDataEvent)this.MemberwiseClone();
            obj.StringBuffer = new StringBuilder(this.StringBuffer.ToString());
            obj.StringRead = new StringBuilder(this.StringRead.ToString());
            // The Decoder reference is still shared with the original.
            obj.DataArrivedEvent = new AutoResetEvent(false);
            return obj;
        }

        /// <summary>
        /// Initialize all objects to their default state and values.
        /// </summary>
        internal virtual void Initialize() {
            // Reset the decoder in case it was reused in another loop
            if (this.Decoder != null) {
                // Resetting drops partial multibyte sequences left by a previous read, which would
                // otherwise corrupt the first characters.
                this.Decoder.Reset();
            }

            // Clear the input stream buffer
            lock (this.StringBuffer) {
                this.StringBuffer.Clear();
            }

            this.StringRead.Clear();
            this.Reset();
        }

        /// <summary>
        /// Reset the state of all tracking for a new call.
        /// </summary>
        internal virtual void Reset() {
            // Clearing a stale signal stops a waiter from waking on data from an earlier call.
            this.DataArrivedEvent.Reset();
            this.StringRead.Clear();
            this.ReceivedDataBytes = 0;
            this.ConditionMet = false;
        }

        /// <summary>
        /// Appends the incoming buffer to the existing String Builder.
        /// </summary>
        /// <param name="stringIn">The string with the new data to append.</param>
        internal virtual void AppendBuffer(string stringIn) {
            // A null stringIn throws here.
            this.AppendBuffer(stringIn.ToCharArray(), stringIn.Length);
        }

        /// <summary>
        /// Appends the incoming character array to the existing String Builder.
        /// </summary>
        /// <param name="arrayIn">The char array with the new data to append.</param>
        /// <param name="numberOfChars">The number of characters to append.</param>
        internal virtual void AppendBuffer(char[] arrayIn, int numberOfChars) {
            lock (this.StringBuffer) {
                this.StringBuffer.Append(arrayIn, 0, numberOfChars);
            }

            // The signal is raised outside the lock, so a woken reader can take the lock at once.
            this.DataArrivedEvent.Set();
        }

        /// <summary>
        /// Appends the incoming buffer to the existing string builder from a receive buffer in BaseStream.ReadByte form.
        /// </summary>
        /// <param name="bufferIn">The byte array with the new data to append.</param>
        /// <param name="bufferLength">The bytes to be appended.</param>
        /// <param name="bFlush">Whether to flush the buffer contents to the output.</param>
        /// <param name="bytesUsed">The total number of input buffer bytes consumed so far.</param>
        internal virtual void AppendBuffer(byte[] bufferIn, int bufferLength, bool bFlush, out int bytesUsed) {
            // Empty input leaves the decoder state and ReceivedDataBytes untouched.
            if (bufferLength == 0) {
                bytesUsed = 0;
                return;
            }

            // One char per byte is enough room, because a decoder never yields more chars than the
            // bytes it consumes.
            char[] charsArray = new char[bufferLength];
            int bytesUsedConvert;
            bool completedConverting;

            // Decoder must be set before this call. Without bFlush, a trailing partial character
            // stays in the decoder for the next chunk; the second count out is the chars produced,
            // not bytes.
            this.Decoder.Convert(bufferIn, 0, bufferLength, charsArray, 0, charsArray.Length, bFlush, out bytesUsed, out bytesUsedConvert, out completedConverting);
            if (bytesUsedConvert > 0) {
                this.AppendBuffer(charsArray, bytesUsedConvert);
            }

            // ReceivedDataBytes counts consumed bytes, which may be fewer than bufferLength.
            this.ReceivedDataBytes += bytesUsed;
        }
    }
}
