/*
 * The base for conditions that watch incoming stream data. Producers push bytes or characters into
 * StringBuffer through AppendBuffer, which signals DataArrivedEvent, and a subclass's ProcessData
 * moves buffered text into StringRead and sets ConditionMet. StringBuffer also serves as the lock
 * object for access from other threads. Initialize resets the decoder and clears both buffers,
 * while Reset clears only the per-condition progress and leaves still-buffered characters in
 * place.
 */
using System;
using System.Text;
using System.Threading;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations.Integrations
{
    [Serializable]
    public abstract class StreamDataEvent : ICloneable
    {
        public StreamDataEvent()
        {
            StringRead = new StringBuilder();
            StringBuffer = new StringBuilder();
            // An auto-reset event releases one waiting thread per Set and then returns to
            // unsignaled.
            DataArrivedEvent = new AutoResetEvent(false);
        }

        [XmlIgnore]
        protected internal StringBuilder StringRead { get; protected set; }

        [XmlIgnore]
        protected internal StringBuilder StringBuffer { get; protected set; }

        [XmlIgnore]
        protected internal bool ConditionMet { get; protected set; }

        [XmlIgnore]
        protected internal int ReceivedDataBytes { get; set; }

        [XmlIgnore]
        public AutoResetEvent DataArrivedEvent { get; protected internal set; }

        [XmlIgnore]
        protected internal Decoder Decoder { get; set; }

        internal abstract bool ProcessData(bool bIsConnected);

        internal bool HasMoreData()
        {
            lock (StringBuffer)
                return StringBuffer.Length > 0;
        }

        public virtual Object Clone()
        {
            // MemberwiseClone would share the builders and the event with the original, so they
            // are replaced with fresh copies; the Decoder reference is still shared.
            StreamDataEvent newInstance = (StreamDataEvent)this.MemberwiseClone();

            // make deep copies of the dynamic fields.
            newInstance.StringBuffer = new StringBuilder(this.StringBuffer.ToString());
            newInstance.StringRead = new StringBuilder(this.StringRead.ToString());
            newInstance.DataArrivedEvent = new AutoResetEvent(false);

            return newInstance;
        }

        internal virtual void Initialize()
        {
            // if we have a decoder we need to reset it.
            if (Decoder != null)
                Decoder.Reset();

            // clear our buffers
            lock (StringBuffer)
                StringBuffer.Clear();

            StringRead.Clear();

            // reset our default state.
            Reset();
        }

        internal virtual void Reset()
        {
            DataArrivedEvent.Reset();
            StringRead.Clear();
            ReceivedDataBytes = 0;
            ConditionMet = false;
        }

        internal virtual void AppendBuffer(string stringIn)
        {
            AppendBuffer(stringIn.ToCharArray(), stringIn.Length);
        }

        internal virtual void AppendBuffer(char[] arrayIn, int numberOfChars)
        {
            lock (StringBuffer)
                StringBuffer.Append(arrayIn, 0, numberOfChars);

            // signal that we have data.
            DataArrivedEvent.Set();
        }

        /// <summary>
        /// Decoder must be set before this overload is called. Decoder.Convert keeps partial
        /// multi-byte sequences between calls, so bytes can be consumed while no characters are
        /// appended yet; passing bFlush as true makes it finish that pending state.
        /// </summary>
        internal virtual void AppendBuffer(byte[] bufferIn, int bufferLength, bool bFlush, out int bytesUsed)
        {
            // do nothing if we have nothing to do.
            if (bufferLength == 0)
            {
                bytesUsed = 0;
                return;
            }

            // create our temporary char buffer
            char[] charBuffer = new char[bufferLength];

            // create our out values.
            int charsUsed = 0;
            bool bCompleted = false;

            //convert the bytes into chars.
            Decoder.Convert(bufferIn, 0, bufferLength, charBuffer, 0, charBuffer.Length, bFlush, out bytesUsed, out charsUsed, out bCompleted);

            if (charsUsed > 0)
            {
                // add it to our buffer.
                AppendBuffer(charBuffer, charsUsed);
            }

            // This counts bytes the decoder consumed, not characters appended, so it tracks raw
            // input size since the last Reset.
            ReceivedDataBytes += bytesUsed;
        }
    }
}
