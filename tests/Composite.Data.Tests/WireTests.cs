/*
 * Round-trips commands through the client's own WireEncoder and WireDecoder without a socket, and
 * also checks the parameter collection and a closed connection. LoopbackConnection plays the
 * channel: every byte the encoder writes lands in Sent, and Receive or ReceiveInChunks replays
 * Sent into the decoder. The decoder's callbacks then store the parsed header, args and rows, or
 * the error, on that same object for the asserts. A test must therefore write a whole command and
 * call sendCommand before it receives, because the decoder only sees bytes already in Sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Composite.Data.Common;
using Composite.Data.CompositeClient;
using Xunit;

namespace Composite.Data.Tests
{
    /// <summary>
    /// A channel whose writes are kept in memory, so that what WireEncoder sends can be fed to
    /// WireDecoder as if the server had sent it back.
    /// </summary>
    internal sealed class LoopbackConnection : ChannelConnection
    {
        /// <summary>
        /// Every byte written, in order. Both receive methods replay it from the start, so one
        /// connection carries one command.
        /// </summary>
        public readonly List<byte> Sent = new List<byte>();
        /// <summary>
        /// Set by the callbacks below. Error keeps the first error or close reason, so null after
        /// receiving means no error path ran.
        /// </summary>
        public string Name, Session, Request, Error;
        public string[] Args;
        public object[] Fields;
        public object[][] Rows;

        public LoopbackConnection()
        {
            logger = LogManager.GetLogger(LoggerFields.OFF, "");
            // The encoder writes back through this object's write override, and the decoder
            // reports through commandParsed, commandError and registerForClose.
            encoder = new WireEncoder(this);
            decoder = new LoopbackDecoder(this);
        }

        public WireEncoder Encoder { get { return encoder; } }

        /// <summary>
        /// Drains the whole buffer and reports every byte as written, so from the encoder's side
        /// each write completes in full.
        /// </summary>
        public override int write(ByteBuffer dbuf)
        {
            int n = dbuf.remaining();
            for (int i = 0; i < n; i++)
            {
                Sent.Add(dbuf.get());
            }
            return n;
        }

        public void Receive()
        {
            // Sized to exactly what was sent, so the decoder gets the whole command in a single
            // Process call.
            ByteBuffer bb = ByteBuffer.allocate(Sent.Count);
            foreach (byte b in Sent)
            {
                bb.put(b);
            }
            // Flipped so the decoder reads from the first copied byte up to the last one.
            bb.flip();
            ((LoopbackDecoder) decoder).Process(bb);
        }

        /// <summary>
        /// Feeds what was sent through a read buffer of the decoder's size, as processInput does
        /// with a socket, and stops when the buffer is full and decoding takes nothing from it.
        /// </summary>
        public void ReceiveInChunks()
        {
            // With the 20006-byte array field of ArrayLargerThanTheReadBufferIsDecoded, the first
            // pass holds 16000 bytes and cannot contain the whole command. The decoder must take
            // part of the field and be fed the rest on later passes.
            ByteBuffer bb = ByteBuffer.allocate(16000);
            int next = 0;
            while (next < Sent.Count && bb.hasRemaining())
            {
                while (next < Sent.Count && bb.hasRemaining())
                {
                    bb.put(Sent[next++]);
                }
                bb.flip();
                ((LoopbackDecoder) decoder).Process(bb);
                // Bytes the decoder left are moved to the front and kept for the next pass. If it
                // took everything, the buffer starts empty again.
                if (bb.hasRemaining()) bb.compact(); else bb.clear();
            }
        }

        /// <summary>
        /// Only the last parsed command is kept: each call overwrites all six fields, and bytesRead
        /// is not stored.
        /// </summary>
        public override void commandParsed(string responseName, string sessionId, string requestId, string[] args, object[] fields, object[][] rows, long bytesRead)
        {
            Name = responseName; Session = sessionId; Request = requestId; Args = args; Fields = fields; Rows = rows;
        }

        public override void commandError(string msg) { Error = msg; }
        public override void channelClosePending(Exception cause) { }
        public override void channelCloseFinish() { }
        /// <summary>
        /// Keeps a message already set by commandError; otherwise it records the cause's message or
        /// "closed". A close without a prior error still leaves Error non-null.
        /// </summary>
        public override void registerForClose(Exception cause) { Error = Error ?? (cause == null ? "closed" : cause.Message); }
    }

    internal sealed class LoopbackDecoder : WireDecoder
    {
        public LoopbackDecoder(ChannelConnection connection) : base(connection) { }
        /// <summary>
        /// Exposes the inherited processData so the loopback can push bytes in directly.
        /// </summary>
        public void Process(ByteBuffer bb) { processData(bb); }
    }

    public class WireTests
    {
        [Fact]
        public void EncodedCommandDecodesToTheSameHeaderArgsAndRows()
        {
            var connection = new LoopbackConnection();
            WireEncoder encoder = connection.Encoder;
            // Response name, session id and request id, read back as Name, Session and Request.
            encoder.writeHeader("exec", "7", "42");
            encoder.writeArg("autocommit=true");
            // An int argument comes back as the string "100", as the args assert below expects.
            encoder.writeArg(100);
            encoder.writeRow();
            encoder.writeInt(-123456);
            // Text outside ASCII checks that such characters come back unchanged.
            encoder.writeString("grüße");
            encoder.writeDouble(2.5);
            // A null field decodes to DBNull.Value, not to null, as the row assert below shows.
            encoder.writeNull();
            encoder.writeRow();
            encoder.writeLong(1L << 40);
            encoder.writeBoolean(true);
            // A value far longer than the others checks that a large string field survives the
            // round trip intact.
            encoder.writeString(new string('x', 20000));
            encoder.writeNull();
            encoder.sendCommand();

            connection.Receive();

            Assert.Null(connection.Error);
            Assert.Equal("exec", connection.Name);
            Assert.Equal("7", connection.Session);
            Assert.Equal("42", connection.Request);
            Assert.Equal(new[] { "autocommit=true", "100" }, connection.Args);
            Assert.Equal(2, connection.Rows.Length);
            Assert.Equal(new object[] { -123456, "grüße", 2.5, DBNull.Value }, connection.Rows[0]);
            Assert.Equal(1L << 40, connection.Rows[1][0]);
            Assert.Equal(true, connection.Rows[1][1]);
            Assert.Equal(new string('x', 20000), connection.Rows[1][2]);
        }

        [Fact]
        public void ArrayLargerThanTheReadBufferIsDecoded()
        {
            var connection = new LoopbackConnection();
            connection.Encoder.writeHeader("exec", "7", "42");
            connection.Encoder.writeRow();
            // Pushes the buffered header and row marker into Sent first, so the raw field bytes
            // written next follow them in order.
            connection.Encoder.flush();
            var data = new byte[20000];
            // A nonzero last byte makes a lost or zero-filled tail fail the equality check at the
            // end.
            data[19999] = 5;
            ByteBuffer field = ByteBuffer.allocate(6 + data.Length);
            // A hand-built field: type code LARGEARRAY, element type BYTE, a four-byte length,
            // then the bytes. That is 1 + 1 + 4 + 20000 = 20006, which is why the buffer is 6 +
            // data.Length.
            field.put(TypeCodes.LARGEARRAY).put(TypeCodes.BYTE).putInt(data.Length).put(data, 0, data.Length);
            field.flip();
            // Written straight to the connection, past the encoder, so Sent holds this field
            // between the row marker and what sendCommand adds.
            connection.write(field);
            connection.Encoder.sendCommand();

            // Chunked, so the field has to be decoded across more than one pass of the 16000-byte
            // buffer.
            connection.ReceiveInChunks();

            Assert.Null(connection.Error);
            Assert.Equal("exec", connection.Name);
            Assert.Equal(data, connection.Rows[0][0]);
        }

        [Fact]
        public void TimestampWithNanosecondsFitsAtTheEndOfTheWriteBuffer()
        {
            // AddTicks(4567) adds 456.7 microseconds beyond the milliseconds (4567 ticks of 100
            // ns). Only nanosecond mode, set below, carries that part.
            var value = new DateTime(2024, 5, 6, 7, 8, 9, 123, DateTimeKind.Utc).AddTicks(4567);
            // Some number of one-byte nulls leaves between 9 and 12 bytes free before the timestamp.
            for (int nulls = 15960; nulls < 16000; nulls++)
            {
                var connection = new LoopbackConnection();
                connection.setEnableNanosecond(true);
                connection.setSameTimezone(true);
                connection.Encoder.writeHeader("exec", "7", "42");
                connection.Encoder.writeRow();
                for (int i = 0; i < nulls; i++)
                {
                    // Forty iterations, each starting the timestamp one byte later, so one of them
                    // lands it across the buffer's end.
                    connection.Encoder.writeNull();
                }
                connection.Encoder.writeTimestamp(value);
                connection.Encoder.sendCommand();

                connection.Receive();

                Assert.Null(connection.Error);
                // The timestamp sits at index nulls, after that many null fields. It is converted
                // to UTC before it is compared with the UTC value written.
                Assert.Equal(value, ((DateTime) connection.Rows[0][nulls]).ToUniversalTime());
            }
        }

        [Fact]
        public void UnknownCommandIsReportedAndClosesTheChannel()
        {
            var connection = new LoopbackConnection();
            connection.Encoder.writeHeader("bogus", "1", "1");
            connection.Encoder.sendCommand();

            connection.Receive();

            // Name stays null because commandParsed was never called for the unknown command; only
            // the error and close path ran.
            Assert.Null(connection.Name);
            Assert.NotNull(connection.Error);
        }

        [Fact]
        public void ParametersKeepTheirOneBasedPositionsAsTheCollectionChanges()
        {
            var command = new CompositeCommand("select * from t where a = :a and b = :b");
            CompositeParameterCollection parameters = command.Parameters;
            parameters.BindByName = true;
            CompositeParameter a = parameters.Add(":a", 1);
            CompositeParameter b = parameters.Add(":b", "two");
            // The database type is inferred from the value: an int gives INTEGER, and a string
            // gives VARCHAR with DbType.String.
            Assert.Equal(CompositeDbType.INTEGER, a.CompositeDbType);
            Assert.Equal(CompositeDbType.VARCHAR, b.CompositeDbType);
            Assert.Equal(DbType.String, b.DbType);

            var x = new CompositeParameter(":x", CompositeDbType.DATE);
            parameters.Insert(0, x);
            // ColumnIndex is one-based and follows the list position. Inserting at 0 pushes a from
            // 1 to 2, and b from 2 to 3.
            Assert.Equal(1, x.ColumnIndex);
            Assert.Equal(2, a.ColumnIndex);
            Assert.Equal(3, b.ColumnIndex);

            parameters.Remove(a);
            // Removing a, at position 2, moves b from 3 back to 2, and the name lookup still
            // returns the same object.
            Assert.Equal(2, b.ColumnIndex);
            Assert.Same(b, parameters[":b"]);
        }

        [Fact]
        public void ParameterSetThroughTheIndexerTakesThePositionOfTheOneItReplaces()
        {
            var command = new CompositeCommand("select * from t where a = :a and b = :b");
            CompositeParameterCollection parameters = command.Parameters;
            parameters.BindByName = true;
            parameters.Add(":a", 1);
            parameters.Add(":b", "two");

            var c = new CompositeParameter(":c", CompositeDbType.VARCHAR);
            // Index 1 is the second slot, held by :b. So c takes ColumnIndex 2 and is then found
            // by its own name.
            parameters[1] = c;

            Assert.Equal(2, c.ColumnIndex);
            Assert.Same(c, parameters[":c"]);
        }

        [Fact]
        public void ClosedConnectionRefusesWork()
        {
            var connection = new CompositeConnection("host=127.0.0.1;port=9401;domain=composite;dataSource=ds;user=u;password=p");
            Assert.Equal(ConnectionState.Closed, connection.State);
            // DataSource comes from the connection string, so it is readable before any open.
            Assert.Equal("ds", connection.DataSource);
            // Both need an open connection: while State is Closed they throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => connection.BeginTransaction());
            Assert.Throws<InvalidOperationException>(() => connection.ServerVersion);
        }
    }
}
