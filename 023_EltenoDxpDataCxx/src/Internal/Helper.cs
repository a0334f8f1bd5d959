using System;
using System.Runtime.InteropServices;

namespace Elteno.Dxp.Data.Cxx.Internal
{
	/// <summary>
	/// Runs calls into the native data engine, turning a fault inside the engine (or an engine that
	/// cannot be loaded) into a managed <see cref="QueryExecutionException"/>.
	/// </summary>
	internal static class Helper
	{
		public static void SafeExecute(Action action)
		{
			SafeExecute<object>(() =>
			{
				action();
				return null;
			});
		}

		public static T SafeExecute<T>(Func<T> function)
		{
			try
			{
				return function();
			}
			catch (SEHException ex)
			{
				throw new QueryExecutionException("The data engine failed: " + ex.Message, ex);
			}
			catch (DllNotFoundException ex)
			{
				throw new QueryExecutionException("The data engine could not be loaded: " + ex.Message, ex);
			}
			catch (EntryPointNotFoundException ex)
			{
				throw new QueryExecutionException("The data engine lacks a method: " + ex.Message, ex);
			}
		}
	}
}
