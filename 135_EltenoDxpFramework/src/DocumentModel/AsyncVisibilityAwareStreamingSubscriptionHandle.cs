/*
 * Subscribes a streaming property on a document node from the application thread instead of the
 * caller's thread. Construction and Dispose both post their work to that thread, so the disposed
 * flag and the inner handle are only touched there. If the disposal work runs first, the
 * subscription work sees the flag and does nothing.
 */
using System;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal class AsyncVisibilityAwareStreamingSubscriptionHandle<T> : IDisposable where T : DocumentNode
    {
        private VisibilityAwareStreamingSubscriptionHandle streamingPropertySubscriptionHandle;

        private readonly ApplicationThread applicationThread;
        private bool disposed = false;

        public AsyncVisibilityAwareStreamingSubscriptionHandle(
            ApplicationThread applicationThread,
            DocumentNodeHandle<T> nodeHandle,
            DocumentView documentView,
            Func<T,StreamingSubscriptionHandle> subscribe)
        {
            this.applicationThread = applicationThread;
            applicationThread.InvokeAsynchronously2( () =>
                {
                    if (disposed)
                    {
                        return;
                    }

                    // If the handle's node is not attached, no subscription is made, and Dispose
                    // then has nothing to release.
                    T liveNode = nodeHandle.AttachedLiveNode;
                    if(liveNode == null)
                    {
                        return;
                    }

                    streamingPropertySubscriptionHandle = new VisibilityAwareStreamingSubscriptionHandle(
                        () => subscribe(liveNode), 
                        documentView);
                } );
        }

        public void Dispose()
        {
            applicationThread.InvokeAsynchronously2(() => 
            {
                disposed = true;
                if(streamingPropertySubscriptionHandle != null)
                {
                    streamingPropertySubscriptionHandle.Dispose();
                    // Cleared so that a repeated Dispose does not dispose the inner handle twice.
                    streamingPropertySubscriptionHandle = null;
                }
            });
        }
    }
}
