using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a legend section with information about the data table of the rendered data.
	/// </summary>
	/// <remarks>
	/// To access this type, import the Elteno.Dxp.Application.Visuals namespace.
	/// </remarks>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	public sealed class LegendDataTableItem : LegendItem
	{
		#region public properties

		/// <summary>
		/// Gets the title of this legend item.
		/// </summary>
		public override string Title
		{
			get
			{
				return Resources.LegendDataTableTitle;
			}
		}

		#endregion

		#region internal methods

		internal LegendDataTableItem(bool visible)
			: base(visible)
		{
		}

		/// <summary>
		/// Gets the minimum size needed to draw this legend item.
		/// </summary>
		/// <param name="viewContext">
		/// The render context for this legend item.
		/// </param>
		/// <param name="graphics">
		/// The graphics instance with which the rendering is done.
		/// </param>
		/// <param name="proposedSize">
		/// The size available to render this legend item.
		/// </param>
		/// <param name="purpose">
		/// The purpose of the size request.
		/// </param>
		/// <param name="itemBox">
		/// The Box that represents this item in the size layout.
		/// </param>
		/// <returns>
		/// The minimum size required to draw this legend item.
		/// </returns>
		internal override System.Drawing.Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, System.Drawing.Size proposedSize, RenderPurpose purpose, Box itemBox)
		{
			if (purpose == RenderPurpose.Export)
			{
				// Only exports reserve a measured height; otherwise the proposed size is taken as
				// is.
				return new Size(proposedSize.Width, GetHeight(graphics, ShowTitle, true));
			}

			return proposedSize;
		}

		/// <summary>
		/// Renders a legend item at the specified position using the specified graphics instance.
		/// </summary>
		/// <param name="viewContext">
		/// The render context for this legend item.
		/// </param>
		/// <param name="graphics">
		/// The graphics instance with which the rendering is done.
		/// </param>
		/// <param name="bounds">
		/// The area within which the rendering should be done.
		/// </param>
		/// <param name="purpose">
		/// The rendering purpose.
		/// </param>
		/// <param name="itemBox">
		/// The Box that represents this item in the size layout.
		/// </param>
		internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, System.Drawing.Rectangle bounds, RenderPurpose purpose, Box itemBox)
		{
			Visualization visualization = Context.GetAncestor<Visualization>();

			// With no data table reference nothing is drawn, matching GetHeight returning 0.
			if (visualization.Data.DataTableReference != null)
			{
				int top = bounds.Top;
				SfFont font = GetFontInternal();
				using (SfSolidBrush brush = new SfSolidBrush(itemBox.Color.ToColor()))
				{
					if (ShowTitle)
					{
						// The drawn title has its access keys stripped and a colon appended, while
						// GetHeight measures the raw resource string, so the two heights can
						// differ slightly.
						string stringForSingle = Resources.LegendDataTable.StripAccessKeys() + Resources.ColonWithoutSpaceStringForDisplay;
						SizeF sizeForSingle = graphics.MeasureString(stringForSingle, font);
						graphics.DrawString(stringForSingle, font, brush, new RectangleF(bounds.Left + 1, top, bounds.Width - 1, sizeForSingle.Height));
						// Heights are rounded to the nearest pixel, e.g. 14.6 becomes 15, the same
						// rounding GetHeight uses.
						top += (int)(sizeForSingle.Height + 0.5f);
					}

					string text = visualization.Data.DataTableReference.Name;
					SizeF size = graphics.MeasureString(text, font);
					graphics.DrawString(text, font, brush, new RectangleF(bounds.Left + 1, top, bounds.Width - 1, size.Height), SfStringFormat.GenericDefault);
				}
			}
		}

		#endregion

		#region private methods

		/// <summary>
		/// Returns 0 when there is no data table; otherwise sums the rounded heights of the title
		/// line and the table name line that are asked for.
		/// </summary>
		int GetHeight(SfGraphics graphics, bool title, bool dataTable)
		{
			Visualization visualization = Context.GetAncestor<Visualization>();

			if (visualization.Data.DataTableReference == null)
			{
				return 0;
			}

			SfFont font = GetFontInternal();
			int height = 0;
			if (title)
			{
				string stringForSingle = Resources.LegendDataTable;
				SizeF sizeForSingle = graphics.MeasureString(stringForSingle, font);
				height += (int)(sizeForSingle.Height + 0.5f);
			}

			if (dataTable)
			{
				string text = visualization.Data.DataTableReference.Name;
				SizeF size = graphics.MeasureString(text, font);
				height += (int)(size.Height + 0.5f);
			}

			return height;
		}

		LegendDataTableItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Serializes an instance of this class.
		/// </summary>
		/// <param name="context">
		/// A serialization context.
		/// </param>
		/// <param name="info">
		/// A serialization info element.
		/// </param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
