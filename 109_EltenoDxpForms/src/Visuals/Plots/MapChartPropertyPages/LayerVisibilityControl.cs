using System;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots.MapChartPropertyPages
{
	/// <summary>
	/// A control used for modifying contents of a layer for a map chart.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal partial class LayerVisibilityControl : System.Windows.Forms.UserControl
	{
		/// <summary> The MapChartLayer model </summary>
		private MapChartLayer layer;
		private Guid stickyGuid;
		private bool isUpdating;

		/// <summary>
		/// Constructor for creation in the Designer.
		/// </summary>
		public LayerVisibilityControl()
		{
			InitializeComponent();
			// The ExternalEventManager created in Init needs a container, which is disposed
			// together with this control.
			if (components == null)
				components = new System.ComponentModel.Container();

			this.trackBar.Minimum = 0;
			this.trackBar.Maximum = 18;
			this.trackBar.ValueLow = 0;
			this.trackBar.ValueHigh = 18;
			stickyGuid = Guid.Empty;

			trackBar.Enter += OnTrackBarEnter;
			trackBar.ValueChanged += OnTrackBarValueChanged;
		}

		/// <summary>
		/// The Id of the Layer for this control.
		/// </summary>
		public Guid LayerId { get; private set; }

		/// <summary>
		/// Initializes the control with the given <see cref="MapChartLayer" />.
		/// </summary>
		public void Init(MapChartLayer layer)
		{
			Robustness.ValidateArgumentNotNull("layer", layer);
			// A control is bound to one layer only; calling Init a second time throws.
			if (this.layer != null)
				throw ExceptionHelper.InvalidOperation("Init cannot be called twice.");
			this.layer = layer;
			LayerId = layer.DocumentNodeId;

			ExternalEventManager manager = new ExternalEventManager(components);
			manager.AddEventHandler(OnUpdateControls, GetUpdateControlsTrigger(this.layer));
			OnUpdateControls();
		}

		private static Trigger GetUpdateControlsTrigger(MapChartLayer layer)
		{
			return Trigger.CreatePropertyTrigger(layer, MapChartLayer.PropertyNames.Title,
				MapChartLayer.PropertyNames.VisibleZoomLevelRange);
		}

		private static ZoomLevelRange ValuesToModel(int lowValue, int highValue)
		{
			// The slider ends 0 and 18 mean no limit and map to null. For example, (0, 12) becomes
			// (null, 12) and (5, 18) becomes (5, null).
			int? start = lowValue == 0 ? (int?)null : lowValue;
			int? end = highValue == 18 ? (int?)null : highValue;
			return new ZoomLevelRange(start, end);
		}

		private static int ValueToView(int? value, bool isLowValue)
		{
			// A null bound is shown at the matching slider end: 0 for the low bound, 18 for the
			// high bound.
			if (!value.HasValue)
				return isLowValue ? 0 : 18;
			return value.Value;
		}

		private void OnTrackBarEnter(object sender, EventArgs e)
		{
			// Each time the slider is entered, a new sticky id groups that drag into one
			// transaction.
			stickyGuid = Guid.NewGuid();
		}

		private void OnTrackBarValueChanged(object sender, EventArgs e)
		{
			if (isUpdating)
				return;

			layer.Transactions.ExecuteStickyTransaction(stickyGuid, delegate
																	{
																		layer.VisibleZoomLevelRange =
																			ValuesToModel(trackBar.ValueLow,
																						  trackBar.ValueHigh);
																	});
		}

		/// <summary>
		/// Updates the controls from the layer.
		/// </summary>
		private void OnUpdateControls()
		{
			// The flag stops the ValueChanged events raised here from writing the values back to
			// the model.
			isUpdating = true;
			layerTextLabel.Text = layer.Title;
			trackBar.ValueLow = ValueToView(layer.VisibleZoomLevelRange.Start, true);
			trackBar.ValueHigh = ValueToView(layer.VisibleZoomLevelRange.End, false);
			isUpdating = false;
		}

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="LayerVisibilityControl"/> and optionally releases the managed
		/// resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
