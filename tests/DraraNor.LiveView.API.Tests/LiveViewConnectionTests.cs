/*
 * Exercises the LiveView client end to end against LiveViewStandIn, an HTTP server on the loopback
 * address. Each test opens a connection through LiveViewConnectionFactory, checks the XML requests
 * the server recorded through RequestsNamed, and feeds the client binary query-stream messages
 * with Push. Those messages are built with BinaryWriter, so numbers are little-endian and strings
 * are length-prefixed. Each message begins with a message type byte and the short query id that
 * the client put on its exec-query request, which QueryId reads back. Stream messages are handled
 * on a client thread, so results are awaited through events, each wait bounded by WAIT.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DraraNor.SB;
using Xunit;
using Tuple = DraraNor.SB.Tuple;

namespace DraraNor.LiveView.API.Tests
{
    /// <summary>
    /// The LiveView client against a stand-in server on 127.0.0.1: the requests it builds, and
    /// the answers and query stream it reads.
    /// </summary>
    public class LiveViewConnectionTests
    {
        /// <summary>
        /// Upper bound for each wait on a stream event, so a lost message shows as a failed assert
        /// rather than a hung test.
        /// </summary>
        private static readonly TimeSpan WAIT = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Built from the same schema XML the server sends in BEGIN_SNAPSHOT, so rows serialized
        /// here have the layout the client parses.
        /// </summary>
        private static readonly Schema ROW_SCHEMA = new Schema(LiveViewStandIn.QUERY_SCHEMA);

        private static ILiveViewConnection Connect(LiveViewStandIn server)
        {
            return LiveViewConnectionFactory.GetConnection(new ConnectionConfig(server.URI));
        }

        /// <summary>
        /// Little-endian, matching the streaming_binary_little client type that the connect test
        /// asserts. Key tuples reuse this with item null and qty 0, where only id matters.
        /// </summary>
        private static byte[] Row(long id, string item, int qty)
        {
            Tuple t = ROW_SCHEMA.CreateTuple();
            t.SetLong("id", id);
            t.SetString("item", item);
            t.SetInt("qty", qty);
            return t.Serialize(ByteOrder.LITTLE_ENDIAN);
        }

        /// <summary>
        /// Length-prefixed: BinaryWriter writes the int as four little-endian bytes, then the
        /// serialized tuple follows.
        /// </summary>
        private static void WriteTuple(BinaryWriter w, byte[] data)
        {
            w.Write(data.Length);
            w.Write(data);
        }

        private static short QueryId(LiveViewStandIn server)
        {
            // The client chooses qid and sends it as an attribute. Last picks the newest query
            // when a test runs more than one.
            return short.Parse((string)server.RequestsNamed("exec-query").Last().Attribute("qid"));
        }

        [Fact]
        public void ConnectAndListTables_DescribesTablesFromTheServer()
        {
            using (LiveViewStandIn server = new LiveViewStandIn())
            using (ILiveViewConnection conn = Connect(server))
            {
                // The factory returns a connected client, so the connect request is already
                // recorded by the time of the asserts.
                Assert.True(conn.IsConnected());
                XElement connect = server.RequestsNamed("connect").Single();
                Assert.Equal("streaming_binary_little", (string)connect.Attribute("client-type"));
                // The client-capabilities GET is made while connecting, carrying the client's
                // capabilities in its query string.
                Assert.Contains(server.Gets, g => g.StartsWith("/lv/client/client-capabilities.xml?client-capabilities="));
                // The connection-info reply names SeparatelyTransmittedExtendedKeys next to names
                // the client has no enum value for. The connect still succeeds, and PUBLISH_V2,
                // never named, is false.
                Assert.True(conn.HasServerCapability(ServerCapability.ACCEPTS_SEPARATELY_TRANSMITTED_EXTENDED_KEYS));
                Assert.False(conn.HasServerCapability(ServerCapability.PUBLISH_V2));

                ITable table = conn.ListTables().Single();

                // The client asks for internal fields, so the reply carries TABLE_SCHEMA with its
                // extra internal long field. Yet Fields below lists only the three visible ones.
                Assert.Equal("true", (string)server.RequestsNamed("describe-tables").Single().Attribute("include-internal-fields"));
                Assert.Equal("Orders", table.Name);
                Assert.Equal("Open orders", table.Description);
                Assert.Equal(new[] { "id", "item", "qty" }, table.Fields.Select(f => f.Name));
                Assert.Equal(DataType.INT, table.Fields[2].DataType);
                Assert.Equal("id", table.KeyFields.Single().Name);
                // The server's capability text also holds NOT_A_CAPABILITY and a space after a
                // comma. SetEquals shows the unknown name is dropped and the spacing is ignored.
                Assert.True(table.QueryLanguages.SetEquals(new[] { LiveViewQueryLanguage.LIVEVIEW, LiveViewQueryLanguage.SQL }));
                Assert.True(table.Capabilities.SetEquals(new[] { TableCapability.SNAPSHOT, TableCapability.CONTINUOUS }));
                // The binary stream GET carried the session cookie that was set on the connect
                // reply.
                Assert.True(server.StreamHadSessionCookie);
            }
        }

        [Fact]
        public void SnapshotQuery_DecodesTheRowsOfTheQueryStream()
        {
            using (LiveViewStandIn server = new LiveViewStandIn())
            using (ILiveViewConnection conn = Connect(server))
            {
                EventBasedQueryResult result = new EventBasedQueryResult();
                ManualResetEvent ended = new ManualResetEvent(false);
                // A ManualResetEvent stays set, so the wait below succeeds even if the snapshot
                // ends before the wait starts.
                result.EndSnapshotEvent += (s, e) => ended.Set();
                QueryConfig config = new QueryConfig { QueryString = "SELECT * FROM Orders WHERE qty > 1", QueryType = QueryConfig.QueryTypes.SNAPSHOT };

                IQuery query = conn.ExecuteQuery(config, result);

                XElement exec = server.RequestsNamed("exec-query").Single();
                // The query text travels as the element's content, not as an attribute.
                Assert.Equal("SELECT * FROM Orders WHERE qty > 1", exec.Value);
                Assert.Null(exec.Attribute("snapshot-only")); // true is the default, left out
                Assert.True(query.IsOpen);
                short qid = QueryId(server);
                // BinaryWriter.Write(string) puts a length prefix before the UTF-8 schema text,
                // which is how the client has to read it.
                server.Push(w => { w.Write(LiveViewStandIn.BEGIN_SNAPSHOT); w.Write(qid); w.Write(LiveViewStandIn.QUERY_SCHEMA); });
                // Layout: type, qid, a long tuple id, then the length-prefixed row. Tuple ids 11
                // and 12 become the keys of result.Tuples.
                server.Push(w => { w.Write(LiveViewStandIn.TUPLE_ADDED); w.Write(qid); w.Write(11L); WriteTuple(w, Row(1, "pears", 3)); });
                server.Push(w => { w.Write(LiveViewStandIn.TUPLE_ADDED); w.Write(qid); w.Write(12L); WriteTuple(w, Row(2, "plums", 5)); });
                server.Push(w => { w.Write(LiveViewStandIn.END_SNAPSHOT); w.Write(qid); });

                Assert.True(ended.WaitOne(WAIT));
                // Keys are sorted because the dictionary gives no order.
                Assert.Equal(new long[] { 11, 12 }, result.Tuples.Keys.OrderBy(k => k));
                Assert.Equal("pears", result.Tuples[11].GetString("item"));
                Assert.Equal(5, result.Tuples[12].GetInt("qty"));
                Assert.Equal(2L, result.Tuples[12].GetLong("id"));
                // The fields match QUERY_SCHEMA, which is sent both in the exec-query reply and in
                // BEGIN_SNAPSHOT.
                Assert.Equal(new[] { "id", "item", "qty" }, query.Fields.Select(f => f.Name));
            }
        }

        [Fact]
        public void ContinuousQuery_KeyedRowsAreUpdatedAndRemovedAndCloseCancels()
        {
            using (LiveViewStandIn server = new LiveViewStandIn())
            using (ILiveViewConnection conn = Connect(server))
            {
                EventBasedQueryResult result = new EventBasedQueryResult();
                // An AutoResetEvent clears on each successful wait, so each WaitOne below consumes
                // one signal: end of snapshot, the update, then the removal. Added rows raise no
                // signal, having no handler.
                AutoResetEvent changed = new AutoResetEvent(false);
                result.EndSnapshotEvent += (s, e) => changed.Set();
                result.TupleUpdated += (s, e) => changed.Set();
                result.TupleRemoved += (s, e) => changed.Set();
                // Table alone, with no query text, makes the client build SELECT * FROM Orders.
                IQuery query = conn.ExecuteQuery(new QueryConfig { Table = "Orders", QueryType = QueryConfig.QueryTypes.LIVEVIEW }, result);

                XElement exec = server.RequestsNamed("exec-query").Single();
                Assert.Equal("SELECT * FROM Orders", exec.Value);
                Assert.Equal("false", (string)exec.Attribute("snapshot-only"));
                // A LIVEVIEW query keeps running after its snapshot, so snapshot-only is false.
                Assert.Equal("SNAPSHOT_AND_CONTINUOUS", (string)exec.Attribute("query-type"));
                short qid = QueryId(server);
                // rows without a server tuple id (0) are named by their key tuple, sent apart
                server.Push(w => { w.Write(LiveViewStandIn.BEGIN_SNAPSHOT); w.Write(qid); w.Write(LiveViewStandIn.QUERY_SCHEMA); });
                // Layout: type, qid, tuple id 0, the key tuple (here only id 1 matters), then the
                // full row, each tuple length-prefixed.
                server.Push(w => { w.Write(LiveViewStandIn.TUPLE_ADDED); w.Write(qid); w.Write(0L); WriteTuple(w, Row(1, null, 0)); WriteTuple(w, Row(1, "pears", 3)); });
                server.Push(w => { w.Write(LiveViewStandIn.TUPLE_ADDED); w.Write(qid); w.Write(0L); WriteTuple(w, Row(2, null, 0)); WriteTuple(w, Row(2, "plums", 5)); });
                server.Push(w => { w.Write(LiveViewStandIn.END_SNAPSHOT); w.Write(qid); });
                Assert.True(changed.WaitOne(WAIT));
                // Two rows even though both tuple ids are 0, because the client told them apart by
                // their key tuples.
                Assert.Equal(2, result.Tuples.Count);

                // qty of row 1 changes; the update's other fields are not taken
                server.Push(w => { w.Write(LiveViewStandIn.TUPLE_UPDATED); w.Write(qid); w.Write(0L); w.Write((short)1); w.Write((short)2);
                    WriteTuple(w, Row(1, null, 0)); WriteTuple(w, Row(1, "stale", 9)); });
                Assert.True(changed.WaitOne(WAIT));
                // The removal names row 2 only by its key tuple, with no full row after it.
                server.Push(w => { w.Write(LiveViewStandIn.TUPLE_REMOVED); w.Write(qid); w.Write(0L); WriteTuple(w, Row(2, null, 0)); });
                Assert.True(changed.WaitOne(WAIT));

                // Single both checks that row 2 is gone and fetches row 1.
                Tuple row1 = result.Tuples.Values.Single();
                Assert.Equal(1L, row1.GetLong("id"));
                // 9 is taken from the update, while item below keeps pears rather than stale.
                Assert.Equal(9, row1.GetInt("qty"));
                Assert.Equal("pears", row1.GetString("item"));

                query.Close();
                Assert.False(query.IsOpen);
                // Close sent cancel-query for the same qid that the server echoed.
                Assert.Equal(qid.ToString(), (string)server.RequestsNamed("cancel-query").Single().Attribute("qid"));
            }
        }

        [Fact]
        public void RemovalForAnUnknownQuery_LeavesTheStreamInStep()
        {
            using (LiveViewStandIn server = new LiveViewStandIn())
            using (ILiveViewConnection conn = Connect(server))
            {
                EventBasedQueryResult result = new EventBasedQueryResult();
                ManualResetEvent ended = new ManualResetEvent(false);
                result.EndSnapshotEvent += (s, e) => ended.Set();
                conn.ExecuteQuery(new QueryConfig { QueryString = "SELECT * FROM Orders", QueryType = QueryConfig.QueryTypes.SNAPSHOT }, result);
                short qid = QueryId(server);
                server.Push(w => { w.Write(LiveViewStandIn.BEGIN_SNAPSHOT); w.Write(qid); w.Write(LiveViewStandIn.QUERY_SCHEMA); });
                // a row of a query this client no longer has, named by its key tuple
                server.Push(w => { w.Write(LiveViewStandIn.TUPLE_REMOVED); w.Write((short)(qid + 1)); w.Write(0L); WriteTuple(w, Row(7, null, 0)); });
                // If the client skipped the removal without reading its length-prefixed key tuple,
                // these bytes would be read out of step and pears would never arrive.
                server.Push(w => { w.Write(LiveViewStandIn.TUPLE_ADDED); w.Write(qid); w.Write(11L); WriteTuple(w, Row(1, "pears", 3)); });
                server.Push(w => { w.Write(LiveViewStandIn.END_SNAPSHOT); w.Write(qid); });

                Assert.True(ended.WaitOne(WAIT));
                Assert.Equal("pears", result.Tuples[11].GetString("item"));
            }
        }

        [Fact]
        public void Uri_SchemeInAnyCaseAndPathAfterTheParametersAreRead()
        {
            // Upper-case scheme, with the path placed after the query parameters.
            LiveViewURI uri = LiveViewURI.FromString("LVS://some-host.example:11083?k=abc/trafficFacts");

            // The lvs scheme, matched regardless of case, selects SSL.
            Assert.True(uri.UseSSL);
            Assert.Equal("some-host.example", uri.HostName);
            Assert.Equal(11083, uri.Port);
            // The parameter value ends at the slash, which starts the path.
            Assert.Equal("abc", uri.Parameters["k"]);
            Assert.Equal("trafficFacts", uri.Path);
            // ToString writes the scheme in lower case and keeps the parameters before the path.
            Assert.Equal("lvs://some-host.example:11083?k=abc/trafficFacts", uri.ToString());
        }

        [Fact]
        public void DescribeQuery_GivesTheFieldsTheQueryWouldHave()
        {
            using (LiveViewStandIn server = new LiveViewStandIn())
            using (ILiveViewConnection conn = Connect(server))
            {
                // Query text alone, with no query type. Only a describe-query request is sent for
                // it.
                IQuery described = conn.DescribeQuery(new QueryConfig { QueryString = "SELECT id, item, qty FROM Orders" });

                Assert.Equal("SELECT id, item, qty FROM Orders", server.RequestsNamed("describe-query").Single().Value);
                Assert.Equal(new[] { "id", "item", "qty" }, described.Fields.Select(f => f.Name));
                // LONG comes from the long type of id in QUERY_SCHEMA.
                Assert.Equal(DataType.LONG, described.Fields[0].DataType);
                // Describing a query never executes it.
                Assert.Empty(server.RequestsNamed("exec-query"));
            }
        }

        [Fact]
        public void ServerErrors_ReachTheQueryOrTheCaller()
        {
            using (LiveViewStandIn server = new LiveViewStandIn())
            using (ILiveViewConnection conn = Connect(server))
            {
                // an error answer to exec-query goes to the result, with the server's code inside
                server.Answer = item => item.Name.LocalName == "exec-query"
                    ? new XElement("error", new XAttribute("code", 18), new XElement("detail", "no table Nope"))
                    : null;
                EventBasedQueryResult failed = new EventBasedQueryResult();
                LiveViewException reported = null;
                failed.QueryExceptionEvent += (s, e) => reported = e.Exception;
                // ExecuteQuery does not throw here. reported is read with no wait, so the error
                // reaches QueryExceptionEvent before ExecuteQuery returns.
                IQuery bad = conn.ExecuteQuery(new QueryConfig { QueryString = "SELECT * FROM Nope" }, failed);
                Assert.False(bad.IsOpen);
                // The outer code marks the failed query. The test expects the server's code 18 on
                // the inner exception as UNKNOWN_TABLE, with the detail text in its message.
                Assert.Equal(LiveViewExceptionCode.ERROR_PROCESSING_QUERY, reported.Code);
                LiveViewException cause = Assert.IsType<LiveViewException>(reported.InnerException);
                Assert.Equal(LiveViewExceptionCode.UNKNOWN_TABLE, cause.Code);
                Assert.Contains("no table Nope", cause.Message);

                // a query exception on the stream reaches the open query and the stream goes on
                server.Answer = _ => null;
                EventBasedQueryResult running = new EventBasedQueryResult();
                ManualResetEvent got = new ManualResetEvent(false);
                LiveViewException streamed = null;
                running.QueryExceptionEvent += (s, e) => { streamed = e.Exception; got.Set(); };
                // No query type is set, and the stream exception below still reaches this query.
                conn.ExecuteQuery(new QueryConfig { Table = "Orders" }, running);
                short qid = QueryId(server);
                // QUERY_EXCEPTION: qid, an int code and a length-prefixed message. The test
                // expects code 5 to arrive as QUERY_SYNTAX.
                server.Push(w => { w.Write(LiveViewStandIn.QUERY_EXCEPTION); w.Write(qid); w.Write(5); w.Write("bad syntax"); });
                Assert.True(got.WaitOne(WAIT));
                Assert.Equal(LiveViewExceptionCode.QUERY_SYNTAX, streamed.Code);
                // A query-level exception on the stream does not drop the connection.
                Assert.True(conn.IsConnected());

                // an answer of the wrong kind fails the call and shows what came back
                server.Answer = item => item.Name.LocalName == "describe-tables" ? new XElement("heartbeat") : null;
                LiveViewException unexpected = Assert.Throws<LiveViewException>(() => conn.ListTables());
                Assert.Equal(LiveViewExceptionCode.UNEXPECTED, unexpected.Code);
                // The message carries the XML actually received.
                Assert.Contains("<heartbeat", unexpected.Message);
            }
        }

        [Fact]
        public void SendTuple_UsesTheStreamSchemasAndReadsTheResponseTuple()
        {
            using (LiveViewStandIn server = new LiveViewStandIn())
            using (ILiveViewConnection conn = Connect(server))
            {
                // The first argument is left null, and both stream names go on the info request as
                // attributes.
                SendTupleInfo info = conn.GetSendTupleInfo(null, "OrdersIn", "OrdersOut");
                XElement infoRequest = server.Requests.Single(r => r.Name == "send-tuple-info-request");
                Assert.Equal("OrdersIn", (string)infoRequest.Attribute("target-input-stream-name"));
                Assert.Equal("OrdersOut", (string)infoRequest.Attribute("response-output-stream-name"));
                // The target schema is parsed from the XML text in target-schema-xml.
                Assert.Equal(new[] { "id", "note" }, info.TargetSchema.Fields.Select(f => f.Name));

                Tuple toSend = info.TargetSchema.CreateTuple();
                toSend.SetLong("id", 42);
                toSend.SetString("note", "rush");
                // The two-second timeout is sent as response-wait-millis 2000.
                Tuple answer = conn.SendTupleAction(null, "OrdersIn", toSend, "OrdersOut", info.ResponseSchema, TimeSpan.FromSeconds(2));

                XElement sendRequest = server.Requests.Single(r => r.Name == "send-tuple-request");
                Assert.Equal("2000", (string)sendRequest.Attribute("response-wait-millis"));
                // The tuple travels as JSON text in json-tuple.
                Assert.Contains("rush", sendRequest.Element("json-tuple").Value);
                // The server echoes the id that JsonLongField found in the posted JSON and adds
                // status stored. The client parses this with ResponseSchema.
                Assert.Equal(42L, answer.GetLong("id"));
                Assert.Equal("stored", answer.GetString("status"));
            }
        }
    }
}
