using System.Collections.Generic;
using System.Drawing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals {
	/// <exclude/>
	/// <summary>
	/// Comparer for comparing visual appearance order.<br />
	/// Note that this comparer imposes orderings that are inconsistent with equals. 
	/// Two visuals with different locations could compare equal.<br />
	/// Only developers writing internal code should use this class directly.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class VisualAppearanceOrderComparer : IComparer<Visual> {

		/// <summary>
		/// See <see cref="IComparer{T}.Compare"/>.
		/// </summary>
		public int Compare(Visual x, Visual y) {
			// Visuals are ordered top to bottom, then left to right by their upper-left corner.
			Point xLocation = x.GetBounds().Location;
			Point yLocation = y.GetBounds().Location;

			if (xLocation == yLocation) {
				return 0;
			}
			if (xLocation.Y == yLocation.Y) {
				if (xLocation.X >= yLocation.X) {
					return 1;
				}
				return -1;
			}
			if (xLocation.Y < yLocation.Y) {
				return -1;
			}

			return 1;
		}
	}
}
