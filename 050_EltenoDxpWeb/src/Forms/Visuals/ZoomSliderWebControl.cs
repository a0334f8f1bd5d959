/*
 * Hosts the zoom slider view in the control layout. It creates a ZoomSliderWebViewControl and sets
 * its orientation. It is visible only while the zoomable can zoom, and it sizes itself from the
 * view's box layout. It also queues a client initialize script with the view's settings.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;
using System.Drawing;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	internal sealed class ZoomSliderWebControl : WebControlBase
	{
		private readonly IZoomable zoomable;
		private readonly ZoomSliderWebViewControl viewControl;

		public ZoomSliderWebControl(IZoomable zoomable, bool horizontal)
		{
			this.zoomable = zoomable;
			this.viewControl = new ZoomSliderWebViewControl(zoomable);
			this.viewControl.View.Settings.Horizontal = horizontal;
		}

		public override bool Visible
		{
			get { return this.zoomable.CanZoom; }
		}

		internal override void AttachChildren()
		{
			base.AttachChildren();
			this.AddControl(this.viewControl, DockStyle.None);
		}

		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			// The layout height is used as the thickness across the slider: horizontal with height
			// 24 and a 300x200 proposal gives 300x24, while vertical gives 24x200.
			var size = this.viewControl.View.GetPreferredOuterHeight();

			if (this.viewControl.View.Settings.Horizontal)
			{
				return new Size(proposedInnerSize.Width, size);
			}
			else
			{
				return new Size(size, proposedInnerSize.Height);
			}
		}

		protected override void GetContentInitializationScripts(ScriptChanges scripts)
		{
			base.GetContentInitializationScripts(scripts);

			var id = this.viewControl.View.Id;
			var json = this.viewControl.View.CreateSettings(this.Bounds.Size);
			// CreateSettings returns null when the view has no container box; in that case no
			// initialize script is added.
			if (json != null)
			{
				// Arguments are this control's id, the view's id and the serialized settings.
				var script = Localization.FormatInvariant("Elteno.Visuals.ZoomSlider.initialize('#{0}','{1}',{2});", this.Id, id, JsonSerializer.Serialize(json));

				scripts.Add(new ScriptChange(script));
			}
		}

		protected override Box CreateBoxCore(Box parentBox)
		{
			return new WebControlBox(ContainmentModel.ZoomSliderArea, this, parentBox, null, null, null);
		}

		protected override bool TriggerClientResize
		{
			get { return true; }
		}
	}
}
