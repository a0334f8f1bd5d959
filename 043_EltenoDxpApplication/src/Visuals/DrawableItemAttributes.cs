using System.Drawing;

using Elteno.Dxp.Framework.Styles;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A mutable holder of color, position and size for a drawn item; every field can be replaced
	/// after construction.
	/// </summary>
	internal sealed class DrawableItemAttributes
	{
		#region Internal Fields

		private ColorInfo color;
		private SizeF size;
		private PointF location;

		#endregion Internal Fields

		#region Constructor(s)

		/// <summary>
		/// The parameter order is color, location, size, which differs from the field order of
		/// color, size, location.
		/// </summary>
		public DrawableItemAttributes(ColorInfo color, PointF location, SizeF size)
		{
			this.color = color;
			this.size = size;
			this.location = location;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the color
		/// </summary>
		public ColorInfo Color
		{
			get { return color; }
			set { color = value; }
		}

		/// <summary>
		/// Gets or sets the size
		/// </summary>
		public SizeF Size
		{
			get { return size; }
			set { size = value; }
		}

		/// <summary>
		/// Gets or sets the location
		/// </summary>
		public PointF Location
		{
			get { return location; }
			set { location = value; }
		}
		#endregion
	}
}
