using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace DraraNor.LiveView.API.Impl
{
    /// <summary>
    /// Publisher that fills a bounded queue and lets a background thread send full or timed-out
    /// batches.
    /// </summary>
    class BufferedTablePublisher : AbstractTablePublisher
    {
        internal TraceSource traceSrc;

        private int maxBufferedTupleList;

        private int maxFlushWaitTimeS;

        private CancellationTokenSource cancel = new CancellationTokenSource();
        private BlockingCollection<BlockingCollection<SB.Tuple>> bufferQueues = new BlockingCollection<BlockingCollection<SB.Tuple>>();
        private BlockingCollection<SB.Tuple> publishQueue;

        private Thread pubThread;

        private readonly int flushInterval; // time between flushes (in ms)

        private Exception exceptionOnThread;

        private readonly object queueLock = new object();

        private int pendingBatches; // batches handed to the sender thread and not yet sent

        public BufferedTablePublisher(String pubResource, PublisherVersion ver, LiveViewConnectionWebServiceImpl conn, ITable tbl, String name, int bufSize, TimeSpan interval) :
            base(pubResource, ver, conn, tbl, name, bufSize)
        {
            this.traceSrc = new TraceSource("BufferedTablePublisher " + name);

            // Capacity of the queue of full batches waiting to be sent; defaults to 1 when unset
            // or not an integer.
            string bcVal = System.Environment.GetEnvironmentVariable("LIVEVIEW_CLIENT_MAX_BUFFERLIST");
            if (!Int32.TryParse(bcVal, out maxBufferedTupleList))
            {
                maxBufferedTupleList = 1;
            }
            // Upper bound in seconds that Flush() waits for pending batches; defaults to 30.
            var timeoutSec = System.Environment.GetEnvironmentVariable("LIVEVIEW_CLIENT_MAX_FLUSH_WAITTIME_SEC");
            if (!Int32.TryParse(timeoutSec, out maxFlushWaitTimeS))
            {
                maxFlushWaitTimeS = 30;
            }
            // Only this first queue is bounded by bufferSize; the replacement queues created later
            // are unbounded.
            publishQueue = new BlockingCollection<SB.Tuple>(bufferSize);
            bufferQueues = new BlockingCollection<BlockingCollection<SB.Tuple>>(maxBufferedTupleList);
            flushInterval = (int)interval.TotalMilliseconds;

            pubThread = new Thread(PublisherThread);
            pubThread.Name = "Enqueueing thread for publisher " + name;
            pubThread.Start();
        }

        /// <summary>
        /// Sends batches until cancelled. With no full batch within flushInterval, it swaps out the
        /// current queue and sends whatever that holds. An error stops the thread and is saved for
        /// the next Publish or Flush.
        /// </summary>
        private void PublisherThread()
        {
            try
            {
                while(!cancel.IsCancellationRequested)
                {
                    BlockingCollection<SB.Tuple> oldQueue;
                    bool taken = bufferQueues.TryTake(out oldQueue, flushInterval, cancel.Token);
                    if (!taken)
                    {
                        if (cancel.IsCancellationRequested)
                        {
                            break;
                        }
                        lock (queueLock)
                        {
                            oldQueue = Interlocked.Exchange(ref publishQueue, new BlockingCollection<SB.Tuple>());
                        }
                    }
                    if (oldQueue.Count > 0)
                    {
                        Flush(oldQueue);
                    }
                    if (taken)
                    {
                        Interlocked.Decrement(ref pendingBatches);
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format(Strings.LVEErrorEnqueueingPublishTuples, this.publisherName);
                traceSrc.TraceEvent(TraceEventType.Error, 100, msg + ": " + e.ToString());
                this.exceptionOnThread = new LiveViewException(LiveViewExceptionCode.PUBLISHER_CLOSED, msg, e);
            }
        }

        /// <summary>
        /// Throws once closed. An error saved from the sender thread closes the publisher and is
        /// rethrown as the inner exception.
        /// </summary>
        override public void Publish(long sequenceNumber, bool deleteTuple, SB.Tuple tuple)
        {
            if (IsClosed())
            {
                throw new LiveViewException(LiveViewExceptionCode.PUBLISHER_CLOSED, 
                    string.Format(Strings.LVECannotPublishOnClosed, publisherName));
            }
            // check our potential exception
            if (exceptionOnThread != null)
            {
                Close();
                throw new LiveViewException(LiveViewExceptionCode.PUBLISHER_CLOSED, 
                    string.Format(Strings.LVECannotPublishOnClosed, publisherName), 
                    exceptionOnThread);
            }

            try
            {
                SB.Tuple destTuple = CreatePublishTuple(sequenceNumber, deleteTuple, tuple);

                BlockingCollection<SB.Tuple> newQueue = null;
                lock (queueLock)
                {
                    publishQueue.Add(destTuple);
                    // publishQueue.Count may be slightly out of date by the time we use it, but that should not cause any issues
                    if (publishQueue.Count >= bufferSize)
                    {
                        newQueue = Interlocked.Exchange(ref publishQueue, new BlockingCollection<SB.Tuple>());
                    }
                }
                if (newQueue != null)
                {
                    HandOver(newQueue);
                }
            }
            catch (Exception e)
            {
                Close();
                throw new LiveViewException(LiveViewExceptionCode.UNEXPECTED, Strings.LVECouldNotCreateTuple, e);
            }
        }

        /// <summary>
        /// Sends pending records through the sender thread so batches keep their order, and waits
        /// until they are sent in 50 ms steps, for example 30 s gives 600 steps. It returns without
        /// an error if batches remain then; an error of the sender thread is thrown.
        /// </summary>
        override public void Flush()
        {
            BlockingCollection<SB.Tuple> toFlush;
            lock (queueLock)
            {
                toFlush = Interlocked.Exchange(ref publishQueue, new BlockingCollection<SB.Tuple>());
            }
            HandOver(toFlush);
            int waits = (maxFlushWaitTimeS * 1000) / 50;
            while (Thread.VolatileRead(ref pendingBatches) > 0 && waits-- > 0)
            {
                Thread.Sleep(50);
                if (exceptionOnThread != null)
                {
                    throw new LiveViewException(LiveViewExceptionCode.PUBLISHER_CLOSED, 
                        String.Format(Strings.LVECannotFlushOnClosed, publisherName), exceptionOnThread);
                }
                if (cancel.IsCancellationRequested)
                {
                    throw new LiveViewException(LiveViewExceptionCode.PUBLISHER_CLOSED, 
                        String.Format(Strings.LVECannotFlushOnClosed, publisherName));
                }
            }
            return;
        }

        /// <summary>
        /// Hands a batch to the sender thread, waiting while the batch list is full. Throws once
        /// the sender thread has stopped on an error, as then nothing takes the batch.
        /// </summary>
        private void HandOver(BlockingCollection<SB.Tuple> batch)
        {
            Interlocked.Increment(ref pendingBatches);
            while (!bufferQueues.TryAdd(batch, 50)) // add the collection in order to flush on same thread
            {
                if (exceptionOnThread != null)
                {
                    throw new LiveViewException(LiveViewExceptionCode.PUBLISHER_CLOSED, 
                        String.Format(Strings.LVECannotFlushOnClosed, publisherName), exceptionOnThread);
                }
            }
        }

        /// <summary>
        /// Cancels the sender and waits up to 5 seconds for it to stop.
        /// </summary>
        internal override void CompleteClose()
        {
            cancel.Cancel();
            if (pubThread != null)
            {
                pubThread.Join(5000);
            }
        }
    }
}
