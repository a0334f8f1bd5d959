/*
 * Receives notice when a background task starts and when it finishes.
 */
namespace Elteno.Dxp.Framework.Threading
{
	[Elteno.Dxp.Internal.FriendVisibleAttribute(true)]
	internal interface IBackgroundTaskTracker
	{
		void TaskStarted();
		void TaskFinished();
	}
}
