using System.Threading;

namespace Elteno.Dxp.Internal.Threading
{
	/// <summary>
	/// Sets up threads that the application starts for background work.
	/// </summary>
	internal static class BackgroundThread
	{
		/// <summary>
		/// Names <paramref name="thread"/>, unless it already has a name (a thread can be named once).
		/// </summary>
		internal static void SetName(string name, Thread thread)
		{
			if (thread.Name == null)
			{
				thread.Name = name;
			}
		}

		/// <summary>
		/// Names <paramref name="thread"/>, makes it a background thread so it does not keep the
		/// process alive, sets its apartment (unless Unknown) and starts it unless told not to
		/// (callers that pass a start parameter start it themselves).
		/// </summary>
		internal static void SetupBackgroundThread(string name, Thread thread, ApartmentState apartmentState = ApartmentState.Unknown, bool start = true)
		{
			SetName(name, thread);
			thread.IsBackground = true;
			if (apartmentState != ApartmentState.Unknown)
			{
				thread.SetApartmentState(apartmentState);
			}
			if (start)
			{
				thread.Start();
			}
		}
	}
}
