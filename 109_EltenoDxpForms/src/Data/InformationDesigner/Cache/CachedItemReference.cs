using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	[DoNotUseOutsideAssembly]
	internal abstract class CachedItemReference : IDisposable
	{
		internal abstract void ClearReference();
		protected abstract void DisposeCore();

		#region IDisposable Members

		public void Dispose()
		{
			DisposeCore();
		}

		#endregion
	}

	/// <summary>
	/// A replaceable reference to a <see cref="CachedItem"/>.
	/// </summary>
	/// <typeparam name="T">The type of the reference.</typeparam>
	[DoNotUseOutsideAssembly]
	internal sealed class CachedItemReference<T> : CachedItemReference
		where T : CachedItem
	{
		private T _item;

		private bool _eventsSuppressed;

		/// <summary>
		/// Occurs when the replaced item has changed.
		/// </summary>
		public event EventHandler<CachedItemChangedEventArgs> ItemChanged;

		/// <summary>
		/// Initializes a new instance of the <see cref="CachedItemReference{T}"/> class.
		/// </summary>
		public CachedItemReference(T initialValue)
		{
			_item = initialValue;
			// The item keeps this reference so that deleting it can clear the reference through
			// ClearReference.
			if (initialValue != null)
				initialValue.AddCrossReference(this);
		}

		protected override void DisposeCore()
		{
			if (_item != null)
				_item.RemoveCrossReference(this);
			_item = null;
		}

		public void SuppressEvents()
		{
			_eventsSuppressed = true;
		}

		public void ResumeEvents()
		{
			_eventsSuppressed = false;
		}

		internal override void ClearReference()
		{
			// The old item goes into the event arguments, because once cleared the value reads
			// null and listeners could no longer find which item was deleted.
			T old = _item;
			_item = null;
			if (!_eventsSuppressed)
				if (this.ItemChanged != null)
					this.ItemChanged(this, new CachedItemChangedEventArgs(old));
		}

		/// <summary>
		/// The value of the cached item replacement.
		/// </summary>
		public T Value
		{
			get { return _item; }
			set
			{
				// Cross-references move from the old item to the new one, so only the item
				// currently held can clear this reference.
				if (_item != value)
				{
					T old = _item;
					if (_item != null)
						_item.RemoveCrossReference(this);
					_item = value;
					if (_item != null)
						_item.AddCrossReference(this);
					if (!_eventsSuppressed)
						if (this.ItemChanged != null)
							this.ItemChanged(this, new CachedItemChangedEventArgs(old));
				}
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal sealed class CachedItemChangedEventArgs : EventArgs
	{
		private readonly CachedItem _oldElement;

		public CachedItemChangedEventArgs(CachedItem oldElement)
		{
			this._oldElement = oldElement;
		}

		public CachedItem OldValue
		{
			get { return _oldElement; }
		}
	}
}
