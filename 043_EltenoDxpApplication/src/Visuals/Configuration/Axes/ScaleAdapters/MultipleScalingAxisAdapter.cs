/*
 * Derives a ScaleAxis's scaling mode from its IndividualScaling, IndividualScalingMode and
 * dual-scale flags, and sets those flags for each mode. FromAxis returns a line-chart subclass for
 * the Y axis inside a LineChart. The base has no scale-by-line support: ScaleByLine reads false
 * and ignores writes.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
	internal class MultipleScalingAxisAdapter
	{
		private readonly ScaleAxis axis;
		protected MultipleScalingAxisAdapter(ScaleAxis axis)
		{
			this.axis = axis;
		}
		
		public virtual bool HasScaleByLine => false;
		/// <summary>
		/// Dual scales suppress individual scaling, so with dual scales on this is true only when
		/// scaling by line.
		/// </summary>
		public bool IndividualScaling => ScaleByLine || (axis.IndividualScaling && !IsDualScales);

		public bool IsDualScales => axis.IsDualScalesEnabled;

		public bool IsSingleScale => !IndividualScaling && !IsDualScales;

		public bool ScaleByColor => !ScaleByLine
									&& axis.IndividualScalingMode == IndividualScalingMode.Color;

		public virtual bool ScaleByLine { get => false; set { } }

		public virtual string ScaleByLineTitle => string.Empty;

		public bool ScaleByPanel => !ScaleByLine
									&& axis.IndividualScalingMode == IndividualScalingMode.Trellis;

		/// <summary>
		/// Fires when either individual-scaling property changes, or when the subclass's
		/// scale-by-line trigger fires.
		/// </summary>
		public Trigger Trigger => Trigger.CreateCompositeTrigger(
			Trigger.CreatePropertyTrigger(axis,
				ScaleAxis.PropertyNames.IndividualScaling,
				ScaleAxis.PropertyNames.IndividualScalingMode),
			ScaleByLineTrigger);

		protected virtual Trigger ScaleByLineTrigger => Trigger.NeverTrigger;

		public static MultipleScalingAxisAdapter FromAxis(ScaleAxis axis)
		{
			if (axis.Context.GetAncestor<LineChart>() != null && axis.Name == AxisConstants.Y)
				return new LineChartMultipleScalingAxisAdapter(axis);

			return new MultipleScalingAxisAdapter(axis);
		}

		public void SetIndividualScaling()
		{
			ScaleByLine = false;
			axis.IndividualScaling = true;
		}

		public void SetScaleByColor()
		{
			axis.IndividualScaling = true;
			axis.IndividualScalingMode = IndividualScalingMode.Color;
		}

		public void SetScaleByPanel()
		{
			axis.IndividualScaling = true;
			axis.IndividualScalingMode = IndividualScalingMode.Trellis;
		}

		public void SetSingleScale()
		{
			ScaleByLine = false;

			// When the configuration does not support multiple scalings, IndividualScaling is left
			// as it is.
			if (axis.Configuration.SupportsMultipleScalings)
				axis.IndividualScaling = false;
		}
	}
}
