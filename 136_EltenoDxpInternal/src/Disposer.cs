using System;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Disposer extensions
	/// </summary>
	[FriendVisible(true)]
	internal static class Disposer
	{
		/// <summary>
		/// Disposes an object if not null
		/// </summary>
		/// <param name="disposable"></param>
		public static void DisposeIfNotNull(this IDisposable disposable)
		{
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}

		/// <summary>
		/// Disposes an object using a container of IDisposable objects.  This is useful for objects whose IDisposable
		/// interface is explicitly implemented.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="disposable"></param>
		/// <param name="disposables"></param>
		/// <returns>the <paramref name="disposable"/> object</returns>
		/// <exception cref="InvalidOperationException">thrown if the <see cref="Disposables"/> object was already 
		/// disposed.</exception>
		public static T DisposeUsing<T>(this T disposable, Disposables disposables) where T : class, IDisposable
		{
			// A null input is passed through without touching the container, so chained calls on
			// optional resources need no guard.
			if (disposable == null)
			{
				return null;
			}
			// Add returning false means the container is already disposed; failing here keeps the
			// object from being silently left undisposed.
			if (!disposables.Add(disposable))
			{
				throw ExceptionHelper.InvalidOperation("The disposables have already been disposed.");
			}
			return disposable;
		}

		/// <summary>
		/// Disposes an object using a <see cref="DisposableCollection"/>.  This is useful for objects whose IDisposable
		/// interface is explicitly implemented.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="disposable"></param>
		/// <param name="disposables"></param>
		/// <returns>the <paramref name="disposable"/> object</returns>
		public static T DisposeUsing<T>(this T disposable, DisposableCollection disposables) where T : class, IDisposable
		{
			// Null is returned as is and nothing is added to the collection.
			if (disposable == null)
			{
				return null;
			}
			// Unlike the Disposables overload, the result of Add is not checked, so this overload
			// never throws on its own.
			disposables.Add(disposable);
			return disposable;
		}
	}
}
