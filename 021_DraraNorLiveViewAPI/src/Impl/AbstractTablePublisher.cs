/*
 * Base for publishers that push tuples into a server table over HTTP. The constructor builds the
 * resource path with the table and publisher names as query parameters. It refuses servers that
 * lack the byte-order publishing capability and derives a wrapper schema whose layout depends on
 * the protocol version. Subclasses decide how Publish buffers and when Flush sends. The shared
 * Flush(ICollection) posts one batch as length-prefixed tuples and turns failure responses into
 * exceptions. Close runs only once: it unregisters the publisher, flushes, then lets the subclass
 * finish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DraraNor.LiveView.API.Impl
{
    abstract class AbstractTablePublisher : ITablePublisher
    {
        /// <summary>
        /// Integer flags so Interlocked.CompareExchange can switch closed atomically.
        /// </summary>
        const int CLOSED = 1;
        const int NOT_CLOSED = 0;

        public enum PublisherVersion { V1 = 1, V2 = 2 };

        protected PublisherVersion publisherVersion;
        protected String publisherName;
        protected String publishResource;
        protected LiveViewConnectionWebServiceImpl connection;
        protected ITable table;
        protected int bufferSize;
        protected SB.Schema internalSchema;

        protected int closed;

        public AbstractTablePublisher(String pubResource, PublisherVersion ver, LiveViewConnectionWebServiceImpl conn, ITable tbl, String name, int bufSize)
        {
            publisherName = name;
            publisherVersion = ver;
            // Example: pubResource "r", table "T" and name "p" give "r?table=T&publisher=p"; the
            // names are inserted as given.
            publishResource = String.Format("{0}?table={1}&publisher={2}", pubResource, tbl.Name, name);
            connection = conn;
            table = tbl;
            bufferSize = bufSize;

            if (!connection.serverCapabilities.Contains(ServerCapability.PUBLISH_SUPPORTS_BYTE_ORDER))
            {
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, "Server does not support table publishing from .NET client");
            }

            // Built once from the table's fields; CreatePublishTuple writes by position, so it
            // depends on this layout.
            internalSchema = GetInternalPublisherSchema(ver, new SB.Schema("", table.Fields.ToArray()));
        }

        protected SB.Tuple CreatePublishTuple(long id, bool delete, SB.Tuple payloadTuple)
        {
            // V1 layout is id(0), tuple(1); V2 is id(0), CQSDataUpdatePredicate(1), CQSDelete(2),
            // tuple(3). In V2, field 1 is left unset, and in V1 the delete flag is dropped.
            SB.Tuple t = internalSchema.CreateTuple();
            t.SetLong(0, id); // this is the "id" field
            if (publisherVersion >= PublisherVersion.V2)
            {
                t.SetBoolean(2, delete); // this is the "CQSDelete" field in version 2
                t.SetTuple(3, payloadTuple); // this is the "tuple" field in version 2
            }
            else
            {
                // version 1
                t.SetTuple(1, payloadTuple); // this is the "tuple" field in version 1
            }
            return t;
        }

        protected SB.Schema GetInternalPublisherSchema(PublisherVersion ver, SB.Schema externalSchema)
        {
            List<SB.Schema.Field> fields = new List<SB.Schema.Field>();
            fields.Add(new SB.Schema.Field("id", SB.CompleteDataType.ForLong()));
            // Protocol versions above V1 add the predicate and delete fields between id and the
            // payload tuple.
            if (ver >= PublisherVersion.V2)
            {
                fields.Add(new SB.Schema.Field("CQSDataUpdatePredicate", SB.CompleteDataType.ForString()));
                fields.Add(new SB.Schema.Field("CQSDelete", SB.CompleteDataType.ForBool()));
            }
            fields.Add(new SB.Schema.Field("tuple", SB.CompleteDataType.ForTuple(externalSchema)));
            return new SB.Schema("", fields.ToArray());
        }

        public SB.Schema TableSchema
        {
            get
            {
                return new SB.Schema("", table.Fields.ToArray());
            }
        }

        /// <summary>
        /// Both convenience overloads publish as a non-delete; this one also uses sequence number
        /// 0.
        /// </summary>
        public void Publish(SB.Tuple tuple)
        {
            Publish(0L, false, tuple);
        }

        public void Publish(long sequenceNumber, SB.Tuple tuple)
        {
            Publish(sequenceNumber, false, tuple);
        }

        public void Flush(ICollection tuples)
        {
            // An empty batch sends no request at all.
            if (tuples.Count == 0)
            {
                return;
            }

            // SerializeTuples is passed as the callback that writes the request body from the
            // tuple collection.
            response p_response = (response)connection.DoHTTPPost(SerializeTuples, connection.responseSerializer, tuples, publishResource,
                    0, LiveViewConnectionWebServiceImpl.CONTENTTYPE_OCTETSTREAM, true);
            if (p_response.status == responsestatustype.failure)
            {
                // A failure that carries an error item maps its code to an exception; any other
                // failure is reported as an unexpected response.
                errortype error = p_response.Item as errortype;
                if (error != null)
                {
                    throw LiveViewException.MakeExceptionFromCode(error.code, "Error sending tuples for publishing: " + error.detail);
                }
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED,
                    String.Format(Strings.LVEUnexpectedResponseType2, "AbstractTablePublisher.Flush()",
                        p_response.ItemElementName.ToString(), p_response.FormatResponse()));
            }
        }

        private void SerializeTuples(System.IO.Stream stream, object obj)
        {
            ICollection coll = obj as ICollection;
            if (coll == null)
            {
                // A non-collection argument writes an empty body.
                return;
            }
            foreach (SB.Tuple tup in coll)
            {
                // Each record is a 4-byte length from BitConverter, which uses machine byte order,
                // followed by the little-endian tuple bytes. Example: a 12-byte tuple writes 4
                // length bytes, then the 12 bytes.
                byte[] bslen = tup.Serialize(SB.ByteOrder.LITTLE_ENDIAN);
                byte[] length = BitConverter.GetBytes(bslen.Length);
                stream.Write(length, 0, 4);
                stream.Write(bslen, 0, bslen.Length);
            }
        }

        #region ITablePublisher implementation/overrides

        public abstract void Publish(long sequenceNumber, bool deleteTuple, SB.Tuple tuple);

        public abstract void Flush();

        public void Close()
        {
            // Only the caller that switches closed from 0 to 1 runs the steps; every later call
            // returns at once. IsClosed is already true during this final Flush.
            if (Interlocked.CompareExchange(ref closed, CLOSED, NOT_CLOSED) == NOT_CLOSED)
            {
                try
                {
                    connection.RemoveTablePublisher(this);
                    Flush();
                    CompleteClose();
                }
                catch (Exception e)
                {
                    // A failure in unregistering, flushing or CompleteClose is wrapped; closed
                    // stays set, so calling Close again does nothing.
                    throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, "Unable to flush remaining tuples on Close()", e);
                }
            }
        }

        internal abstract void CompleteClose();

        public bool IsClosed()
        {
            // Plain read of the flag set in Close.
            return closed == CLOSED;
        }

        #endregion ITablePublisher implementation/overrides
    }
}
