using System;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Persistence
{
	/// <summary>
	/// Helper class for mimicing an immutable string working as a disposable key to a <see cref="DataPool"/>.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The purpose of this class is to mimic an immutable string that works like IDisposableValue&lt;string&gt;,
	/// for use with e g Table.CreateCheckoutVersion. Thereby, this key is thread safe, with respect to
	/// cloning and disposal. Cloning a key causes the same key to be refrerred, but the reference count
	/// is incremented. References are disposed by calling Dispose.
	/// </para>
	/// </remarks>
    internal sealed class DisposableDataPoolSectionKey : IDisposableValue<string>,
        IDisposableRuntimePropertyValue,
        IHoldsReferenceCountedObject
	{
		#region Constructor

        private static readonly ILog log = LogManager.GetLogger(typeof(DisposableDataPoolSectionKey));

        /// <summary>
        /// Creates a new disposable key.
        /// </summary>
        /// <param name="dataPool">The data pool to connect this key to.</param>
        /// <param name="keyType">The type of keys.</param>
        public DisposableDataPoolSectionKey(string tag, DataPool dataPool, DataPoolSectionKeyType keyType)
        {
	        // The creating wrapper owns the first reference, so the count starts at 1.
	        key = new DataPoolSectionKey(tag, dataPool, keyType);
			key.AddReference();
			if (log.IsDebugEnabled)
			{
				log.DebugFormat("Creating new DisposableDataPoolSectionKey. Tag: {0} Value: {1}.", tag, key.Value);
			}
            disposeTracker = DisposeTrackerLog<DisposableDataPoolSectionKey>.CreateDisposeTracker();
		}

        /// <summary>
        /// Constructor only for clone method.
        /// </summary>
        /// <param name="that">The original instance, that is being cloned. </param>
        private DisposableDataPoolSectionKey(DisposableDataPoolSectionKey that)
        {
			// The lock on the source keeps its Dispose from nulling the key between the null check
			// and AddReference.
			lock (that)
			{
				if (that.key == null)
				{
					if (log.IsErrorEnabled)
					{
						log.Error("Trying to clone a disposed disposable section key.");
					}
					// A disposed wrapper has no key left whose count could be raised, so cloning
					// it must fail.
					throw new ArgumentException(string.Format(Localization.InvariantCulture, "Cannot clone a disposed section key."));
				}
				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Cloning disposable key. Value: {0}.", that.key.Value);
				}

				// Locking the shared key as well keeps this AddReference out from between another
				// wrapper's decrement and its zero test in RemoveReferenceAndDispose.
				lock (that.key)
				{
					key = that.key;
					key.AddReference();
				}

				if (log.IsDebugEnabled)
				{
					log.DebugFormat("Cloning disposable key. Value: {0}. New reference count: {1}", key.Value, key.ReferenceCount);
				}
			}
        }
		#endregion

		#region Simple properties

		/// <summary>
		/// Gets the value.
		/// </summary>
		public string Value
		{
			get
			{
				// Throws NullReferenceException after this wrapper is disposed, because key is
				// then null.
				return key.Value;
			}
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Clones this key.
		/// </summary>
		/// <returns>New key with the same refernce as the old one.</returns>
		/// <remarks>
		/// <para>
		/// This key cannot be cloned after it's been disposed.
		/// </para>
		/// </remarks>
		public DisposableDataPoolSectionKey Clone()
		{
			// The clone shares the same DataPoolSectionKey and holds one more reference, so each
			// clone must be disposed on its own.
			return new DisposableDataPoolSectionKey(this);
		}

		#endregion

		#region IDisposableValue<string> Members

		IDisposableValue<string> IDisposableValue<string>.Clone()
		{
			return Clone();
		}

		#endregion

		#region IHoldsReferenceCountedObject Members

		object IHoldsReferenceCountedObject.Clone()
		{
			return Clone();
		}

		#endregion

		#region Common methods

		/// <summary>
		/// Returns a string representation of the object.
		/// </summary>
		public override string ToString()
		{
			return key.ToString();
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Decreases the reference count on the key. When the reference count is down to zero, 
		/// the key is disposed. This method is thread safe.
		/// </summary>
		public void Dispose()
		{
			// Dispose of all unmanaged and managed resources.
			Dispose(true);
		}

		/// <summary>
		/// Disposes of fields.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				lock (this)
				{
					// A null key means this wrapper has already released its reference. Later
					// Dispose calls do nothing, so each wrapper gives up exactly one reference.
					if (key != null)
					{
						if (log.IsDebugEnabled)
						{
							log.DebugFormat("Decreasing reference count on key. Value: {0}. ReferenceCount before decreasing: {1}.", key.Value, key.ReferenceCount);
						}
						key.RemoveReferenceAndDispose();
						// Clearing the field stops a later Dispose or Clone from touching a key
						// whose section may already be cleared.
						key = null;

                        DisposeTracker.DisposeAndClear(ref disposeTracker);
					}
				}
			}
		}

		#endregion

		#region Private members

		/// <summary>
		/// The actual key.
		/// </summary>
		private DataPoolSectionKey key;
        private DisposeTracker disposeTracker;
		#endregion
	}
}
