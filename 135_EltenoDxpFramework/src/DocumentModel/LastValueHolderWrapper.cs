/*
 * Wraps a LastValueHolder so it can take part in shared-component conversion. ToShared and
 * FromShared each return a new wrapper of a different type around the same holder instance, so the
 * last value carries across the conversion.
 */
using Elteno.Dxp.Framework.DocumentModel.State;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    [DoNotUseOutsideAssembly]
    internal class LastValueHolderWrapper<T> : ISharedComponent
    {
        private readonly LastValueHolder<T> lastValueHolder;

        public LastValueHolderWrapper(T initialValue)
        {
            this.lastValueHolder = new LastValueHolder<T>(initialValue);
        }

        internal LastValueHolderWrapper(LastValueHolder<T> lastValueHolder)
        {
            this.lastValueHolder = lastValueHolder;
        }

        /// <summary>
        /// Virtual, so a derived wrapper can supply a different holder or value.
        /// </summary>
        public virtual LastValueHolder<T> LastValueHolder => this.lastValueHolder;

        public virtual T GetValue()
        {
            return this.lastValueHolder.GetValue();
        }

        public ISharedComponent FromShared(SharedComponentFactory sharedComponentFactory)
        {
            return new LastValueHolderWrapper<T>(this.lastValueHolder);
        }

        public void RemoveSessionOverrides()
        {
            // Removes whatever the current session stored under this wrapper.
            SessionOverrides.CurrentOverrides.RemoveValueThreadSafe(this);
        }

        public ISharedComponent ToShared(SharedComponentFactory sharedComponentFactory)
        {
            return new SharedLastValueHolderWrapper<T>(this.lastValueHolder);
        }
    }
}
