using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// Web control for when we can't load the edit view of a custom visual.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DefaultVisualWebControl : WebControlBase
	{
		private readonly VisualContent visual;

		/// <summary>
		/// Constructs a new instance of <see cref="DefaultVisualWebControl"/>.
		/// </summary>
		/// <param name="visual">Visual.</param>
		public DefaultVisualWebControl(VisualContent visual)
		{
			this.visual = visual;
		}

		/// <summary>
		/// Gets the visual content.
		/// </summary>
		/// <returns>Visual content.</returns>
		protected override HtmlDiv GetContent()
		{
			var outerDiv = base.GetContent();

			var placeholder = new HtmlTable();
			var row = new HtmlTableRow();
			var cell = new HtmlTableCell();

			// A full-size table with a centred cell centres the message both ways inside the
			// visual area.
			placeholder.Style[HtmlTextWriterStyle.Width] = "100%";
			placeholder.Style[HtmlTextWriterStyle.Height] = "100%";
			cell.Align = "center";
			cell.VAlign = "middle";
			cell.Style[HtmlTextWriterStyle.Color] = Styles.Visualization.CustomPlotErrorMessageTextColor;

			var text = new TextControl
			{
				Text = Localization.Format(Elteno.Dxp.Application.Properties.Resources.VisualStandInTextFormat, visual.TypeId.DisplayName, visual.TypeId.Description)
			};

			cell.Controls.Add(text);
			row.Cells.Add(cell);
			placeholder.Rows.Add(row);

			outerDiv.Controls.Add(placeholder);

			return outerDiv;
		}
	}
}
