namespace Elteno.Dxp.Forms.Visuals.Plots
{
	using System;
	using System.Linq;
	using System.Windows.Forms;

	using Elteno.Dxp.Application.Visuals;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// A list of the categories of a 3D shape axis with the shape each one is drawn with. The
	/// context menu of a selected category sets its shape.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class Shape3DListView : ListView
	{
		private ShapeAxis3D axis;

		/// <summary>
		/// Initializes a new instance of the <see cref="Shape3DListView"/> class.
		/// </summary>
		public Shape3DListView()
		{
			this.View = View.Details;
			this.FullRowSelect = true;
			this.HideSelection = false;
			this.Columns.Add("Value", 160);
			this.Columns.Add("Shape", 120);

			var menu = new ContextMenuStrip();
			foreach (Shape3D shape in Shapes3D.CreateListOfAllShapes())
			{
				Shape3D item = shape;
				menu.Items.Add(Shape3DComboBox.GetShapeName(shape), null, (sender, e) => this.SetShapeOfSelected(item));
			}
			menu.Opening += (sender, e) => e.Cancel = this.axis == null || this.SelectedItems.Count == 0;
			this.ContextMenuStrip = menu;
		}

		/// <summary>
		/// Shows the categories and shapes of the axis.
		/// </summary>
		public void Init(ShapeAxis3D shapeAxis)
		{
			this.axis = shapeAxis;
			this.BeginUpdate();
			this.Items.Clear();
			ShapeMap3D map = shapeAxis.ShapeMap;
			foreach (CategoryKey category in map.Categories.ToList())
			{
				var item = new ListViewItem(category.ToString()) { Tag = category };
				item.SubItems.Add(Shape3DComboBox.GetShapeName(map[category]));
				this.Items.Add(item);
			}
			this.EndUpdate();
		}

		private void SetShapeOfSelected(Shape3D shape)
		{
			// All selected categories change in one transaction; the page's trigger refills the list.
			this.axis.Transactions.ExecuteTransaction(() =>
			{
				foreach (ListViewItem item in this.SelectedItems)
				{
					this.axis.ShapeMap[(CategoryKey)item.Tag] = shape;
				}
			});
		}
	}
}
