using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// A mutable class holding float margins for all four sides, with per-axis totals. It can be
	/// built from one value, from a vertical and horizontal pair, from four values, or by copying a
	/// Margins or another MarginsF. Empty returns a new zero instance on every call, so changing
	/// one copy does not change another. Because it is a class, copies are shared by reference
	/// unless the copy constructor is used.
	/// </summary>
	internal sealed class MarginsF
	{
		private float topMargin, bottomMargin, leftMargin, rightMargin;

		public static MarginsF Empty
		{
			get { return new MarginsF(0); }
		}

		public MarginsF(float margins)
		{
			this.topMargin = margins;
			this.bottomMargin = margins;
			this.leftMargin = margins;
			this.rightMargin = margins;
		}

        /// <summary>
        /// The vertical value sets top and bottom, and the horizontal value sets left and right.
        /// For example, (2, 5) gives Vertical 4 and Horizontal 10.
        /// </summary>
        public MarginsF(float vertical, float horizontal)
        {
            this.topMargin = vertical;
            this.bottomMargin = vertical;
            this.leftMargin = horizontal;
            this.rightMargin = horizontal;
        }

		public MarginsF(Margins margins)
		{
			Robustness.ValidateArgumentNotNull("margins", margins);

			// The integer sides widen to float.
			this.topMargin = margins.Top;
			this.bottomMargin = margins.Bottom;
			this.leftMargin = margins.Left;
			this.rightMargin = margins.Right;
		}

		/// <summary>
		/// The values are copied, so later changes to either instance do not affect the other.
		/// </summary>
		public MarginsF(MarginsF margins)
		{
			Robustness.ValidateArgumentNotNull("margins", margins);

			topMargin = margins.Top;
			bottomMargin = margins.Bottom;
			leftMargin = margins.Left;
			rightMargin = margins.Right;
		}

		public MarginsF(float top, float bottom, float left, float right)
		{
			this.topMargin = top;
			this.bottomMargin = bottom;
			this.leftMargin = left;
			this.rightMargin = right;
		}

		public float Top
		{
			get { return topMargin; }
			set { topMargin = value; }
		}

		public float Bottom
		{
			get { return bottomMargin; }
			set { bottomMargin = value; }
		}

		public float Left
		{
			get { return leftMargin; }
			set { leftMargin = value; }
		}

		public float Right
		{
			get { return rightMargin; }
			set { rightMargin = value; }
		}

		/// <summary>
		/// The left and right sides add up to the horizontal total, and the top and bottom add up
		/// to the vertical total.
		/// </summary>
		public float Horizontal => rightMargin + leftMargin;

		public float Vertical => topMargin + bottomMargin;
	}
}
