/*
 * Abstract base for a connection that moves ByteBuffers over a SocketChannel and encodes and
 * decodes them through a WireEncoder and WireDecoder pair. These objects are not assigned here, so
 * derived code must set them before any setter, read, write or Connected is used. Most protocol
 * options are pushed to both encoder and decoder, but strip-duplicates and zigzag-string go only
 * to the encoder. Derived classes supply the callbacks for parsed commands, errors and the two
 * stages of closing. registerForClose records the first failure and triggers channelClosePending
 * at most once, and printCloseStack later turns the recorded state into a message.
 */
using System;
namespace Composite.Data.Common
{

    internal abstract class ChannelConnection
    {
        private static readonly ADONetMessages rb = Composite.Data.Common.ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");

        protected Logger logger;
        protected SocketChannel channel;
        protected WireEncoder encoder;
        protected WireDecoder decoder;

        protected readonly System.Object writeLock = new System.Object();

        /// <summary>
        /// Guards registerForClose so that channelClosePending runs at most once.
        /// </summary>
        private bool connectionClosed = false;
        /// <summary>
        /// Set by registerForClose and combined with the caller's isExternalClose argument to
        /// choose the message in printCloseStack.
        /// </summary>
        private bool isInternalClose = false;
        /// <summary>
        /// Holds only the first exception passed to registerForClose; later causes are ignored.
        /// </summary>
        private System.Exception internalCloseCause = null;


        public abstract void commandParsed(System.String responseName,
            System.String sessionId, System.String requestId,
            System.String[] args, System.Object[] fields, System.Object[][] rows, long bytesRead);

        public abstract void commandError(System.String msg);

        /// <summary>
        /// Connection communication stream is being closed.
        /// </summary>
        /// <param name="cause">Stack trace for pertinent exception,
        /// or null if not an exception.</param>
        public abstract void channelClosePending(System.Exception cause);

        /// <summary>
        /// Connection communication stream is closed.
        /// </summary>
        public abstract void channelCloseFinish();


        public bool Connected
        {
            get
            {
                return channel.isConnected();
            }
        }

        public WireDecoder Decoder
        {
            get
            {
                return decoder;
            }
        }

        /// <summary>
        /// Encoder and decoder get the same value so that what one writes the other reads the same
        /// way.
        /// </summary>
        public void setTerminateUTF(bool terminateUTF)
        {
            encoder.setTerminateUTF(terminateUTF);
            decoder.setTerminateUTF(terminateUTF);
        }

        public void setEnableRow2(Boolean enableRow2)
        {
            encoder.setEnableRow2(enableRow2);
            decoder.setEnableRow2(enableRow2);
        }

        public void setEnableFlood(bool enableFlood)
        {
            encoder.setEnableFlood(enableFlood);
            decoder.setEnableFlood(enableFlood);
        }

        /// <summary>
        /// Only the encoder takes this option; the decoder is left unchanged.
        /// </summary>
        public void setStripDuplicates(bool stripDuplicates)
        {
            encoder.setStripDuplicates(stripDuplicates);
        }

        public void setEnableNanosecond(bool enableNanosecond)
        {
            encoder.setEnableNanosecond(enableNanosecond);
            decoder.setEnableNanosecond(enableNanosecond);
        }

        public void setProtocolVersion(String version)
        {
            encoder.setProtocolVersion(version);
            decoder.setProtocolVersion(version);
        }

        public void setSameTimezone(bool sameTz)
        {
            encoder.setSameTimezone(sameTz);
            decoder.setSameTimezone(sameTz);
        }

        /// <summary>
        /// As with strip-duplicates, only the encoder receives this setting.
        /// </summary>
        public void setZigzagString(bool b)
        {
            encoder.setZigzagString(b);
        }

        public Logger getLogger()
        {
            return logger;
        }

        public String getHost()
        {
            return channel.Host;
        }

        internal WireEncoder getEncoder()
        {
            return encoder;
        }

        /// <summary>
        /// Returns whatever count the channel's read reports; no position or state bookkeeping is
        /// done at this level.
        /// </summary>
        public int read(ByteBuffer dbuf)
        {
            return channel.read(dbuf);
        }


        public virtual int write(ByteBuffer dbuf)
        {
            return channel.write(dbuf);
        }

        /// <summary>
        /// Each of the four combinations of the caller's flag and the recorded internal flag picks
        /// one message. For example, isExternalClose true with no earlier registerForClose gives
        /// the Connection.close() text. The first recorded cause is then appended through
        /// printStackTrace.
        /// </summary>
        public virtual void printCloseStack(bool isExternalClose, System.Text.StringBuilder err)
        {

            if (!isExternalClose && !isInternalClose)
                err.Append("Connection is closed");
            else if (isExternalClose && !isInternalClose)
                err.Append("Connection was closed by calling Connection.close()");
            else if (!isExternalClose && isInternalClose)
                err.Append("Connection was closed due to a communication error.");
            else if (isExternalClose && isInternalClose)
                err.Append("Connection was closed both by calling Connection.close() and due to a communication error.");

            if (internalCloseCause != null)
            {
                err.Append("\nCommunication error stack trace:\n");
                printStackTrace(internalCloseCause, err);
            }
        }

        /// <summary>
        /// Writes the full exception text to standard error, but appends only its Message to buf.
        /// </summary>
        public virtual void printStackTrace(System.Exception t, System.Text.StringBuilder buf)
        {
            WriteStackTrace(t, System.Console.Error);
            buf.Append(t.Message);
        }

        public void WriteStackTrace(System.Exception throwable, System.IO.TextWriter stream)
        {
            stream.Write(throwable.ToString());
            stream.Flush();
        }

        /// <summary>
        /// Track any abnormal conditions that have occurred.  Abnormal
        /// conditions include system exceptions, hangs, socket errors.
        /// <p>
        /// Your first throwable always represents the first event of note
        /// and should not be replaced by secondary conditions.
        /// </p>
        /// </summary>
        public virtual void registerForClose(System.Exception cause)
        {
            // Set even when the connection is already marked closed, so a communication error that
            // arrives later still shows up in printCloseStack.
            isInternalClose = true;
            if (internalCloseCause == null)
                internalCloseCause = cause;
            // Repeated calls stop here, so only the first call reaches channelClosePending.
            if (connectionClosed)
                return ;
            connectionClosed = true;
            channelClosePending(cause);
        }
    }
}
