using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Disposes, when the application shuts down and this service is disposed, the objects that were
	/// registered for it, the last registered first.
	/// </summary>
	public sealed class ShutdownService : IDisposable
	{
		private static readonly object Sync = new object();
		private static readonly List<IDisposable> Registered = new List<IDisposable>();

		/// <summary>
		/// Registers the object to be disposed at shutdown and gives it back.
		/// </summary>
		public static T RegisterForDisposal<T>(T disposable) where T : class, IDisposable
		{
			if (disposable != null)
			{
				lock (Sync)
				{
					Registered.Add(disposable);
				}
			}
			return disposable;
		}

		/// <summary>
		/// Disposes the registered objects.
		/// </summary>
		public void Dispose()
		{
			IDisposable[] toDispose;
			lock (Sync)
			{
				toDispose = Registered.ToArray();
				Registered.Clear();
			}
			for (int i = toDispose.Length - 1; i >= 0; i--)
			{
				toDispose[i].Dispose();
			}
		}
	}
}
