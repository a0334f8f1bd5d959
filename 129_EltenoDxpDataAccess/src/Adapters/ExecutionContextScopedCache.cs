using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// A cache of values kept for the life of one data adapter execution context. Adapters and
	/// prompt models get it from the context (<c>GetService&lt;ExecutionContextScopedCache&gt;()</c>)
	/// to share values that are costly to fetch, such as service descriptions, under a key.
	/// </summary>
	public sealed class ExecutionContextScopedCache
	{
		private readonly object syncRoot = new object();
		private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.Ordinal);

		/// <summary>
		/// Gets the value stored under the key; when there is none, the factory creates it and it
		/// is stored for later calls.
		/// </summary>
		/// <typeparam name="T">The type of the value.</typeparam>
		/// <param name="key">The key of the value.</param>
		/// <param name="factory">Creates the value when none is stored.</param>
		/// <returns>The stored or newly created value.</returns>
		public T Get<T>(string key, Func<T> factory)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			if (factory == null)
			{
				throw new ArgumentNullException(nameof(factory));
			}

			lock (this.syncRoot)
			{
				object value;
				if (this.values.TryGetValue(key, out value))
				{
					return (T)value;
				}
			}

			// The factory may be slow (it can call a server), so it runs outside the lock; when
			// two callers race, the first value stored wins.
			T created = factory();
			lock (this.syncRoot)
			{
				object value;
				if (this.values.TryGetValue(key, out value))
				{
					return (T)value;
				}

				this.values[key] = created;
				return created;
			}
		}

		/// <summary>
		/// Stores the value under the key, replacing any value stored before.
		/// </summary>
		/// <typeparam name="T">The type of the value.</typeparam>
		/// <param name="key">The key of the value.</param>
		/// <param name="value">The value to store.</param>
		public void Set<T>(string key, T value)
		{
			if (key == null)
			{
				throw new ArgumentNullException(nameof(key));
			}

			lock (this.syncRoot)
			{
				this.values[key] = value;
			}
		}
	}
}
