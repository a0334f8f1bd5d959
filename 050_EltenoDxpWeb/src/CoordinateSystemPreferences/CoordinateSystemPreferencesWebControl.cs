using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms;

namespace Elteno.Dxp.Web.CoordinateSystemPreferences {

	/// <summary>
	/// Views and sets the Coordinate system settings of the map applied to viewers or layers.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class CoordinateSystemPreferencesWebControl : WebControlBase {

		/// <summary>
		/// Gets the <see cref="CoordinateSystemPreferencesWebViewControl"/>
		/// </summary>
		public CoordinateSystemPreferencesWebViewControl CspWebViewControl { get; private set; }

		/// <summary>
		/// Initialization of the new <see cref="CoordinateSystemPreferencesWebViewControl"/>
		/// </summary>
		public void InitializeCoordinateSystemPreferencesWebViewControl(DocumentNode documentNode) {
			// The old control is removed and disposed before the new one is built, so only one
			// view control is ever attached.
			if (this.CspWebViewControl != null) {
				this.RemoveControl(this.CspWebViewControl);
				this.CspWebViewControl.Dispose();
			}

			this.CspWebViewControl = new CoordinateSystemPreferencesWebViewControl(documentNode);

			//To get the projection from userinterface.
			if (documentNode is MapChartLayer layer) {
				// A layer with no projection is marked by the "NoneIdentifier" text; other
				// projections use the identifier from their display name, which may be null.
				this.CspWebViewControl.View.SetSelectedCrsIdentifier(layer.Projection == Projection.None ? "NoneIdentifier" : ProjectionService.GetDisplayName(layer.Projection, null)?.Identifier);
			}

			this.AddControl(this.CspWebViewControl, DockStyle.None);
			return;
		}
	}
}
