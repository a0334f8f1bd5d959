/*
 * Decodes the server's byte stream into complete commands for a ChannelConnection, one command at
 * a time and across any number of partial reads. Each command is a NUL-terminated text line (name,
 * id, key, arguments), followed by typed fields and optional rows, and ends with an END type code.
 * processInput fills dbuf from the connection, and processData drives a resumable state machine
 * over command, ftype, flen and largeFieldBuffer. When a value is incomplete, the buffer position
 * is restored and decoding resumes after the next read, so this state must persist between calls.
 * A finished command goes to connection.commandParsed, then reset clears the per-command state;
 * any decoding failure is reported through registerForClose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.IO;
using Composite.Data.CompositeClient;

namespace Composite.Data.Common
{
    /// <summary>
    /// Keeps parse state across calls, so each instance belongs to the one connection passed to its
    /// constructor.
    /// </summary>
    internal class WireDecoder
    {
        /// <summary>
        /// Shared message bundle used to build every error text; subclasses reach it through
        /// Messages.
        /// </summary>
        private static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");

        /// <summary>
        /// Capacity of the read buffer. A field whose packed size exceeds it can never be wholly
        /// present in dbuf, so it is assembled in a separate largeFieldBuffer instead.
        /// </summary>
        protected const int DBUF_SIZE = 16000;
        /// <summary>
        /// Upper bound on the first token: once the command buffer holds more than 24 characters,
        /// it is checked against commandSet without waiting for a separator.
        /// </summary>
        private const int MAX_COMMAND_LENGTH = 24;
        /// <summary>
        /// Hard limit on the whole command line; a longer line is reported as a command error and
        /// the connection is registered for close.
        /// </summary>
        private const int MAX_COMMAND_LINE_LENGTH = 1024;
        private const String EMPTY_STRING = "";

        /// <summary>
        /// Accepted command names. readCommand matches the first token of each line against this
        /// list with ArrayList.Contains, so names must match exactly, including case.
        /// </summary>
        private static readonly ArrayList commandSet = new ArrayList(new String[]
            {
            "handshake",

            "init",
            "close",
            "exec",
            "exec2",
            "call",
            "getmetadata",
            "getrows",

            "prepare",
            "getparametermetadata",
            "execplan",
            "execplan2",
            "closeplan",

            "setcred",
            "clrcreds",

            "getlob",
            "commit",
            "rollback",

            "cancel",
            "cancelnoclose",

            "ping",
            "ping2",

            "noop",

            "result",
            "error",

            "stopserver",

            "userTokens",
            });

        private readonly ChannelConnection connection;
        private readonly Logger logger;

        /// <summary>
        /// Reused read buffer: connection.read fills it, processData consumes it, and unread tail
        /// bytes are compacted to the front for the next read.
        /// </summary>
        private ByteBuffer dbuf;

        /// <summary>
        /// Full command line once its NUL terminator has arrived; null means the line is still
        /// being read, which is how processData knows to call readCommand.
        /// </summary>
        private String command;
        /// <summary>
        /// Accumulates command characters across reads until the NUL arrives.
        /// </summary>
        private StringBuilder cmdbuf;
        /// <summary>
        /// Set once the first token has passed the commandSet check, so the check runs only once
        /// per line.
        /// </summary>
        private bool cmdValidated;

        /// <summary>
        /// Completed rows, each stored as the Object[] copy of fields; null until the first row
        /// marker.
        /// </summary>
        private ArrayList rows;
        /// <summary>
        /// Values of the row being read, or of the command itself when it carries no rows.
        /// </summary>
        private ArrayList fields;

        /// <summary>
        /// True from the first START_ROW or START_ROW2 marker until END; decides whether fields are
        /// moved into rows.
        /// </summary>
        private bool readingRow;
        /// <summary>
        /// Type code of the field being decoded; 0 means the next type byte must still be read.
        /// </summary>
        private byte ftype;
        /// <summary>
        /// Element count or byte length of the current variable-length field; -1 means it is not
        /// yet known.
        /// </summary>
        private int flen;
        /// <summary>
        /// Holds a field too large for dbuf while its bytes arrive over several reads.
        /// </summary>
        private ByteBuffer largeFieldBuffer = null;
        /// <summary>
        /// Bytes received for the current command; passed to commandParsed and cleared by reset.
        /// </summary>
        private long bytesRead;

        private String protocolVersion;

        /// <summary>
        /// Allocates the read buffer once and starts in the waiting-for-command state. reset sets
        /// the same fields again, so the explicit nulls only make the starting state visible.
        /// </summary>
        public WireDecoder(ChannelConnection connection)
        {
            this.connection = connection;
            this.logger = connection.getLogger();

            dbuf = ByteBuffer.allocate(DBUF_SIZE);

            cmdbuf = new StringBuilder();

            this.command = null;
            this.largeFieldBuffer = null;
            this.rows = null;
            this.fields = null;

            reset();
        }

        /// <summary>
        /// Accessors for subclasses that override processInput and feed processData themselves.
        /// </summary>
        protected ChannelConnection ChannelConnection
        {
            get { return connection; }
        }

        protected static ADONetMessages Messages
        {
            get { return rb; }
        }

        protected ByteBuffer ReadBuffer
        {
            get { return dbuf; }
        }

        /// <summary>
        /// The setter lets a subclass that reads data itself keep the byte count passed to
        /// commandParsed in step.
        /// </summary>
        protected long BytesRead
        {
            get { return bytesRead; }
            set { bytesRead = value; }
        }

        public String getProtocolVersion()
        {
            return this.protocolVersion;
        }

        /// <summary>
        /// Bit-packed dates (see readDateTime) are enabled when the version string compares at or
        /// above "1.2"; for example, "1.3" enables them and "1.1" does not.
        /// </summary>
        public void setProtocolVersion(String version)
        {
            this.protocolVersion = version;
            this.receiveByteEncodedDate = this.protocolVersion.CompareTo("1.2") >= 0;
        }

        /// <summary>
        /// When set, TIMESTAMP values carry an extra int after the long, read by
        /// readDateTimeWithNanos, and getPackedSize adds 4 bytes for it.
        /// </summary>
        public void setEnableNanosecond(bool enableNanosecond)
        {
            this.enableNanosecond = enableNanosecond;
        }

        /// <summary>
        /// When set, dates arrive as milliseconds since the Unix epoch, and this takes priority
        /// over the byte-encoded layout.
        /// </summary>
        public void setSameTimezone(bool sameTz)
        {
            this.sameTimezone = sameTz;
        }

        /// <summary>
        /// When set, DATE, TIME and TIMESTAMP arrive as length-prefixed text instead of fixed
        /// 8-byte values, so isPrimitiveType also treats them as variable-length.
        /// </summary>
        public void setStringDateDecoding(bool dataDecoding)
        {
            this.stringDateDecoding = dataDecoding;
        }
        /// <summary>
        /// Controls whether each string value is followed by one terminator byte, which readUTF
        /// consumes and getPackedSize counts.
        /// </summary>
        public void setTerminateUTF(bool terminateUTF)
        {
            this.terminateUTF = terminateUTF;
        }

        /// <summary>
        /// Enables recording the type codes of a START_ROW row, so that later START_ROW2 rows can
        /// omit their type bytes.
        /// </summary>
        public void setEnableRow2(bool enableRow2)
        {
            this.enableRow2 = enableRow2;
        }

        public void setEnableFlood(bool enableFlood)
        {
            this.enableFlood = enableFlood;
        }
        public bool isEnableFlood()
        {
            return enableFlood;
        }

        public void setZigZagEncoding(bool value)
        {
            this.zigZagEncoding = value;
        }

        /// <summary>
        /// Returns to the waiting-for-command state after each completed or rejected command. The
        /// row template (row2ftypes, isRow2) and the option flags survive it. dbuf is untouched, so
        /// bytes already buffered for the next command are kept.
        /// </summary>
        private void reset()
        {
            command = null;
            cmdbuf = new StringBuilder();
            cmdValidated = false;
            rows = null;
            fields = null;
            readingRow = false;
            ftype = 0;
            flen = -1;
            largeFieldBuffer = null;
            bytesRead = 0;
        }

        /// <summary>
        /// Releases the read buffer; afterwards ToString reports dbuf.position as null.
        /// </summary>
        public void close()
        {
            if (dbuf != null)
            {
                dbuf.clear();
                dbuf = null;
            }
        }

        /// <summary>
        /// Drains everything the connection delivers now: each read is appended after any leftover
        /// bytes, decoded, and the unconsumed tail kept for next time. The loop stops when read
        /// returns 0; -1 means the stream ended and closes the connection with a corruption error
        /// that includes the decoder dump. Every exception, including OverflowException from
        /// getPackedSize and unknown type codes, is wrapped and handed to registerForClose instead
        /// of propagating to the caller.
        /// </summary>
        public virtual void processInput()
        {
            try
            {
                int r;
                while ((r = connection.read(dbuf)) > 0)
                {
                    this.bytesRead += r;

                    // Switch the buffer from filling to draining, so processData sees exactly the
                    // bytes read so far.
                    dbuf.flip();
                    processData(dbuf);
                    // Leftover bytes belong to an incomplete field or command line; compact moves
                    // them to the front, so the next read appends after them.
                    if (dbuf.hasRemaining())
                    {
                        dbuf.compact();
                    }
                    else
                    {
                        dbuf.clear();
                    }
                }

                if (r == -1)
                {
                    IllegalStateException ex = new IllegalStateException(
                        rb.msg(ADONetMessageKeysFields.PosssibleProtocolCorruption, ToString()));
                    connection.registerForClose(ex);
                }
            }
            catch (IOException e)
            {
                IOException wrappedEx = new IOException(rb.msg(ADONetMessageKeysFields.FailedCommuniateWithServer, connection.getHost()), e);
                // Logging happens only at debug level; the wrapped exception is handed to
                // registerForClose either way.
                if (logger.IsDebugEnabled)
                {
                    logger.error(rb.msg(ADONetMessageKeysFields.FailedCommuniateWithServer, connection.getHost()), wrappedEx);
                }
                connection.registerForClose(wrappedEx);
            }
            catch (Exception e)
            {
                Exception wrappedEx = new Exception(rb.msg(ADONetMessageKeysFields.ProtocolErrorCommuniateWithServer, connection.getHost()), e);
                if (logger.IsDebugEnabled)
                {
                    logger.error(rb.msg(ADONetMessageKeysFields.ProtocolErrorCommuniateWithServer, connection.getHost()), wrappedEx);
                }
                connection.registerForClose(wrappedEx);
            }
        }

        /// <summary>
        /// Runs the state machine until the buffer runs out or a step needs more bytes. Each pass
        /// ensures a command line, then a field type, then the field's length and data. An END type
        /// finishes the command, and the loop continues with the next command in the same buffer.
        /// Returning early leaves the position at the first byte not yet consumed, which
        /// processInput keeps by compacting.
        /// </summary>
        protected void processData(ByteBuffer bb)
        {
            while (true)
            {
                if (command == null)
                {
                    readCommand(bb);
                }
                // Still null means either the NUL terminator has not arrived, or the line was
                // rejected and reset.
                if (command == null)
                {
                    return;
                }

                if (ftype == 0)
                {
                    // Inside a START_ROW2 row, types come from the template recorded for the last
                    // START_ROW row, one per column in order. Once the template is used up, the
                    // type byte is read from the stream.
                    if (readingRow && this.isRow2 && this.row2index < this.row2ftypes.Count)
                    {
                        this.ftype = this.row2ftypes[this.row2index++];
                    }
                    else
                    {
                        readFieldType(bb);
                    }
                }
                // No type byte was available yet.
                if (ftype == 0)
                {
                    return;
                }

                if (ftype == TypeCodes.END)
                {
                    logger.debug("< END");
                    // The open row is complete: its values move into rows, and fields is set to
                    // null so processCommand passes only row data.
                    if (readingRow)
                    {
                        this.rows.Add(this.fields.ToArray());
                        this.fields = null;
                    }

                    // The template belongs to one result set, so it is dropped at END; the next
                    // START_ROW row records a fresh one.
                    if (this.enableRow2) 
                    {
                        this.row2ftypes.Clear();
                        this.isRow2 = false;
                    }

                    // processCommand resets the per-command state, so the next pass reads a new
                    // command line from the remaining bytes.
                    processCommand();
                    continue;
                }

                if (fields == null)
                {
                    fields = new ArrayList();
                }

                // readField clears ftype after a primitive value, so the type is saved here for
                // the row template.
                byte ftype_saved = this.ftype;
                // Primitive values are read completely inside readField; variable-length types
                // only get their length set there.
                if (flen == -1) readField(bb);
				if (flen == -1 && ftype != 0) return; // not enough data in buffer for getting type and length of array and waiting for more input.
                if (flen != -1)
                {
                    // Mark so that a partly decoded value can be abandoned and retried from its
                    // first byte after the next read.
                    bb.mark();                  
                    try
                    {
                        readArrayData(bb);
                    }
                    catch (BufferUnderflowException)
                    {
                        bb.reset();
                        // Ends decoding for this buffer; the restored position keeps the
                        // incomplete value for the next call.
                        break;
                    }
                }

                // readArrayData returned without storing a value because bytes are still arriving,
                // so wait for more input.
                if (flen != -1) return;

                if (this.readingRow)
                {
                    if (this.enableRow2)
                    {
                        // Only types read from the stream in a START_ROW row are recorded; rows
                        // replayed from the template add nothing.
                        if (!this.isRow2)
                        {
                            this.row2ftypes.Add(ftype_saved);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Appends characters until the NUL byte that ends the command line, which may take several
        /// calls. The first token is checked once: when a space or NUL arrives, or when the buffer
        /// exceeds 24 characters. An unknown name, or a line over 1024 characters, reports
        /// commandError, registers the connection for close and resets, which leaves command null.
        /// </summary>
        private void readCommand(ByteBuffer bb)
        {
            while (bb.hasRemaining())
            {
                char c = (char)bb.get();
                if (!cmdValidated)
                {
                    // The length test runs before the current character is appended, so a
                    // 25-character name with no separator is checked when the 26th byte arrives.
                    if (c == ' ' || c == 0 || cmdbuf.Length > MAX_COMMAND_LENGTH)
                    {
                        if (!commandSet.Contains(cmdbuf.ToString()))
                        {
                            String message = rb.msg(ADONetMessageKeysFields.BadCommand, cmdbuf.ToString());
                            connection.commandError(message);

                            IllegalStateException ex = new IllegalStateException(message);
                            connection.registerForClose(ex);
                            reset();
                            return;
                        }
                        cmdValidated = true;
                    }
                }

                // The NUL itself is not appended. Reading stops here, so the field bytes that
                // follow stay in the buffer for processData.
                if (c == 0)
                {
                    this.command = cmdbuf.ToString();
                    if (logger.IsDebugEnabled)
                    {
                        logger.debug("< " + this.command);
                    }
                    // Server errors are written to the status log with the decoder dump twice:
                    // here when the line starts, and in processCommand once the command is
                    // complete.
                    if (command.StartsWith("error") && ClientChannelConnection.StatusThread.isLoggingEnabled())
                    {
                        ClientChannelConnection.StatusThread.log("START ERROR FROM SERVER:" + Environment.NewLine + ToString());
                    }
                    break;
                }

                cmdbuf.Append(c);
                if (cmdbuf.Length > MAX_COMMAND_LINE_LENGTH)
                {
                    String message = rb.msg(ADONetMessageKeysFields.CommandTooLong);
                    connection.commandError(message);

                    IllegalStateException ex = new IllegalStateException(message);
                    connection.registerForClose(ex);

                    reset();
                    return;
                }
            }
        }
        /// <summary>
        /// True while decoding a START_ROW2 row, whose field types come from row2ftypes instead of
        /// the stream.
        /// </summary>
        private bool isRow2 = false;
        /// <summary>
        /// Type codes of the most recent START_ROW row, one per column; recorded only when
        /// enableRow2 is set.
        /// </summary>
        private readonly List<byte> row2ftypes = new List<byte>();
        /// <summary>
        /// Next template position inside a START_ROW2 row; set to 0 at every row marker.
        /// </summary>
        private int row2index = -1;
        private bool enableNanosecond = false;
        private bool receiveByteEncodedDate = false;
        private bool sameTimezone = false;
        /// <summary>
        /// Base for millisecond timestamps when sameTimezone is set; the sum is in UTC and is
        /// converted to local time afterwards.
        /// </summary>
        private readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private bool stringDateDecoding = false;
        private bool terminateUTF = true;
        private bool zigZagEncoding = false;
        private bool enableRow2 = false;
        private bool enableFlood = false;
        /// <summary>
        /// Reads the next type byte, treating row markers as separators rather than fields. A new
        /// marker while a row is open closes that row first. After START_ROW the template is
        /// cleared and the loop reads the real type byte. After START_ROW2 the first type comes
        /// from the template and no byte is read for it. Returns with ftype 0 when the buffer is
        /// empty.
        /// </summary>
        private void readFieldType(ByteBuffer bb)
        {
            while (true)
            {
                if (!bb.hasRemaining()) return;
                this.ftype = bb.get();
                if (ftype == TypeCodes.START_ROW || ftype == TypeCodes.START_ROW2) 
                {
                    if (readingRow)
                    {
                        // ToArray copies the values, so clearing fields afterwards leaves the
                        // stored row intact.
                        rows.Add(fields.ToArray());
                        fields.Clear();
                    }
                    this.isRow2 = ftype == TypeCodes.START_ROW2;
                    this.row2index = 0;

                    readingRow = true;
                    logger.debug("< ROW");
                    if (rows == null)
                    {
                        rows = new ArrayList();
                    }
                    if (fields == null)
                    {
                        fields = new ArrayList();
                    }

                    if (this.isRow2) 
                    {
                        this.ftype = this.row2ftypes[this.row2index++];
                        return;
                    }
                    this.row2ftypes.Clear();
                    this.ftype = 0;
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Sets up the current field once its type is known. A primitive is decoded and stored at
        /// once, leaving flen at -1. Other types only get flen, and possibly largeFieldBuffer,
        /// here; readArrayData reads their data. If the length header is incomplete, nothing is
        /// consumed and flen stays -1, so the call repeats after the next read.
        /// </summary>
        private void readField(ByteBuffer bb)
        {
            if (isPrimitiveType(ftype))
            {
                // This is a lower bound in bytes. Zigzag values are variable-length and may still
                // run out of bytes, which the mark/reset below handles.
                int size = getPackedSize(ftype, 1);
                if (bb.remaining() < size) // Not enough data, need to read more
                {
                    return;
                }
                object fv = null;
                bb.mark();
                try
                {
                    fv = readPrimitiveField(bb, ftype);
                }
                catch (BufferUnderflowException)
                {
                   bb.reset();
                    return;
                }
                this.fields.Add(fv);
                if (logger.IsDebugEnabled)
                {
                    logger.debug("< field " + TypeCodes.toString(this.ftype) + " " + fv);
                }
                ftype = 0; // Reset, so that the next field type will be read
            }
            else
            {
                // Variable-length field
                if (this.ftype == TypeCodes.LARGEARRAY)
                {
                    // LARGEARRAY wraps another type: a type byte, then a length. The length is a
                    // single byte (0–255) for the four timestamp and wide types and a 4-byte int
                    // otherwise. Five bytes are required even for the one-byte form.
                    if (bb.remaining() < 5) // ftype + flen
                    {
                        return;
                    }
                    ftype = bb.get();
                    if (ftype == TypeCodes.BINARY_TIMESTAMP || ftype == TypeCodes.WIDE_TIME || ftype == TypeCodes.WIDE_DATE || ftype == TypeCodes.WIDE_TIMESTAMP)
                    {
                        flen = bb.get();
                    }
                    else
                    {
                        flen = bb.getInt();
                    }
                    checkFieldLength();
                    int packedSize = this.getPackedSize(ftype, flen);
                    // A value larger than the read buffer can never be present at once, so
                    // readArrayData collects it in a dedicated buffer.
                    if (packedSize > bb.capacity() || packedSize > DBUF_SIZE)
                    {
                        largeFieldBuffer = ByteBuffer.allocate(packedSize);
                    }
                    return;
                }
                else
                {
                    // These types carry a one-byte length, 0–255.
                    if (this.ftype == TypeCodes.BINARY_TIMESTAMP || ftype == TypeCodes.WIDE_TIME || ftype == TypeCodes.WIDE_DATE || ftype == TypeCodes.WIDE_TIMESTAMP)
                    {
                        if (!bb.hasRemaining()) return;
                        flen = bb.get();
                    }
                    else if (this.ftype == TypeCodes.ZIGZAG_ARRAY) 
                    {
                        // The length is an unsigned base-128 varint that may be split across
                        // reads; on underflow the position is restored and flen stays -1.
                        bb.mark();
                        
                        try
                        {
                            flen = (int)this.readArrayToLong(bb);
                        }
                        catch (BufferUnderflowException)
                        {
                            bb.reset();
                            return;
                        }
                    }
                    else if (this.ftype == TypeCodes.HUGESTRING) 
                    {
                        // HUGESTRING lengths are zigzag varints, so they can be negative. The
                        // varint 5 decodes to -3 (a null value) and 7 decodes to -4 (repeat the
                        // previous row's value); readArrayField handles both.
                        bb.mark();
                        
                        try
                        {
                            flen = (int)this.zigzagToLong(this.readArrayToLong(bb));
                        }
                        catch (BufferUnderflowException)
                        {
                            bb.reset();
                            return;
                        }
                    }
                    else
                    {
                        // The default length is a 4-byte int, read in the buffer's byte order.
                        if (bb.remaining() < 4) return;
                        flen = bb.getInt();
                    }
                }

                checkFieldLength();
                int size = this.getPackedSize(ftype, flen);
                if (size > bb.capacity() || size > DBUF_SIZE)
                {
                    largeFieldBuffer = ByteBuffer.allocate(size);
                }
            }
        }

        /// <summary>
        /// Rejects lengths the decoders cannot use: negatives other than the -3 and -4 markers of
        /// HUGESTRING, and BINARY_TIMESTAMP values shorter than the 7 bytes readArrayField always
        /// reads. The thrown corruption error ends in processInput, which closes the connection.
        /// </summary>
        private void checkFieldLength()
        {
            bool validLength = flen >= 0
                || (ftype == TypeCodes.HUGESTRING && (flen == -3 || flen == -4));
            if (ftype == TypeCodes.BINARY_TIMESTAMP && flen < 7)
            {
                validLength = false;
            }
            if (!validLength)
            {
                throw new IllegalStateException(
                    rb.msg(ADONetMessageKeysFields.PosssibleProtocolCorruption, ToString()));
            }
        }

        /// <summary>
        /// Decodes the variable-length value whose type and length readField set. Without a large
        /// buffer, it waits until the whole packed size is in bb and reads it in place. With one,
        /// it copies whatever is available into largeFieldBuffer on each call and decodes only when
        /// that buffer is full. State is cleared only after a value is stored, so an early return
        /// keeps flen set and processData waits for more data.
        /// </summary>
        private void readArrayData(ByteBuffer bb)
        {
            int size = getPackedSize(ftype, flen);
            if (largeFieldBuffer == null)
            {
                if (bb.remaining() < size)
                {
                    return;
                }
                Object v = readArrayField(bb, ftype, flen);
                fields.Add(v);
                if (logger.IsDebugEnabled)
                {
                    logger.debug("< field " + TypeCodes.toString(ftype)
                        + (isPrimitiveType(ftype) ? "[]" : "")
                        + " " + v);
                }
            }
            else
            {
                int available = Math.Min(largeFieldBuffer.remaining(), bb.remaining());
                // Copies straight into the backing array at the current position. The position is
                // then advanced by hand, because this bulk get moves bb but not largeFieldBuffer.
                bb.get(largeFieldBuffer.array(), largeFieldBuffer.position(), available);
                largeFieldBuffer.position(largeFieldBuffer.position() + available);
                if (largeFieldBuffer.hasRemaining())
                {
                    return;
                }
                // Entire value is present
                largeFieldBuffer.flip();
                // The flip makes position 0 and limit the packed size, so the value is decoded
                // from its first byte.
                Object v = readArrayField(largeFieldBuffer, ftype, flen);
                fields.Add(v);
                if (logger.IsDebugEnabled)
                {
                    logger.debug("< largefield " + TypeCodes.toString(ftype)
                        + (isPrimitiveType(ftype) ? "[]" : "")
                        + " " + v);
                }
            }
            ftype = 0; // Reset, so that the next field type will be read
            flen = -1;
            largeFieldBuffer = null;
        }

        /// <summary>
        /// Splits the command line on spaces into name, id, key and remaining arguments, and
        /// delivers them with the command-level fields and the rows. A line with fewer than three
        /// tokens makes nextToken throw, which is reported through commandError and
        /// registerForClose. The finally block resets in every case, so the next command starts
        /// from empty state.
        /// </summary>
        private void processCommand()
        {
            logger.debug("====");

            // Command line holds result metadata
            StringTokenizer st = new StringTokenizer(command, " ");

            try
            {
                String cname = st.nextToken();
                String cid = st.nextToken();
                String ckey = st.nextToken();

                var args = stringArray(st);

                if (cname.Equals("error") && ClientChannelConnection.StatusThread.isLoggingEnabled())
                {
                    ClientChannelConnection.StatusThread.log("FINISH ERROR FROM SERVER:" + Environment.NewLine + ToString());
                }

                // fields is null here when the command carried only rows, because END moved the
                // last row's values into rows.
                connection.commandParsed(cname, cid, ckey, 
                    args, 
                    fields != null ? fields.ToArray() : null,
                    toArrayByList(rows), bytesRead);
            }
            catch (Exception ex)
            {
                logger.error(ex.Message, ex);
                connection.commandError(ex.ToString());
                connection.registerForClose(ex);
            }
            finally
            {
                reset();
            }
        }

        /// <summary>
        /// Each row was stored as an Object[], so the cast recovers the jagged array; null stays
        /// null when no rows arrived.
        /// </summary>
        private Object[][] toArrayByList(ArrayList param)
        {
            if (param == null) return null;
            Object[] p1 = param.ToArray();
            Object[][] p2 = new Object[p1.Length][];
            for (int i = 0; i < p2.Length; i++)
            {
                p2[i] = (Object[])p1[i];
            }
            return p2;
        }

        /// <summary>
        /// Reads a varint and zigzag-decodes it; bits above 32 are dropped by the int cast before
        /// decoding.
        /// </summary>
        private int readZigZagInt(ByteBuffer bb)
        {
            return this.zigzagToInt((int)this.readArrayToLong(bb));
        }

        private long readZigZagLong(ByteBuffer bb)
        {
            return this.zigzagToLong(this.readArrayToLong(bb));
        }

        /// <summary>
        /// Always consumes 8 bytes. With sameTimezone, they are milliseconds since the Unix epoch,
        /// shown in local time. Otherwise, with byte-encoded dates, they hold packed fields. With
        /// neither option set, the result is DateTime.MinValue.
        /// </summary>
        private DateTime readDateTime(ByteBuffer bb)
        {
            // Interpret the bits in long value as a datetime
            long l = bb.getLong();
            DateTime date = DateTime.MinValue;
            if (this.sameTimezone)
            {                
                date = this.epoch.AddMilliseconds(Convert.ToDouble(l));
                date = date.ToLocalTime();
            }
            else if (this.receiveByteEncodedDate)
            {
                // Bit layout, high to low: year in bits 36–49, month in 32–35 (zero-based, hence
                // the +1 below), day 27–31, hour 22–26, minute 16–21, second 10–15, millisecond
                // 0–9. For example, month bits 0 give the first month.
                int year    = (int) ((l >> 36) & 16383);
                int month   = (int) ((l >> 32) & 15);
                int day     = (int) ((l >> 27) & 31);
                int hour    = (int) ((l >> 22) & 31);
                int min     = (int) ((l >> 16) & 63);
                int sec     = (int) ((l >> 10) & 63);
                int ms      = (int) ((l >> 0)  & 1023);

                date = (new GregorianCalendar()).ToDateTime(year, month + 1, day, hour, min, sec, ms);
            }
            return date;
        }

        /// <summary>
        /// Works like readDateTime, then reads an int holding the nanoseconds of the second and
        /// adds the part below the whole milliseconds. With 123 ms and 123456789, (123456789 −
        /// 123000000) / 100 = 4567 ticks, i.e. 456.7 µs more. Consumes 12 bytes.
        /// </summary>
        private DateTime readDateTimeWithNanos(ByteBuffer bb)
        {
            // Interpret the bits in long value as a datetime
            long l = bb.getLong();
            int extraMicros = bb.getInt();

            DateTime date = DateTime.MinValue;
            if (this.sameTimezone)
            {
                date = this.epoch.AddMilliseconds(Convert.ToDouble(l));
                date = date.AddTicks((extraMicros - date.Millisecond * 1000000) / 100);
                date = date.ToLocalTime();
            }
            else if (this.receiveByteEncodedDate)
            {
                int year    = (int) ((l >> 36) & 16383);
                int month   = (int) ((l >> 32) & 15);
                int day     = (int) ((l >> 27) & 31);
                int hour    = (int) ((l >> 22) & 31);
                int min     = (int) ((l >> 16) & 63);
                int sec     = (int) ((l >> 10) & 63);
                int ms      = (int) ((l >> 0)  & 1023);

                date = (new GregorianCalendar()).ToDateTime(year, month + 1, day, hour, min, sec, ms);

                date = date.AddTicks((extraMicros - date.Millisecond * 1000000) / 100);
            }
            return date;
        }

        /// <summary>
        /// Decodes a little-endian base-128 varint: each byte contributes its low 7 bits at the
        /// next 7-bit position, and a set high bit means another byte follows. Bytes 0xAC 0x02 give
        /// 44 + (2 &lt;&lt; 7) = 300. Throws BufferUnderflowException when the bytes run out, so
        /// callers mark first and reset on failure.
        /// </summary>
        private long readArrayToLong(ByteBuffer bb)
        {
            int shift = 0;
            long value = (long) 0;
            while (true)
            {
                if (!bb.hasRemaining())
                {
                    throw new BufferUnderflowException();
                }
                byte b = bb.get();
                value |= (long)(b & 0x7F) << shift;
                if ((b & 0x80) != 0x80)
                {
                    break;
                }
                shift += 7;
            }
            return value;
        }

        /// <summary>
        /// Zigzag decoding maps 0, 1, 2, 3, 4 to 0, −1, 1, −2, 2: the value is shifted right
        /// unsigned, then XOR-ed with all ones when the low bit is set. For 3: (3 &gt;&gt; 1) ^ −1
        /// = 1 ^ −1 = −2.
        /// </summary>
        private int zigzagToInt(int n) 
        {
          return ((int)((uint)n >> 1)) ^ (-(n & 1));
        }

        /// <summary>
        /// Long version of the same mapping; the unsigned shift keeps large encoded values from
        /// sign-extending.
        /// </summary>
        private long zigzagToLong(long n) 
        {
          return ((long)((ulong)n >> 1)) ^ (-(n & 1));
        }

        /// <summary>
        /// Decides whether a type is a single fixed-size value read at once, or a value with a
        /// length prefix. The date types switch sides with stringDateDecoding. Unknown codes throw,
        /// so an unexpected byte in the type position ends with the connection closed.
        /// </summary>
        private bool isPrimitiveType(byte ftype)
        {
            switch (ftype)
            {
                case TypeCodes.BYTE:
                case TypeCodes.SHORT:
                case TypeCodes.INT:
                case TypeCodes.LONG:
                case TypeCodes.FLOAT:
                case TypeCodes.DOUBLE:
                case TypeCodes.BOOLEAN:
                case TypeCodes.CHARACTER:
                case TypeCodes.DECIMAL:
                case TypeCodes.DECIMAL_LONG:
                case TypeCodes.DATETIME:
                case TypeCodes.SINGLE_TIMESTAMP:
                case TypeCodes.SINGLE_DATE:
                case TypeCodes.NULL:
                case TypeCodes.ZIGZAG_INT:
                case TypeCodes.ZIGZAG_SHORT:
                case TypeCodes.ZIGZAG_LONG:
                    return true;
                case TypeCodes.DATE:
                case TypeCodes.TIME:
                case TypeCodes.TIMESTAMP:
                    return !stringDateDecoding;
                case TypeCodes.STRING:
                case TypeCodes.NUMERIC:
                case TypeCodes.BINARY_TIMESTAMP:
                case TypeCodes.WIDE_TIMESTAMP:
                case TypeCodes.WIDE_TIME:
                case TypeCodes.WIDE_DATE:
                case TypeCodes.LARGEARRAY:
                case TypeCodes.BYTEARRAY:
                case TypeCodes.CURSOR:
                case TypeCodes.BLOB:
                case TypeCodes.QNAME:
                case TypeCodes.ZIGZAG_ARRAY:
                case TypeCodes.INTERVAL_YEAR:
                case TypeCodes.INTERVAL_MONTH:
                case TypeCodes.INTERVAL_DAY:
                case TypeCodes.INTERVAL_HOUR:
                case TypeCodes.INTERVAL_MINUTE:
                case TypeCodes.INTERVAL_SECOND:
                case TypeCodes.INTERVAL_YEAR_TO_MONTH:
                case TypeCodes.INTERVAL_DAY_TO_HOUR:
                case TypeCodes.INTERVAL_DAY_TO_MINUTE:
                case TypeCodes.INTERVAL_DAY_TO_SECOND:
                case TypeCodes.INTERVAL_HOUR_TO_MINUTE:
                case TypeCodes.INTERVAL_HOUR_TO_SECOND:
                case TypeCodes.INTERVAL_MINUTE_TO_SECOND:
                case TypeCodes.HUGESTRING:
                    return false;
                default:
                    throw new IllegalArgumentException(rb.msg(ADONetMessageKeysFields.TypeCoderMismatch,
                                  "WireDecoder.isPrimitiveType", ftype.ToString(), ToString()));
            }
        }

        /// <summary>
        /// Bytes a field occupies in the stream for flen elements, used both to wait for complete
        /// data and to size largeFieldBuffer. Primitives are sized with flen 1. For example, INT
        /// with flen 3 needs 12 bytes, and a 10-byte STRING with terminateUTF needs 11. checked
        /// arithmetic turns an oversized length into an OverflowException instead of a wrapped
        /// negative size.
        /// </summary>
        private int getPackedSize(byte ftype, int flen)
        {
            int columnSize;

            switch (ftype)
            {
                case TypeCodes.NULL:
                    columnSize = 0;
                    break;
                case TypeCodes.BYTE:
                case TypeCodes.BOOLEAN:
                    columnSize = flen;
                    break;
                case TypeCodes.SHORT:
                case TypeCodes.CHARACTER:
                    columnSize = checked(2 * flen);
                    break;
                case TypeCodes.INT:
                case TypeCodes.FLOAT:
                case TypeCodes.DECIMAL:
                    columnSize = checked(4 * flen);
                    break;
                case TypeCodes.LONG:
                case TypeCodes.DOUBLE:
                case TypeCodes.DECIMAL_LONG:
                case TypeCodes.DATETIME:
                case TypeCodes.SINGLE_TIMESTAMP:
                case TypeCodes.SINGLE_DATE:
                    columnSize = checked(8 * flen);
                    break;
                case TypeCodes.ZIGZAG_INT:
                // One byte per value is the minimum; the real size is only known while decoding.
                case TypeCodes.ZIGZAG_SHORT:
                case TypeCodes.ZIGZAG_LONG:
                    columnSize = flen;
                    break;
                case TypeCodes.DATE:
                case TypeCodes.TIME:
                case TypeCodes.TIMESTAMP:
                    if (this.stringDateDecoding)
                    {
                        columnSize = checked(flen + 1); // Null terminator
                    }
                    else
                    {
                        columnSize = checked(8 * flen);
                        // With nanoseconds, a single timestamp is 8 + 4 = 12 bytes: the long and
                        // the int that readDateTimeWithNanos reads.
                        if (this.enableNanosecond && ftype == TypeCodes.TIMESTAMP)
                        {
                            columnSize = checked(columnSize + 4);
                        }
                    }
                    break;
                case TypeCodes.STRING:
                case TypeCodes.NUMERIC:
                case TypeCodes.CURSOR:
                case TypeCodes.QNAME:
                case TypeCodes.ZIGZAG_ARRAY:
                case TypeCodes.INTERVAL_MONTH:
                case TypeCodes.INTERVAL_DAY:
                case TypeCodes.INTERVAL_HOUR:
                case TypeCodes.INTERVAL_MINUTE:
                case TypeCodes.INTERVAL_SECOND:
                case TypeCodes.INTERVAL_YEAR_TO_MONTH:
                case TypeCodes.INTERVAL_DAY_TO_HOUR:
                case TypeCodes.INTERVAL_DAY_TO_MINUTE:
                case TypeCodes.INTERVAL_DAY_TO_SECOND:
                case TypeCodes.INTERVAL_HOUR_TO_MINUTE:
                case TypeCodes.INTERVAL_HOUR_TO_SECOND:
                case TypeCodes.INTERVAL_MINUTE_TO_SECOND:
                    columnSize = checked(flen + (terminateUTF ? 1 : 0)); // Null terminator
                    break;
                case TypeCodes.ASCII:
                    columnSize = checked(flen + 1); // Null terminator
                    break;
                case TypeCodes.HUGESTRING:
                    {
                        // The null and repeat markers carry no bytes.
                        if (flen == -3 || flen == -4)
                        {
                            return 0;
                        }
                        columnSize = checked(flen + (terminateUTF ? 1 : 0)); // Null terminator
                        break;
                    }
                case TypeCodes.BINARY_TIMESTAMP:
                case TypeCodes.WIDE_TIMESTAMP:
                case TypeCodes.WIDE_TIME:
                case TypeCodes.WIDE_DATE:
                case TypeCodes.BYTEARRAY:
                case TypeCodes.BLOB:
                    columnSize = flen;
                    break;
                default:
                    throw new IllegalArgumentException(rb.msg(ADONetMessageKeysFields.TypeCoderMismatch,
                                  "WireDecoder.getPackedSize", ftype.ToString(), ToString()));
            }
            return columnSize;
        }

        /// <summary>
        /// Decodes one fixed-size value of the given type and returns it boxed; NULL consumes
        /// nothing and yields DBNull.Value. Multi-byte reads follow the buffer's byte order.
        /// </summary>
        private Object readPrimitiveField(ByteBuffer dbuf, int ftype)
        {
            Object o = null;
            switch (ftype)
            {
                case TypeCodes.NULL:
                    o = DBNull.Value;
                    break;
                case TypeCodes.BYTE:
                    o = dbuf.get();
                    break;
                case TypeCodes.SHORT:
                    o = dbuf.getShort();
                    break;
                case TypeCodes.INT:
                    o = dbuf.getInt();
                    break;
                case TypeCodes.FLOAT:
                    o = dbuf.getFloat();
                    break;
                case TypeCodes.BOOLEAN:
                    o = dbuf.get() != 0;
                    break;

                case TypeCodes.LONG:
                    o = dbuf.getLong();
                    break;
                case TypeCodes.DOUBLE:
                    o = dbuf.getDouble();
                    break;

                case TypeCodes.CHARACTER:
                    o = dbuf.getChar();
                    break;
                case TypeCodes.DECIMAL:
                    // The int counts ten-thousandths: multiplying by the decimal 0.0001 turns
                    // 12345 into 1.2345.
                    o = (decimal)dbuf.getInt() * new decimal(1, 0, 0, false, 4);
                    break;
                case TypeCodes.DECIMAL_LONG:
                    o = (decimal)dbuf.getLong() * new decimal(1, 0, 0, false, 4);
                    break;

                case TypeCodes.DATE:
                    o = readDateTime(dbuf);
                    break;
                case TypeCodes.TIME:
                    // Keeps only the time of day: whole days of ticks are dropped, so any date at
                    // 10:30 becomes 10:30:00.
                    o = new TimeSpan(readDateTime(dbuf).Ticks % TimeSpan.TicksPerDay);
                    break;
                case TypeCodes.TIMESTAMP:
                    o = this.enableNanosecond ? (Object)readDateTimeWithNanos(dbuf) : readDateTime(dbuf);
                    break;
                case TypeCodes.ZIGZAG_SHORT:
                    o = (short)readZigZagInt(dbuf);
                    break;
                case TypeCodes.ZIGZAG_INT:
                    o = readZigZagInt(dbuf);
                    break;
                case TypeCodes.ZIGZAG_LONG:
                    o = readZigZagLong(dbuf);
                    break;
                case TypeCodes.SINGLE_DATE:
                    {
                        // The first int is a day count. Adding 1 and later subtracting it means
                        // exactly that many days are added to DateTime's zero value advanced by
                        // 1899 years; a count of 0 gives the first day of that year.
                        int c = dbuf.getInt() + 1;
                        dbuf.getInt(); // time is ignored
                        DateTime ds = new DateTime();
                        GregorianCalendar cal = new GregorianCalendar();
                        ds = cal.AddYears(ds, 1899);
                        ds = cal.AddDays(ds, c - 1);
                        o = ds;
                    }
                    break;
                case TypeCodes.SINGLE_TIMESTAMP:
                    {
                        dbuf.getInt(); // date is ignored
                        // Converts the int to milliseconds as (v × 10 + 1) / 3: 300 gives 3001 / 3
                        // = 1000 ms.
                        int millis = (dbuf.getInt() * 10 + 1) / 3;
                        DateTime dt = new DateTime();
                        GregorianCalendar cal2 = new GregorianCalendar();
                        dt = cal2.AddYears(dt, 1899);
                        dt = cal2.AddMilliseconds(dt, millis);
                        o = dt;
                    }
                    break;
                case TypeCodes.DATETIME:
                    {
                        // Combines the day count of SINGLE_DATE with the millisecond conversion of
                        // SINGLE_TIMESTAMP.
                        int days = dbuf.getInt() + 1;
                        int millis = (dbuf.getInt() * 10 + 1) / 3;

                        DateTime dt = new DateTime();
                        GregorianCalendar cal2 = new GregorianCalendar();
                        dt = cal2.AddYears(dt, 1899);
                        dt = cal2.AddDays(dt, days - 1);
                        dt = cal2.AddMilliseconds(dt, millis);
                        o = dt;
                    }
                    break;
                default:
                    throw new IllegalArgumentException(rb.msg(ADONetMessageKeysFields.TypeCoderMismatch,
                                  "WireDecoder.readPrimitiveField", ftype.ToString(), ToString()));
            }
            return o;
        }

        /// <summary>
        /// Decodes a variable-length value of flen elements or bytes, starting at the buffer's
        /// position. Numeric types return a typed array; other types return a string, a parsed
        /// value or a wrapper. Callers make sure getPackedSize(ftype, flen) bytes are present
        /// first.
        /// </summary>
        private Object readArrayField(ByteBuffer bytebuf, int ftype, int flen)
        {
            Object o;
            switch (ftype)
            {
                case TypeCodes.BYTE:
                {
                    byte[] d = new byte[flen];
                    bytebuf.get(d, 0, flen);
                    o = d;
                }
                break;

                case TypeCodes.SHORT:
                {
                    short[] d = new short[flen];
                    for (int i = 0; i < flen; i++)
                    {
                        d[i] = bytebuf.getShort();
                    }
                    o = d;
                }
                break;
                case TypeCodes.INT:
                {
                    int[] d = new int[flen];
                    for (int i = 0; i < flen; i++)
                    {
                        d[i] = bytebuf.getInt();
                    }
                    o = d;
                }
                break;
                case TypeCodes.FLOAT:
                {
                    float[] d = new float[flen];
                    for (int i = 0; i < flen; i++)
                    {
                        d[i] = bytebuf.getFloat();
                    }
                    o = d;
                }
                break;
                case TypeCodes.BOOLEAN:
                {
                    bool[] d = new bool[flen];
                    for (int i = 0; i < flen; i++)
                    {
                        d[i] = bytebuf.get() != 0;
                    }
                    o = d;
                }
                break;
                case TypeCodes.CHARACTER:
                {
                    char[] d = new char[flen];
                    for (int i = 0; i < flen; i++)
                    {
                        d[i] = bytebuf.getChar();
                    }
                    o = d;
                }
                break;
                case TypeCodes.LONG:
                {
                    long[] d = new long[flen];
                    for (int i = 0; i < flen; i++)
                    {
                        d[i] = bytebuf.getLong();
                    }
                    o = d;
                }
                break;
                case TypeCodes.DOUBLE:
                {
                    double[] d = new double[flen];
                    for (int i = 0; i < flen; i++)
                    {
                        d[i] = bytebuf.getDouble();
                    }
                    o = d;
                }
                break;
                case TypeCodes.DATE:
                {
                    if (stringDateDecoding)
                    {
                        // NoCurrentDateDefault gives a time-only string DateTime's minimum date
                        // instead of today's. Unparseable text throws FormatException, which ends
                        // with the connection closed.
                        o = DateTime.Parse(readUTF(flen, bytebuf, this.terminateUTF), null, DateTimeStyles.NoCurrentDateDefault);
                    }
                    else
                    {
                        DateTime[] d = new DateTime[flen];
                        for (int i = 0; i < flen; i++)
                        {
                            d[i] = readDateTime(bytebuf);
                        }
                        o = d;
                    }
                }
                break;
                case TypeCodes.TIMESTAMP:
                {
                    if (stringDateDecoding)
                    {
                        o = DateTime.Parse(readUTF(flen, bytebuf, this.terminateUTF), null, DateTimeStyles.NoCurrentDateDefault);
                    }
                    else
                    {
                        DateTime[] d = new DateTime[flen];
                        if (this.enableNanosecond)
                        {
                            for (int i = 0; i < flen; i++)
                            {
                                d[i] = readDateTimeWithNanos(bytebuf);
                            }
                        }
                        else
                        {
                            for (int i = 0; i < flen; i++)
                            {
                                d[i] = readDateTime(bytebuf);
                            }
                        }

                        o = d;
                    }
                }
                break;
                case TypeCodes.TIME:
                {
                    if (stringDateDecoding)
                    {
                        // Text that is not a valid TimeSpan is returned as the raw string rather
                        // than failing.
                        var temp = readUTF(flen, bytebuf, this.terminateUTF);
                        TimeSpan time;
                        if (TimeSpan.TryParse(temp, out time))
                        {
                            o = time;
                        }
                        else
                        {
                            o = temp;
                        }
                    }
                    else
                    {
                        TimeSpan[] d = new TimeSpan[flen];
                        for (int i = 0; i < flen; i++)
                        {
                            DateTime temp = readDateTime(bytebuf);
                            d[i] = new TimeSpan(temp.Ticks % TimeSpan.TicksPerDay);
                        }
                        o = d;
                    }
                }
                break;
                case TypeCodes.WIDE_DATE:
                {
                    // Bytes are UTF-16 little-endian pairs. Characters are kept up to and
                    // including the first space, so a date followed by a time keeps only the date
                    // part; text that does not parse is returned as a string.
                    char[] cArray = new char[flen / 2];
                    var bytes = new byte[flen];
                    bytebuf.get(bytes, 0, flen);
                    string str = null;
                    int charCount = 0;
                    for (int i = 0; i < flen; i += 2)
                    {
                        if (SpaceChar == (cArray[charCount++] = (char)(bytes[i] | (bytes[i + 1] & 0xFF) << 8)))
                        {
                            str = new String(cArray, 0, charCount);
                            break;
                        }
                    }
                    if (str == null)
                    {
                        str = new String(cArray);
                    }

                    DateTime temp;
                    if (DateTime.TryParse(str, null, DateTimeStyles.NoCurrentDateDefault, out temp))
                    {
                        o = temp;
                    }
                    else
                    {
                        o = str;
                    }
                }
                break;
                case TypeCodes.WIDE_TIMESTAMP:
                    {
                        // Same UTF-16 little-endian decoding, but every character is kept.
                        char[] cArray = new char[flen / 2];
                    var bytes = new byte[flen];
                    bytebuf.get(bytes, 0, flen);
                    string str;
                    int charCount = 0;
                    for (int i = 0; i < flen; i += 2)
                    {
                        cArray[charCount++] = ((char)(bytes[i] | (bytes[i + 1] & 0xFF) << 8));
                    }
                        str = new String(cArray);

                        DateTime temp;
                        if (DateTime.TryParse(str, null, DateTimeStyles.NoCurrentDateDefault, out temp))
                        {
                            o = temp;
                        }
                        else
                        {
                            o = str;
                        }
                    }
                    break;
                case TypeCodes.WIDE_TIME:
                    {
                        // Keeps the text after the last space, so text of the form "<date>
                        // 10:11:12" yields "10:11:12" before parsing; text that does not parse is
                        // returned as a string.
                        char[] cArray = new char[flen / 2];
                    var bytes = new byte[flen];
                    bytebuf.get(bytes, 0, flen);
                    string str = null;
                    int offset = -1;
                    int charCount = 0;
                    for (int i = 0; i < flen; i += 2)
                    {
                        if (SpaceChar == (cArray[charCount++] = (char)(bytes[i] | (bytes[i + 1] & 0xFF) << 8)))
                        {
                            offset = charCount;
                        }
                    }
                    str = offset == -1 ? new String(cArray) : new String(cArray, offset, cArray.Length - offset);

                        TimeSpan temp;
                        if (TimeSpan.TryParse(str, out temp))
                        {
                            o = temp;
                        }
                        else
                        {
                            o = str;
                        }
                    }
                    break;
                case TypeCodes.BINARY_TIMESTAMP:
                {
                    // Reads directly from the backing array at the current position, then moves
                    // the position past flen bytes at the end. Bytes 0 and 1 each carry 100 added:
                    // the pair (120, 107) gives 20 × 100 + 7.
                    var bytes = bytebuf.array();
                    var start = bytebuf.position();
                    // Bytes 7–10 form a big-endian int, added as ticks after dividing by 100; it
                    // is present only when flen is at least 11.
                    int ints = flen < 11 ? 0 : ((bytes[start + 10] & 0xFF) + ((bytes[start + 9] & 0xFF) << 8) + ((bytes[start + 8] & 0xFF) << 16) + (bytes[start + 7] << 24));
                    int year = ((bytes[start] & 0xFF) - 100) * 100 + ((bytes[start + 1] & 0xFF) - 100);
                    // The 13-byte form also adds (byte 11 − 20) hours and (byte 12 − 60) minutes.
                    // In both forms, month and day are taken as stored, while hour, minute and
                    // second have 1 subtracted.
                    if (flen == 13)
                    {
                        var dt = (new GregorianCalendar()).ToDateTime(year, bytes[start + 2], bytes[start + 3], bytes[start + 4] - 1, bytes[start + 5] - 1, bytes[start + 6] - 1, 0);
                        dt = dt.AddHours(bytes[start + 11] - 20);
                        dt = dt.AddMinutes(bytes[start + 12] - 60);
                        dt = dt.AddTicks(ints / 100);
                        o = dt;
                    }
                    else
                    {
                        var dt = (new GregorianCalendar()).ToDateTime(year, bytes[start + 2] & 0xFF, bytes[start + 3] & 0xFF, (bytes[start + 4] & 0xFF) - 1, (bytes[start + 5] & 0xFF) - 1, (bytes[start + 6] & 0xFF) - 1, 0);
                        dt = dt.AddTicks(ints / 100);
                        o = dt;
                    }
                    bytebuf.position(start + flen);
                    break;
                }
                case TypeCodes.NUMERIC:
                {
                    var str = readUTF(flen, bytebuf, this.terminateUTF);
                    decimal result;
                    // Returns a decimal only when its default text is as long as the input. So
                    // "1.50" becomes 1.50m with its scale kept, while "0012" stays a string
                    // because 12 is shorter. Text that does not parse also stays a string.
                    if (decimal.TryParse(str, out result))
                    {
                        if(result.ToString().Length == str.Length)
                        {
                            o = result;
                        }
                        else
                        {
                            o = str;
                        }
                    }
                    else
                    {
                        o = str;
                    }
                }
                    break;

                case TypeCodes.STRING:
                case TypeCodes.ZIGZAG_ARRAY:
                case TypeCodes.QNAME:
                {
                        o = readUTF(flen, bytebuf, this.terminateUTF);
                }
                break;
                case TypeCodes.HUGESTRING:
                    {
                        // -3 is a null value, and -4 repeats the value in the same column of the
                        // last completed row; neither consumes bytes.
                        if (flen == -3)
                        {
                            return null;
                        }
                        else if (flen == -4)
                        {
                            return (string)((object[])this.rows[this.rows.Count - 1])[this.fields.Count];
                        }
                        else
                        {    
                            o = readUTF(flen, bytebuf, this.terminateUTF);
                        }
                    }
                    break;
                case TypeCodes.CURSOR:
                    o = new CursorId(readUTF(flen, bytebuf, this.terminateUTF));
                    break;
                case TypeCodes.BYTEARRAY:
                    {
                        var bytes = new byte[flen];
                        bytebuf.get(bytes, 0, bytes.Length);
                        o = bytes;
                    }
                    break;
                case TypeCodes.BLOB:
                    {
                        var bytes = new byte[flen];
                        bytebuf.get(bytes, 0, bytes.Length);
                        o = bytes;
                    }
                    break;
                case TypeCodes.INTERVAL_YEAR:
                case TypeCodes.INTERVAL_MONTH:
                case TypeCodes.INTERVAL_DAY:
                case TypeCodes.INTERVAL_HOUR:
                case TypeCodes.INTERVAL_MINUTE:
                case TypeCodes.INTERVAL_SECOND:
                case TypeCodes.INTERVAL_YEAR_TO_MONTH:
                case TypeCodes.INTERVAL_DAY_TO_HOUR:
                case TypeCodes.INTERVAL_DAY_TO_MINUTE:
                case TypeCodes.INTERVAL_DAY_TO_SECOND:
                case TypeCodes.INTERVAL_HOUR_TO_MINUTE:
                case TypeCodes.INTERVAL_HOUR_TO_SECOND:
                case TypeCodes.INTERVAL_MINUTE_TO_SECOND:
                    // Both the interval type code and the raw text are passed to IntervalImpl.
                    o = new IntervalImpl(ftype, readUTF(flen, bytebuf, this.terminateUTF));
                    break;
                default:
                    throw new IllegalArgumentException(rb.msg(ADONetMessageKeysFields.TypeCoderMismatch,
                                  "WireDecoder.readArrayField", ftype.ToString(), ToString()));
            }
            return o;
        }
        /// <summary>
        /// SpaceChar ends or splits the wide date and time strings; NullChar is compared with each
        /// byte in readUTF.
        /// </summary>
        const char NullChar = '\0';
        const char SpaceChar = ' ';
        /// <summary>
        /// Decodes utflen bytes of one-, two- and three-byte UTF-8 sequences into UTF-16
        /// characters, then optionally consumes the terminator byte. It throws
        /// UTFDataFormatException on a raw zero byte, a four-byte or continuation lead byte, a bad
        /// continuation byte, or a sequence that crosses utflen. For example, 0xC3 0xA9 becomes
        /// (0x03 &lt;&lt; 6) | 0x29 = U+00E9. A zero length still consumes the terminator when
        /// required.
        /// </summary>
        private String readUTF(int utflen, ByteBuffer bytebuf, bool terminator)
        {
            if (utflen == 0)
            {
                if (terminator) bytebuf.get(); // Consume <NULL>
                return EMPTY_STRING;
            }

            StringBuilder buf = new StringBuilder();
            int c, char2, char3;
            int count = 0;
            while (count < utflen)
            {
                c = bytebuf.get() & 0xff;
                // c is an int compared with the character '\0', so this matches a zero byte.
                if (c == NullChar)
                {
                    throw new UTFDataFormatException(rb.msg(ADONetMessageKeysFields.StringDecodingError, buf.ToString(), ToString()));
                }
                // The high nibble selects the sequence length: 0–7 is one byte, 12–13 two bytes,
                // 14 three bytes.
                switch (c >> 4)
                {
                    case 0:
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 5:
                    case 6:
                    case 7:
                        /* 0xxxxxxx*/
                        count++;
                        buf.Append((char)c);
                        break;
                    case 12:
                    case 13:
                        /* 110x xxxx   10xx xxxx*/
                        count += 2;
                        if (count > utflen)
                        {
                            throw new UTFDataFormatException(rb.msg(ADONetMessageKeysFields.StringDecodingError, buf.ToString(), ToString()));
                        }
                        char2 = bytebuf.get();
                        if ((char2 & 0xC0) != 0x80)
                        {
                            throw new UTFDataFormatException(rb.msg(ADONetMessageKeysFields.StringDecodingError, buf.ToString(), ToString()));
                        }
                        buf.Append((char)(((c & 0x1F) << 6) | (char2 & 0x3F)));
                        break;
                    case 14:
                        /* 1110 xxxx  10xx xxxx  10xx xxxx */
                        count += 3;
                        if (count > utflen)
                        {
                            throw new UTFDataFormatException(rb.msg(ADONetMessageKeysFields.StringDecodingError, buf.ToString(), ToString()));
                        }
                        char2 = bytebuf.get();
                        char3 = bytebuf.get();
                        if (((char2 & 0xC0) != 0x80) || ((char3 & 0xC0) != 0x80))
                        {
                            throw new UTFDataFormatException(rb.msg(ADONetMessageKeysFields.StringDecodingError, buf.ToString(), ToString()));
                        }
                        buf.Append((char)(((c & 0x0F) << 12) | ((char2 & 0x3F) << 6) | ((char3 & 0x3F) << 0)));
                        break;
                    default:
                        /* 10xx xxxx  110x xxxx 1111 xxxx*/
                        throw new UTFDataFormatException(rb.msg(ADONetMessageKeysFields.StringDecodingError, buf.ToString(), ToString()));
                }
            }
            if (terminator) bytebuf.get(); // Consume <NULL>
            return buf.ToString();
        }

        /// <summary>
        /// Collects the tokens left after name, id and key; the array is empty when there are none.
        /// </summary>
        private static String[] stringArray(StringTokenizer st)
        {
            String[] a = new String[st.countTokens()];
            int one = 0;
            while (st.hasMoreTokens())
                a[one++] = (String)st.nextToken();
            return a;
        }

        /// <summary>
        /// Provides debug-oriented dump of the WireDecoder's state.
        /// </summary>
        public override String ToString()
        {
            // Included in corruption and decoding error messages, so each nullable member is
            // checked first; this lets it work in any state, including after close.
            String newLine = Environment.NewLine;
            StringBuilder buf = new StringBuilder(base.ToString() + newLine
                + "  dbuf.position=" + (dbuf != null ? dbuf.position().ToString() : "null") + newLine
                + "  command=" + command + newLine
                + "  cmdbuf=" + (cmdbuf != null ? cmdbuf.ToString() : null) + newLine
                + "  cmdValidated=" + cmdValidated.ToString());
            
            if (rows != null)
            {
                buf.Append(newLine + "  rows:");
                AppendRows(buf, rows);
            }
            else
            {
                buf.Append(newLine + "  rows=null");
            }
            
            if (fields != null)
            {
                buf.Append(newLine + "  fields:");
                AppendFields(buf, fields);
            }
            else
            {
                buf.Append(newLine + "  fields=null");
            }
            
            buf.Append(newLine + "  readingRow=" + readingRow.ToString() + newLine
                + "  ftype=" + ftype.ToString() + newLine
                + "  flen=" + flen.ToString() + newLine
                + "  largeFieldBuffer=" + (largeFieldBuffer != null ? largeFieldBuffer.ToString() : null) + newLine
                + "  bytesRead=" + bytesRead.ToString() + newLine
                + "  protocolVersion=" + this.protocolVersion
                );

            return buf.ToString();
        }

        /// <summary>
        /// Lists each stored row and its values by index; a null row is printed as null.
        /// </summary>
        private static void AppendRows(StringBuilder buf, ArrayList r)
        {
            String newLine = Environment.NewLine;

            for (int i = 0; i < r.Count; i++)
            {
                Object row = r[i];
                if (row != null)
                {
                    buf.Append(newLine + "  row[" + i.ToString() + "]:");
                    AppendObjects(buf, (Object[]) row);

                }
                else
                {
                    buf.Append(newLine + "  row[" + i.ToString() + "]=null");
                }
            }
        }

        /// <summary>
        /// Prints each pending field with its runtime type name, or null.
        /// </summary>
        private static void AppendFields(StringBuilder buf, ArrayList f)
        {
            String newLine = Environment.NewLine;

            for (int i = 0; i < f.Count; i++)
            {
                Object field = f[i];
                buf.Append(newLine + "    f[" + i.ToString() + "]=" 
                           + (field == null ? "null" : field.GetType().FullName + " => " + field));
            }
        }

        /// <summary>
        /// Prints each value of one row with its runtime type name, or null.
        /// </summary>
        private static void AppendObjects(StringBuilder buf, Object[] objs)
        {
            String newLine = Environment.NewLine;

            for (int i = 0; i < objs.Length; i++)
            {
                Object obj = objs[i];
                buf.Append(newLine + "    o[" + i.ToString() + "]=" 
                           + (obj == null ? "null" : obj.GetType().FullName + " => " + obj));
            }
        }
    }
}
