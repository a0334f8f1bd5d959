/*
 * Holds one request sent over a ClientChannelConnection and the responses that come back for it,
 * with a counter shared by all instances supplying request ids. The first addResponse stores its
 * name, args, fields and rows directly. If that response is not marked "lastpart", a queue bounded
 * at 30 is created, and later parts are queued for a reader that takes them one at a time with
 * nextResponse, waiting up to the connection's request timeout. Cancelling drains the queue and
 * adds an empty marker, so a blocked reader wakes and returns false, or throws when the cancel
 * message reports a closed connection. setResponse records a single complete response instead.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Composite.Data.Common;

namespace Composite.Data.CompositeClient
{
    /// <summary>
    /// Summary description for Result.
    /// </summary>
    internal class Result
    {
        private static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");
        /// <summary>
        /// Shared by all instances and advanced with Interlocked.Increment, so concurrent requests
        /// get distinct numbers.
        /// </summary>
        private static long requestCounter = 1;

        private readonly string requestName;
        private string requestId;
        private readonly string requestIdOfExec;

        private bool complete;

        private bool cancelled;

        private bool flood;

        /// <summary>
        /// Null until a first non-final part arrives, and null again once the final part is read or
        /// the result is cancelled. Both addResponse and nextResponse use this to tell whether more
        /// parts are expected.
        /// </summary>
        private BlockingCollection<Object[]> responses;

        private string cancelMessage;
        private string responseName;
        private string[] args;
        private object[] fields;
        private object[][] rows;
        private readonly int requestTimeout;
        
        public virtual string getRequestName()
        {
            return requestName;
        }

        public virtual string getRequestId()
        {
            return requestId;
        }

        public virtual void setRequestId()
        {
            requestId = nextRequestId();
        }

        public virtual string getRequestIdOfExec()
        {
            return requestIdOfExec;
        }

        public virtual bool isComplete()
        {
            return complete;
        }

        public virtual bool isCancelled()
        {
            return cancelled;
        }

        internal bool isFlood()
        {
            return flood;
        }

        internal void setFlood(bool flood)
        {
            this.flood = flood;
        }

        public string getCancelMessage()
        {
            return cancelMessage;
        }

        public void setCancelled(string cancelMessage)
        {
            cancelled = true;
            this.cancelMessage = cancelMessage;

            if (responses != null)
            {
                // The field is cleared first, so later nextResponse calls find no queue. Draining
                // frees room in the bounded queue for the empty marker, and a reader blocked in
                // Take or TryTake wakes on that marker.
                var localResponses = responses;
                responses = null;
                // unblock waiting reader's wait on BlockingCollection
                object[] ea = null;
                while (localResponses.TryTake(out ea)) { };
                localResponses.Add(new object[] { });
            }
        }

        public void setCancelled()
        {
            setCancelled(null);
        }

        public virtual string getResponseName()
        {
            return responseName;
        }

        public virtual string[] getArgs()
        {
            return args;
        }

        public virtual object[] getFields()
        {
            return fields;
        }

        public virtual object[][] getRows()
        {
            return rows;
        }

        internal Result(string requestName, string requestIdOfExec, ClientChannelConnection connection)
        {
            this.requestName = requestName;
            this.requestIdOfExec = requestIdOfExec;
            // Read once from the connection as seconds; nextResponse multiplies it by 1000 and
            // waits without limit when it is zero or less.
            this.requestTimeout = connection.getRequestTimeout();
            requestId = nextRequestId();
        }
        internal void addResponse(string responseName, string[] args, object[] fields, object[][] rows)
        {                     
            // Parts that arrive after cancellation are dropped.
            if (cancelled)
                return;

            bool lastPart = false;
            // A "lastpart" argument marks the final part and sets complete; args must not be null.
            foreach (string s in args)
            {
                if ("lastpart".Equals(s))
                {
                    lastPart = true;
                    complete = true;
                    break;
                }
            }

            var localResponses = responses;
            if (localResponses == null)
            {
                this.responseName = responseName;
                this.args = args;
                this.fields = fields;
                this.rows = rows;                
                // A first part that is also the last needs no queue, so a single-part result
                // leaves responses null and nextResponse returns false.
                if (!lastPart)
                {
                    responses = new BlockingCollection<object[]>(30);
                }
                return;
            }
            var response = new Object[] { args, fields, rows };
            // While the queue of 30 is full, waits in 100 ms slices and returns quietly if the
            // result is cancelled in the meantime, so a reader that falls behind blocks the caller
            // of addResponse.
            while (!localResponses.TryAdd(response, 100))
            {
                if (cancelled)
                    return;
            }
            this.responseName = responseName;
        }

        internal bool nextResponse()
        {
            var localResponses = responses;
            if (localResponses == null)
            {
                // No queue means no further parts; the "connection closed" cancel message turns
                // this into a ConnectionClosed SQLException.
                if ("connection closed".Equals(cancelMessage))
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConnectionClosed));
                }
                return false;
            }
            object[] response = null;
            if (requestTimeout > 0)
            {
                // With a timeout of 30, TryTake waits up to 30000 ms before an IOException is
                // thrown.
                if (!localResponses.TryTake(out response, requestTimeout * 1000))
                {
                    throw new IOException(rb.msg(ADONetMessageKeysFields.RequestTimeout, Convert.ToString(requestTimeout)));
                }
            }
            else
            {
                response = localResponses.Take();
            }
            // A zero-length array is the marker added by setCancelled.
            if (response.Length == 0)
            {
                if ("connection closed".Equals(cancelMessage))
                {
                    throw new SQLException(rb.msg(ADONetMessageKeysFields.ConnectionClosed));
                }
                return false;
            }
            // Each queued entry is the [args, fields, rows] triple built by addResponse;
            // responseName keeps the value from the latest addResponse call.
            this.args = (string[])response[0];
            this.fields = (object[])response[1];
            this.rows = (object[][])response[2];
            foreach (string s in args)
            {
                if ("lastpart".Equals(s))
                {
                    // After the final part the queue is dropped, so this call returns true and the
                    // next one returns false.
                    responses = null;
                    break;
                }
            }
            return true;
        }

        public static String nextRequestId()
        {
            var requestNumber = Interlocked.Increment(ref requestCounter) - 1;
            // The id is the counter value before the increment, taken modulo ten million: the
            // first call returns "1", and after 9999999 the ids wrap to "0".
            return Convert.ToString(requestNumber % 10000000);
        }

        internal virtual void setResponse(string responseName,
            string[] args,
            object[] fields,
            object[][] rows)
        {
            // Stores a response in one piece without touching the queue.
            this.complete = true;
            this.responseName = responseName;
            this.args = args;
            this.fields = fields;
            this.rows = rows;
        }
    
        public virtual bool hasArgs()
        {
            return this.args != null && this.args.Length != 0;
        }

        public virtual bool hasFields()
        {
            return this.fields != null && this.fields.Length != 0;
        }

        public virtual bool hasRows()
        {
            return this.rows != null && this.rows.Length != 0;
        }
    }
}
