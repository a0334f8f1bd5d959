/*
 * Raises collection-change notifications for a live list of query result tuples, calling each
 * subscribed handler one at a time inside BlockReentrancy.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace DraraNor.LiveView.API
{
    public class ObservableTupleCollection : ObservableCollection<IObservableTuple>
    {
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            using (BlockReentrancy())
            {
                // The handler list is read once into a local, so handlers added or removed during
                // the loop don't affect this round.
                var eventHandler = this.CollectionChanged;
                if (eventHandler == null)
                    return;

                foreach (NotifyCollectionChangedEventHandler invokee in eventHandler.GetInvocationList())
                {
                    invokee.Invoke(this, e);
                }
            }
        }

        public override event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
