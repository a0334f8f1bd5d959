/*
 * A mutable value type holding whole-number margins for all four sides. It adds each pair into a
 * per-axis total, writes itself to a JSON bundle, and compares by the four values.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	using Json;
	using Internal.Utilities;

	internal struct Margins
	{
		private int top, bottom, left, right;

		public Margins(int margins)
		{
			this.top = margins;
			this.bottom = margins;
			this.left = margins;
			this.right = margins;
		}

		public Margins(int top, int bottom, int left, int right)
		{
			this.top = top;
			this.bottom = bottom;
			this.left = left;
			this.right = right;
		}

		public int Top
		{
			get { return top; }
			set { top = value; }
		}

		public int Bottom
		{
			get { return bottom; }
			set { bottom = value; }
		}

		public int Left
		{
			get { return left; }
			set { left = value; }
		}

		public int Right
		{
			get { return right; }
			set { right = value; }
		}

		public int Horizontal
		{
			get { return right + left; }
		}

		public int Vertical
		{
			get { return top + bottom; }
		}

		/// <summary>
		/// The keys are written in the order top, right, bottom, left.
		/// </summary>
		public JsonBundle ToBundle()
		{
			return new JsonBundle()
			{
				["top"] = Top,
				["right"] = Right,
				["bottom"] = Bottom,
				["left"] = Left,
			};
		}

		public override int GetHashCode()
		{
			// The hash multiplies the four scaled sides. Equal margins give equal products, which
			// keeps it consistent with Equals. The product can go past the int range and wraps in
			// the default unchecked context.
			return 23 * (37 * top) * (37 * bottom) * (37 * left) * (37 * right);
		}

		public override bool Equals(object obj)
		{
			// Null, or anything that is not a Margins, compares as unequal.
			if (!(obj is Margins))
			{
				return false;
			}

			var m = (Margins) obj;

			return top.Equals(m.top) && bottom.Equals(m.bottom) && left.Equals(m.left) && right.Equals(m.right);
		}
	}
}
