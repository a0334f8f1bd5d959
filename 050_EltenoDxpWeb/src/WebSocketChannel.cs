/*
 * Wraps a web socket sender with flow control: one message at a time may be leaving the process,
 * and at most maxOutstandingMessages may await client acknowledgement. Send checks and updates
 * both counters under a lock on the instance. The send task's continuation clears the in-flight
 * flag, and each acknowledgement lowers the count. The message that brings the count up to the
 * limit gets a task that also waits for the next acknowledgement, which holds back a caller who
 * awaits it.
 */
using System;
using System.Net.WebSockets;
using System.Threading.Tasks;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
    internal class WebSocketChannel
    {
        private readonly IWebSocketSend sender;
        /// <summary>
        /// Counts messages that have been sent but not yet acknowledged. It is raised in Send and
        /// lowered in the acknowledgement callback.
        /// </summary>
        private int outstandingMessages;
        /// <summary>
        /// Stays true from the moment Send accepts a message until its send task finishes, whether
        /// that send succeeded or failed.
        /// </summary>
        private bool hasQueuedMessage;
        /// <summary>
        /// Is set only when a send brings the count up to the maximum, and is completed and cleared
        /// by the next acknowledgement.
        /// </summary>
        private TaskCompletionSource<int>? nextAckTaskCompletionSource;
        private readonly int maxOutstandingMessages;

        public WebSocketChannel(IWebSocketSend sender, int maxOutstandingMessages)
        {
            this.sender = sender;
            this.maxOutstandingMessages = maxOutstandingMessages;
        }

        public bool Enabled()
        {
            return this.sender.WebSocketEnabled();
        }

        public Task Send(string type, JsonBundle bundle, IReadResult? data, Action<bool>? ackCallback = null)
        {
            TaskCompletionSource<int>? ownCompletionSource = null;
            // Both checks throw instead of waiting, so a caller must await the previously returned
            // task before sending again. A maximum of zero or less makes every call throw.
            lock (this)
            {
                if (this.hasQueuedMessage)
                {
                    throw new InvalidOperationException("Attempt to send a message when the channel is not ready. The previous message has not left the process.");
                }

                if (this.outstandingMessages >= this.maxOutstandingMessages)
                {
                    throw new InvalidOperationException("Attempt to send a message when the channel is not ready. There are too many outstanding messages.");
                }

                ++this.outstandingMessages;
                // With a maximum of 2, the first send leaves the count at 1 and returns only the
                // send task. The second send reaches 2 and also waits for an acknowledgement.
                if (this.outstandingMessages == this.maxOutstandingMessages)
                {
                    // We have hit the limit of outstanding messages, caller must wait
                    this.nextAckTaskCompletionSource = ownCompletionSource = new TaskCompletionSource<int>();
                }

                this.hasQueuedMessage = true;
            }

            Task sendTask = this.sender.WebSocketSend(type, bundle, data, clientReceivedMessage =>
            {
                TaskCompletionSource<int>? ackTaskCompletionSource = null;
                lock (this)
                {
                    --this.outstandingMessages;
                    ackTaskCompletionSource = this.nextAckTaskCompletionSource;
                    this.nextAckTaskCompletionSource = null;
                }

                // Is completed after the lock is released. Any acknowledgement releases the
                // waiter, not necessarily the one for the message that hit the limit.
                ackTaskCompletionSource?.SetResult(0);
                ackCallback?.Invoke(clientReceivedMessage);
            })
                .ContinueWith(t =>
                {
                    // The send has finished, allow the next message to be sent.
                    lock (this)
                    {
                        this.hasQueuedMessage = false;
                    }

                    // Pass the outcome of the send on to the caller.
                    t.GetAwaiter().GetResult();
                });

            if (ownCompletionSource == null)
            {
                return sendTask;
            }
            else
            {
                // The returned task finishes only after both the send and the next
                // acknowledgement. A failed send still faults it through the continuation.
                return Task.WhenAll(ownCompletionSource.Task, sendTask);
            }
        }
    }
}
