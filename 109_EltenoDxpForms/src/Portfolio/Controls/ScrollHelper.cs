using System;
using System.Windows.Forms;
using System.Drawing;


using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Portfolio.Controls
{
	/// <summary>
	/// Helper class for calculating auto scrolling in scrollable areas.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	static class ScrollHelper
	{
		#region Variables and constants
		/// <summary>
		/// Defines the speed of the scrolling when autoscrolling. 20 is the fastest.
		/// </summary>
		public const int FastestDelayBeforeAutoScrollInMs = 20;
		/// <summary>
		/// Defines the speed of the scrolling when autoscrolling. 250 is the slowest.
		/// </summary>
		public const int SlowestDelayBeforeAutoScrollInMs = 250;

		public enum ScrollDirection { None = 0, Up = 1, Down = 2 };
		#endregion

		/// <summary>
		/// Returns the edge the point is near and, through speed, how deep into that edge band it
		/// is, from 0 at one row height from the edge to 1 at the edge itself. With rowHeight 20
		/// and Y 5: (20 - 5) / 20 = 0.75, Up. With height 400 and Y 395: (20 - 400 + 395) / 20 =
		/// 0.75, Down. A point outside the area gives a speed above 1.
		/// </summary>
		public static ScrollDirection GetAutoScrollSpeedAndDirection(Point clientPoint, int rowHeight, int height, out float speed)
		{
			speed = 0;
			ScrollDirection scrollDirection = ScrollDirection.None;
			// calculate scroll speed and direction to be able to have controll over scroll speed when reaching the edges of the list.
			if (clientPoint.Y < rowHeight)
			{
				// speed = 0..1 depending on how far away from the end of the list we are, 0 close to one row height, 1 at the end.
				speed = (float)(rowHeight - clientPoint.Y) / (float)rowHeight;
				scrollDirection = ScrollDirection.Up;
			}
			else if (clientPoint.Y > height - rowHeight)
			{
				// speed = 0..1 depending on how far away from the end of the list we are, 0 close to one row height, 1 at the end.
				speed = (float)(rowHeight - height + clientPoint.Y) / (float)rowHeight;
				scrollDirection = ScrollDirection.Down;
			}
			return scrollDirection;
		}

		/// <summary>
		/// Helper method to calculate if it is time to autoscroll. Depending on the speed of autoscroll
		/// allow scrollng every X ms. Speed is based on how close to the edge of the list the mouse is.
		/// A usecase would be to autoscroll after 250 ms if the mouse cursor is close to the edge, decreasing to 20 ms
		/// when the mouse is at the end of the list. (20 being represented by FastestDelayBeforeAutoScrollInMs)
		/// </summary>
		public static bool ShouldScroll(float speed, DateTime previousScrollTime)
		{
			DateTime currentTime = DateTime.Now;
			// The delay shrinks linearly as speed rises: speed 1 gives 20 ms, speed 0 gives 250
			// ms, speed 0.5 gives 20 + 0.5 * 230 = 135 ms.
			float msForNextScroll = FastestDelayBeforeAutoScrollInMs + (1 - speed) * (SlowestDelayBeforeAutoScrollInMs - FastestDelayBeforeAutoScrollInMs);
			if ((currentTime - previousScrollTime).TotalMilliseconds > msForNextScroll)
			{
				return true;
			}
			return false;
		}
	}
}
