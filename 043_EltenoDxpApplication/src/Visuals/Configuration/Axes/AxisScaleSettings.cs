/*
 * Builds IScaleSettings values, each holding up to three CheckboxState entries: log scale,
 * reversed, and a third slot used for relative scale. The values are read from a whole axis, one
 * category of an axis, the axis root defaults, or a box plot. The overloads differ only in where
 * they read the transform type and the reversed flag. The default overload sends the log checkbox
 * through GetDefaultLogScaleSettings and the other three through GetLogScaleSettings; both helpers
 * return null when the axis configuration does not support transformations.
 */
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
	/// <summary>
	/// This class is a helper class to create CheckboxStates for the IScaleSettings used for axes (including axes
	/// with element selection and axes with category selection) and axes on BoxPlot.
	/// </summary>
	internal class AxisScaleSettings
	{
		/// <summary>
		/// Builds the log-scale checkbox for a given transform type. It is checked only when the
		/// type is Log10 and the axis is numeric. A non-numeric axis gets false for both the
		/// wrapped flag and the checked state, so a Log10 transform on such an axis still reads as
		/// unchecked.
		/// </summary>
		private static CheckboxState GetLogScaleSettings(ScaleAxisBase scaleAxis, AxisTransformType axisTransformType)
		{
			if (!((IDataAxis)scaleAxis).Configuration.SupportsTransformations) return null;
			var isLog = axisTransformType == AxisTransformType.Log10;
			if (scaleAxis.IsNumericAxis)
			{
				return new CheckboxState(new IgnoreObjectValueType<bool>(true), isLog);
			}
			return new CheckboxState(new IgnoreObjectValueType<bool>(false), false);
		}

		/// <summary>
		/// Root-default variant: the checked state comes from the root value of the indexed
		/// transform type, and the wrapped flag mirrors IsNumericAxis. Unlike GetLogScaleSettings,
		/// the checked state is not forced to false for non-numeric axes.
		/// </summary>
		private static CheckboxState GetDefaultLogScaleSettings(ScaleAxis scaleAxis)
		{
			if (!((IDataAxis)scaleAxis).Configuration.SupportsTransformations) return null;
			var isLog = scaleAxis.IndexedTransformType.RootValue == AxisTransformType.Log10;
			return new CheckboxState(new IgnoreObjectValueType<bool>(scaleAxis.IsNumericAxis), isLog);
		}

		/// <summary>
		/// Axis-wide values, with the third slot left null.
		/// </summary>
		internal static IScaleSettings GetScaleSettings(ScaleAxisBase scaleAxis)
		{
			return new IScaleSettings(
				GetLogScaleSettings(scaleAxis, scaleAxis.TransformType),
				new CheckboxState(new IgnoreObjectValueType<bool>(true), scaleAxis.Reversed),
				null);
		}


		/// <summary>
		/// Reads the transform type and reversed flag for one category by key, from the indexed
		/// values rather than the axis-wide properties.
		/// </summary>
		internal static IScaleSettings GetScaleSettings(ScaleAxis scaleAxis, CategoryKey key)
		{
			return new IScaleSettings(
				GetLogScaleSettings(scaleAxis, scaleAxis.IndexedTransformType[key]),
				new CheckboxState(new IgnoreObjectValueType<bool>(true), scaleAxis.IndexedReversed[key]),
				null);
		}

		/// <summary>
		/// This is the only overload that fills the third slot, taking it from the box plot's
		/// UseRelativeScale.
		/// </summary>
		internal static IScaleSettings GetScaleSettings(ScaleAxis scaleAxis, BoxPlot boxPlot)
		{
			return new IScaleSettings(
				GetLogScaleSettings(scaleAxis, scaleAxis.TransformType),
				new CheckboxState(new IgnoreObjectValueType<bool>(true), scaleAxis.Reversed),
				new CheckboxState(new IgnoreObjectValueType<bool>(true), boxPlot.UseRelativeScale));
		}

		internal static IScaleSettings GetDefaultScaleSettings(ScaleAxis scaleAxis)
		{
			return new IScaleSettings(
				GetDefaultLogScaleSettings(scaleAxis),
				new CheckboxState(new IgnoreObjectValueType<bool>(true), scaleAxis.IndexedReversed.RootValue),
				null);
		}
	}
}
