/*
 * Combines several streaming subscription handles into one, so that disposing the aggregate runs
 * the base disposal and then disposes each wrapped handle.
 */
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal class AggregatedStreamingSubscriptionHandle : StreamingSubscriptionHandle
    {
        private readonly List<StreamingSubscriptionHandle> handles;

        public AggregatedStreamingSubscriptionHandle(IEnumerable<StreamingSubscriptionHandle> handles)
        {
            // ToList copies the sequence once, so later changes to the caller's collection do not
            // change which handles get disposed.
            this.handles = handles.ToList();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                foreach (StreamingSubscriptionHandle handle in handles)
                {
                    handle.Dispose();
                }
                handles.Clear();
            }
        }

    }
}
