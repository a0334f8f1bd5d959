using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Triggers;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// An instance of this class is produced when dynamically updating streaming subscriptions. It takes 
    /// communication statistics from the nodes you are interested in and subscribes to these.
    /// </summary>
    internal class DynamicStreamingSubscriptionHandle<TNode, TSubscriberNode> : StreamingSubscriptionHandle
        where TNode:DocumentNode
        where TSubscriberNode : DocumentNode
    {

        private readonly DocumentNodeHandle<TNode> documentNodeHandle;
        private readonly Func<TNode, IEnumerable<TSubscriberNode>> nodeEnumerator;
        private readonly Func<TSubscriberNode, StreamingSubscriptionHandle> subscriptionDelegate;
        private ThreadSafeEventManager threadSafeEventManager;
        private readonly Dictionary<DocumentNodeHandle<TSubscriberNode>, StreamingSubscriptionHandle> subscriptionHandles;

        /// <summary>
        /// Creates a Dynamic Streaming Subscription
        /// </summary>
        /// <param name="documentNode">Based on the document node, set up a dynamic streaming subscription on another node in the document tree.</param>
        /// <param name="nodeEnumerator">node enumerator is used to determine the node that should be subscribed to for communication statistics.</param>
        /// <param name="subscriptionDelegate">Used to propagate changes to the node in the tree.</param>
        /// <param name="trigger">This is the trigger that will determine when the subscription is to be updated.</param>
        public DynamicStreamingSubscriptionHandle(TNode documentNode, Func<TNode, IEnumerable<TSubscriberNode>> nodeEnumerator, Func<TSubscriberNode, StreamingSubscriptionHandle> subscriptionDelegate, Trigger trigger)
        {
            //Connect the streaming subscription node to the trigger.
            //Need to be trigger based, since there is no trigger spanning two branches in the framework.

            this.nodeEnumerator = nodeEnumerator;
            this.subscriptionDelegate = subscriptionDelegate;
            this.threadSafeEventManager = new ThreadSafeEventManager();
            // The trigger fires OnTriggerFired, which brings the subscription set in line with
            // what nodeEnumerator now yields.
            threadSafeEventManager.AddThreadSafeEventHandler(new ExternalEventHandler(OnTriggerFired), trigger);

            // Setup the subscription.
            this.documentNodeHandle = new DocumentNodeHandle<TNode>(documentNode);
            this.subscriptionHandles = new Dictionary<DocumentNodeHandle<TSubscriberNode>, StreamingSubscriptionHandle>();
            // Duplicate nodes from the enumerator would make Add throw if their handles compare
            // equal; OnTriggerFired avoids this by going through a HashSet.
            foreach (var subscription in nodeEnumerator(documentNode))
            {
                // create the subscription
                var subscriptionHandle = subscriptionDelegate(subscription);
                // remember the handle.
                var subscriptionNodeHandle = new DocumentNodeHandle<TSubscriberNode>(subscription);
                this.subscriptionHandles.Add(subscriptionNodeHandle, subscriptionHandle);
            }
        }

        /// <summary>
        /// When called, get the existing subscription handles and add/remove any updates.
        /// </summary>
        private void OnTriggerFired()
        {
            // A null result means the base node is no longer attached; existing subscriptions are
            // left in place until disposal.
            var subscribedNode = this.documentNodeHandle.AttachedLiveNode;
            if (subscribedNode == null)
            {
                // the node that the subscription is based on has been removed.
                // nothing to do.
                return;
            }

            // store all subscribed nodes.
            var nodesToSubscribeTo = new HashSet<TSubscriberNode>(this.nodeEnumerator(subscribedNode));

            // Remove subscriptions that should no longer be subscribed to.
            // This is using a copy of the current subscription handles to allow removal while processing the items in the loop.
            foreach (var subscriptionHandle in subscriptionHandles.ToList())
            {
                var currentHandle = subscriptionHandle.Key;
                var matchingSubscriptionNode = currentHandle.LiveNode;
                // Remove both checks membership and drops the node from the set, so only nodes not
                // yet subscribed remain for the loop below.
                if (!nodesToSubscribeTo.Remove(matchingSubscriptionNode))
                {
                    // no longer needs to subscribe to this one.
                    var subHandle = this.subscriptionHandles[currentHandle];
                    this.subscriptionHandles.Remove(currentHandle);
                    // The entry is removed from the dictionary before the handle is disposed, so a
                    // throwing Dispose leaves no stale entry.
                    subHandle.Dispose();
                }
            }

            // add new subscriptions that are missing.
            // what is left in nodesToSubscribeTo is all missing.
            foreach (var subscriptionNode in nodesToSubscribeTo)
            {
                // create the subscription
                var subscriptionHandle = subscriptionDelegate(subscriptionNode);
                // remember the handle.
                var subscriptionNodeHandle = new DocumentNodeHandle<TSubscriberNode>(subscriptionNode);
                this.subscriptionHandles.Add(subscriptionNodeHandle, subscriptionHandle);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Base disposal runs first; the trigger handler is removed next so OnTriggerFired
            // cannot add subscriptions while the existing ones are disposed.
            base.Dispose(disposing);
            if (disposing)
            {
                //Explicitly clearing the subscriptions to deal with any memory leak issues as early as possible.
                threadSafeEventManager.Dispose();
                threadSafeEventManager = null;
                foreach (KeyValuePair<DocumentNodeHandle<TSubscriberNode>, StreamingSubscriptionHandle> subscriptionHandle in subscriptionHandles)
                {
                    subscriptionHandle.Value.Dispose();
                }
                subscriptionHandles.Clear();
            }
        }


    }
}
