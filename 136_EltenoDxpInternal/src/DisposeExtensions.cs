using System;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Internal
{
	/// <summary>
	/// Extension methods for disposables
	/// </summary>
	internal static class DisposeExtensions
	{
		/// <summary>
		/// Dispose IDisposable if not null
		/// </summary>
		public static void DisposeIfNotNull(this IDisposable disposable)
		{
			if (disposable != null)
			{
				disposable.Dispose();
			}
		}

		/// <summary>
		/// Mark the instance for being disposed by the provided container
		/// if the instance started in the local scope
		/// </summary>
		public static T DisposeUsing<T>(this T disposable, Disposables disposables) where T : class, IDisposable
		{
			// A null disposable passes through unchanged and is never added.
			if (disposable == null)
			{
				return null;
			}

			// Add returns false only after the container is disposed, so this throws instead of
			// leaving the item undisposed.
			if (!disposables.Add(disposable))
			{
				throw ExceptionHelper.InvalidOperation("The disposables have already been disposed.");
			}

			return disposable;
		}

		/// <summary>
		/// Mark the instance for being disposed by the provided container
		/// if the instance started in the local scope
		/// </summary>
		public static T DisposeUsing<T>(this T disposable, DisposableCollection disposables) where T : class, IDisposable
		{
			if (disposable == null)
			{
				return null;
			}

			disposables.Add(disposable);

			return disposable;
		}

		/// <summary>
		/// Mark the instance for being disposed by the provided container
		/// if the instance started in the local scope
		/// </summary>
		public static T DisposeUsing<T>(this T disposable, Disposable handle) where T : class, IDisposable
		{
			if (disposable == null)
			{
				return null;
			}

			// Throws InvalidOperationException if the handle already holds a disposable.
			handle.Assign(disposable);

			return disposable;
		}
	}
}
