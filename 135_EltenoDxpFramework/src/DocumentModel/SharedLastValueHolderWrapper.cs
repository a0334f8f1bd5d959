using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	/// <summary>
	/// A wrapper for <see cref="LastValueHolder{T}"/> that hold shared state, useful when the shared state should not be published.
	/// </summary>
	/// <typeparam name="T">The type of the value.</typeparam>
	[DoNotUseOutsideAssembly]
	internal class SharedLastValueHolderWrapper<T> : LastValueHolderWrapper<T>
	{
		/// <summary>
		/// Creates a new shared last value holder.
		/// </summary>
		/// <param name="lastValueHolder">Wrapped last value holder</param>
		public SharedLastValueHolderWrapper(LastValueHolder<T> lastValueHolder) : base(lastValueHolder) { }

		/// <summary>
		/// The current value holder.
		/// </summary>
		public override LastValueHolder<T> LastValueHolder
		{
			get
			{
				// The lock makes the check and the creation of the session copy happen together,
				// so two threads in the same session cannot each create their own holder.
				lock(this)
				{
					LastValueHolder<T> lastValueHolder;
					if (!SessionOverrides.CurrentOverrides.TryGetValueThreadSafe(this, out lastValueHolder))
					{
						// The first read in a session copies the shared holder, and later reads in
						// that session return this same copy.
						lastValueHolder = new LastValueHolder<T>(base.LastValueHolder);
						SessionOverrides.CurrentOverrides.SetValueThreadSafe(this, lastValueHolder);
					}
					return lastValueHolder;
				}
			}
		}

		/// <summary>
		/// Gets the current value.
		/// </summary>
		/// <returns>The current value.</returns>
		public override T GetValue()
		{
			lock(this)
			{
				LastValueHolder<T> lastValueHolder;
				// Until a session has created its copy, the value comes from the shared holder,
				// and no copy is made here.
				return SessionOverrides.CurrentOverrides.TryGetValueThreadSafe(this, out lastValueHolder) ? lastValueHolder.GetValue() : base.GetValue();
			}
		}
	}
}
