using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

// ReSharper disable once CheckNamespace
namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// Wrap the visualization area and present scrollbars if needed.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class VisualizationAreaWebControl : WebControlBase
	{
		private readonly VisualPageWebControl visualPageWebControl;
		private Size currentAvailableSize;

		public VisualizationAreaWebControl(VisualPageWebControl visualPageWebControl)
		{
			this.visualPageWebControl = visualPageWebControl;
		}
		internal override void AttachChildren()
		{
			base.AttachChildren();
			AddControl(visualPageWebControl, DockStyle.Fill);
		}

		protected override Box CreateBoxCore(Box parentBox)
		{
			return new WebControlBox(ContainmentModel.VisualizationArea, this, parentBox);
		}

		protected override void OnResize(Rectangle availableArea)
		{
			base.OnResize(availableArea); // this might cause controls to be added.
			// Setting the bounds to empty and then back forces a layout, even though the final
			// bounds end up equal.
			Action<WebControlBase> invalidateLayout = c =>
			{
				Rectangle b = c.Bounds;
				c.Bounds = Rectangle.Empty;
				c.Bounds = b;
			};

			// Only when the size is unchanged, since a changed size already triggers layout on its
			// own.
			if (availableArea.Size.Equals(currentAvailableSize))
			{
				ForEachChild(control =>
				{
					// if we have a webControl inbetween let it do some work before we validate.
					if (control is IControlHostWebControl)
					{
						// make sure that controls know the size available before anything else, when we eg move from selection to interactions mode which can change the size of the scrollbars, walking upwards the tree in invalidateLayout
						for (WebControlBase c = control; c != this; c = c.Parent)
							invalidateLayout(c);
					}
				});
			}
			currentAvailableSize = availableArea.Size;
		}
	}
}
