/*
 * Configures one axis of a 3D scale visualization. Get builds AxisSettings from an axis snapshot:
 * the axis letter taken from its name, single scale as the only supported scale type, default
 * scales from a SingleScale3DAdapter, one empty configured-scales container, and a scale-axis type
 * only when configuration is supported. Set applies the settings through a new adapter, writes any
 * expression, and copies a formatter unless the operation only sets the scale configuration. The
 * change trigger covers the same axis properties that Get reads.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Properties;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
	internal class ScaleAxis3DConfiguration : BaseScaleAxisConfiguration<ScaleAxis3D>
	{
		#region ConstructorAndCreate
		/// <summary>
		/// Maps the axis name to its letter and scale-axis type. For example, "Z" gives (Z,
		/// ScaleAxis3DZ). Any name other than "Y" or "Z", null included, gives the X pair.
		/// </summary>
		private static (XYZAxisType, ScaleAxisType) AxisType(ScaleAxis3D axisSnapshot)
		{
			XYZAxisType axisType = XYZAxisType.X;
			ScaleAxisType scaleAxisType = ScaleAxisType.ScaleAxis3DX;
			switch (axisSnapshot.Name)
			{
				case "Y":
					axisType = XYZAxisType.Y;
					scaleAxisType = ScaleAxisType.ScaleAxis3DY;
					break;

				case "Z":
					axisType = XYZAxisType.Z;
					scaleAxisType = ScaleAxisType.ScaleAxis3DZ;
					break;

				default:
					break;
			}

			return (axisType, scaleAxisType);
		}

		private ScaleAxis3DConfiguration(ScaleAxis3D axis)
			: base (axis)
		{
		}

		/// <summary>
		/// The constructor is private, so instances are created only through this factory.
		/// </summary>
		public static ScaleAxis3DConfiguration Create(ScaleAxis3D axis)
		{
			var axisConfiguration = new ScaleAxis3DConfiguration(axis);
			return axisConfiguration;
		}
		#endregion
		public override AxisSettings Get(ScaleAxis3D axisSnapshot)
		{
			ScaleTypeItem GetUnsupportedScale(ScaleType scaleType)
			{
				return new ScaleTypeItem(scaleType.ToString(), scaleType, false, false);
			}

			var visualization = axisSnapshot.Context.GetAncestor<Visualization>();

			var getDefaultScales = GetCurrentScale(axisSnapshot).GetDefaultScales(axisSnapshot);

			var (axisType, scaleAxisType) = AxisType(axisSnapshot);

			var visualizationData = axisSnapshot.Context.GetService<VisualizationData>();

			// Configuration needs a data table reference plus either axis-mode support or
			// categorical mode. Otherwise the last argument is null.
			bool supportsConfiguration = visualizationData?.DataTableReference != null
				&& (axisSnapshot.Configuration.SupportsAxisModes || axisSnapshot.AxisMode == AxisMode.Categorical);

			// visualization is dereferenced without a null check, so the snapshot must have a
			// Visualization ancestor.
			var settings = new AxisSettings(
				new IgnoreObjectValueType<Guid>(axisSnapshot.DocumentNodeId),
				new IgnoreObjectValueType<Guid>(visualization.Visual?.Id),
				new IgnoreObject<string>(visualization.TypeId.Name),
				new IgnoreObjectValueType<bool>(GetTransposedData(visualization).isTransposed),
				new IgnoreObject<IExpression>(new IExpression(axisSnapshot.Expression)),
				axisType,
				new IgnoreObject<ScaleTypesList>(new ScaleTypesList(new[]{
					new ScaleTypeItem(ScaleType.SingleScale.ToString(), ScaleType.SingleScale, true, true),
					GetUnsupportedScale(ScaleType.DualScale),
					GetUnsupportedScale(ScaleType.MultipleColor),
					GetUnsupportedScale(ScaleType.MultipleTrellis),
					GetUnsupportedScale(ScaleType.MultipleLine)
				})),
				getDefaultScales.ToArray(),
				new ConfiguredScalesContainer[]{new ConfiguredScalesContainer(string.Empty, Array.Empty<IndividualConfiguredScale>())},
				supportsConfiguration ? scaleAxisType : default(ScaleAxisType?));

			return settings;
		}

		public override CategoryKey MergeKeyToCategoryKey(string mergeKey)
		{
			// Every merge key maps to the empty category key.
			return CategoryKey.Empty;
		}

		/// <summary>
		/// Fires on scale label visibility, the listed axis properties, scale formatting changes
		/// and the transposition state.
		/// </summary>
		public override Trigger GetOnChangeTrigger () => Trigger.CreateCompositeTrigger (Trigger.CreatePropertyTrigger (Axis.Scale, ScaleBase.PropertyNames.ShowLabels), Trigger.CreatePropertyTrigger (Axis, ScaleAxisBase.PropertyNames.IndividualScaling, ScaleAxisBase.PropertyNames.IndividualScalingMode, Visuals.Axis.PropertyNames.Expression, ScaleAxisBase.PropertyNames.ShowAxisSelector, ScaleAxisBase.PropertyNames.Reversed, ScaleAxisBase.PropertyNames.TransformType, ScaleAxisBase.PropertyNames.Range, ScaleAxisBase.PropertyNames.ManualZoom), Axis.Scale.Formatting.CreateFormattingTrigger (), GetTransposedData (Visualization).trigger);

		public override IEnumerable<string> GetSearchStrings(ScaleAxis3D modelSnapshot)
		{
			yield return Resources.VisualizationPropertiesPanel_Tab_Configuration;
			yield return Resources.VisualizationPropertiesPanel_Axis_Card_Search_Terms;
			var (axisType, _) = AxisType(modelSnapshot);
			// The header is formatted with the axis letter. X also adds the category-axis term, Y
			// adds the value-axis term, and Z adds neither.
			yield return Resources.VisualizationPropertiesPanel_Axis_Card_Header.Printf(axisType.ToString());
			if (axisType == XYZAxisType.X)
			{
				yield return Resources.VisualizationPropertiesPanel_Axis_Card_Header_Category_Axis;
			}
			else if (axisType == XYZAxisType.Y)
			{
				yield return Resources.VisualizationPropertiesPanel_Axis_Card_Header_Value_Axis;
			}
			yield return Resources.VisualizationPropertiesPanel_Card_with_axis_expression_search_term;
			yield return Resources.VisualizationPropertiesPanel_Axis_Scale_Labels_Radio_Header;
			yield return Resources.VisualizationPropertiesPanel_Axis_Scale_Settings_Reverse_Scale;
			yield return Resources.VisualizationPropertiesPanel_Axis_Format_Header;
			yield return modelSnapshot.Expression;
		}

		public override (AxisSettings, bool) Set(AxisSettings axisSettings)
		{
			var containsError = false;

			// One adapter is created per call and shared by both branches below.
			var scaleAdapter = GetCurrentScale(Axis);

			bool SetScaleConfiguration()
			{
				// The adapter's error result is ORed in, so an error that is already set stays
				// set. The expression is written only when it is non-null.
				containsError |= scaleAdapter.Set(Axis, axisSettings);

				var expression = axisSettings.Expression?.Value;
				if (expression?.Expression != null)
				{
					Axis.Expression = expression.Expression;
				}

				return containsError;
			}

			// A scale-configuration-only operation returns before the formatter copy.
			if (axisSettings.Operation == AxisOperation.SetScaleConfiguration)
			{
				containsError = SetScaleConfiguration();
				return (axisSettings, containsError);
			}

			containsError = SetScaleConfiguration();
			CopyFormatter(axisSettings, scaleAdapter);

			return (axisSettings, containsError);
		}
		private SingleScale3DAdapter GetCurrentScale(ScaleAxis3D axis)
		{
			// A new adapter is built on every call and wraps HandleFormatting and
			// GetFormattingNode as callbacks.
			return new SingleScale3DAdapter(axis, HandleFormatting, GetFormattingNode);
		}
	}
}
