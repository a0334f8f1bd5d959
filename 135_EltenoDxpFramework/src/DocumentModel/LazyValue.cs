/*
 * Keeps a document node value that the subclass's ComputeValueCore computes on first read. The
 * value is cached in a LazyValueHolder, reached through a LazyValueHolderWrapper. Value goes to
 * the holder's GetValue, which calls back into ComputeValue inside a read transaction. Snapshot
 * serialization stores the whole wrapper under one key. Other contexts write the holder's computed
 * flag and value straight into the node's data, and the deserialization constructor reads back
 * whichever form GetObjectData wrote.
 */
using System;
using System.Resources;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel {
    [Serializable]
    [PersistenceVersion(11, 0)]
    internal abstract class LazyValue<T> : DocumentNode {
        private const string LazyValueHolderWrapperSerializationKey = "ValueHolderWrapper";

        /// <summary>
        /// Not readonly because ShareNode may replace it with the wrapper the factory hands back.
        /// </summary>
        private LazyValueHolderWrapper<T> lazyValueHolderWrapper;

        protected abstract T ComputeValueCore();

        protected LazyValue() {
            lazyValueHolderWrapper = new LazyValueHolderWrapper<T>(new LazyValueHolder<T>());
        }

        protected LazyValue(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            if (context.IsSnapshotSerialization()) {
                lazyValueHolderWrapper = (LazyValueHolderWrapper<T>) info.GetValue(LazyValueHolderWrapperSerializationKey, typeof(LazyValueHolderWrapper<T>));
            } else {
                LazyValueHolder<T> valueHolder = new LazyValueHolder<T>();
                valueHolder.Deserialize(info);
                lazyValueHolderWrapper = new LazyValueHolderWrapper<T>(valueHolder);
            }
        }

        public T Value {
            get {
                // If ComputeValue throws, the holder stays uncomputed and the next read computes
                // again.
                return lazyValueHolderWrapper.LazyValueHolder.GetValue(this);
            }
        }

        [DoNotUseOutsideAssembly]
        internal T ComputeValue() {
            return ReadTransaction(() => {
                T result = default(T);
                // The delegate returns nothing, so the value leaves through the captured result
                // variable.
                ThreadTransactionInfo.CurrentInfo.EvaluateWithLimitationTarget(null, () => result = ComputeValueCore());
                return result;
            });
        }

        internal override void ShareNode(SharedComponentFactory sharedComponentFactory) {
            sharedComponentFactory.Get(lazyValueHolderWrapper, value => lazyValueHolderWrapper = value);
            base.ShareNode(sharedComponentFactory);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            if (context.IsSnapshotSerialization()) {
                info.AddValue(LazyValueHolderWrapperSerializationKey, lazyValueHolderWrapper, typeof(LazyValueHolderWrapper<T>));
            } else {
                lazyValueHolderWrapper.LazyValueHolder.Serialize(info);
            }
        }
    }
}
