using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Describes an area drawn in a plot, with an inner and an outer part.
    /// </summary>
    [DoNotUseOutsideAssembly]
    [Immutable]
    internal class DrawArea
    {
        readonly RectangleF outerBounds;
        readonly RectangleF innerBounds;
		readonly MarginsF    margins;
		readonly MarginsF    extendedMargins;
		readonly Box		 box;

		/// <summary>
		/// Constructor, old style.
		/// </summary>
		/// <param name="outerBounds">The outer bounds</param>
		/// <param name="innerBounds">The inner bounds</param>
		public DrawArea(RectangleF outerBounds, RectangleF innerBounds) {
			this.outerBounds = outerBounds;
			this.innerBounds = innerBounds;
			// Each margin is the gap between the two rectangles, e.g. outer top 0 and inner top 10
			// give a top margin of 10. Extended margins stay empty in this form.
			margins = new MarginsF(innerBounds.Top - outerBounds.Top, outerBounds.Bottom - innerBounds.Bottom, innerBounds.Left - outerBounds.Left, outerBounds.Right - innerBounds.Right);
			extendedMargins = MarginsF.Empty;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="outerBounds">The outer bounds</param>
		/// <param name="margins">The margins</param>
		/// <param name="extendedMargins">extended margins that represent an additional space that might be used by rendering.</param>
		/// <param name="box">The box to be used by an internal RenderContext</param>
		public DrawArea(RectangleF outerBounds, MarginsF margins, MarginsF extendedMargins = null, Box box = null)
		{
			this.outerBounds = outerBounds;
			this.margins = margins;
			this.extendedMargins = extendedMargins ?? MarginsF.Empty;
			this.box = box;

			// The box gets the outer bounds rounded to integer pixels and is then locked before
			// content renders into it.
			if (this.box != null)
			{
				// set box bounds
				this.box.SetBounds(Rectangle.Round(outerBounds));
				// lock(content will get box object from this.DrawArea when rendering over it )
				this.box.Lock();
			}

			// Inner bounds shrink by both the margins and the extended margins. An outer width of
			// 100 with horizontal margins of 20 and extended margins of 10 gives a width of 70.
			// Large margins can make the size negative.
			innerBounds = new RectangleF(
				this.outerBounds.Left + margins.Left + this.extendedMargins.Left,
				this.outerBounds.Top + margins.Top + this.extendedMargins.Top,
				this.outerBounds.Width - margins.Horizontal - this.extendedMargins.Horizontal,
				this.outerBounds.Height - margins.Vertical - this.extendedMargins.Vertical
			);
		}

        /// <summary>
        /// The outer bounds
        /// </summary>
        public RectangleF OuterBounds
        {
            get { return outerBounds; }
        }

        /// <summary>
        /// The inner bounds
        /// </summary>
        public RectangleF InnerBounds 
        {
            get { return innerBounds; }
        }

		/// <summary>
		/// The margins, not including extended margins
		/// </summary>
		public MarginsF Margins
		{
			get { return margins; }
		}

		/// <summary>
		/// The extended margins
		/// </summary>
		public MarginsF ExtendedMargins
		{
			get { return extendedMargins; }
		}

		/// <summary>
		/// 绘制区的可绘区域
		/// </summary>
		public Box Box
		{
			get { return box; }
		}
    }
}
