/*
 * Builds the panel's range inputs, range button and include-zero checkbox from an axis's state,
 * and validates and applies typed range bounds. GetScaleRange chooses an X or Y builder for a
 * single scale, based on the axis name, and a keyed dual/multiple builder for other scale types.
 * ValidateAndSetRangeValue trims and parses the text with a ValueParser and checks the log and
 * ordering rules. It then replaces one bound of the axis-wide or keyed AxisRange and keeps the
 * other. ScaleTypes holds fixed groups of scale types.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
    internal class ScaleRange
    {
        internal enum RangeValueType
        {
            High, Low
        }

        internal static ScaleRangeSettings GetScaleRange(ScaleAxisBase scaleAxis, ScaleType scaleType, CategoryKey key = null)
        {
            // The single-scale branch ignores the key; any other scale type casts the axis to
            // ScaleAxis.
            return scaleType switch
            {
                ScaleType.SingleScale => scaleAxis.Name.EqualsOrdinal("X") ? GetXScaleRange(scaleAxis) : GetYScaleRange(scaleAxis),
                _ => GetDualOrMultipleScaleRange((ScaleAxis)scaleAxis, key),
            };
        }

        /// <summary>
        /// The include-zero checkbox is enabled only on a numeric axis without manual zoom, and its
        /// checked state comes from the keyed value when a key is given.
        /// </summary>
        private static ScaleRangeSettings GetDualOrMultipleScaleRange(ScaleAxis scaleAxis, CategoryKey key)
        {
            // Continuous mode here matches the range inputs, with or without a key, so the range
            // button is enabled on a continuous axis with a column.
            bool useContinuousAxisMode = scaleAxis.AxisMode == AxisMode.Continuous && scaleAxis.HasColumn;
            var zoomIsActive = scaleAxis.IsNumericAxis && !scaleAxis.ManualZoom;
            var includeZero = key != null ? scaleAxis.IndexedIncludeZeroInAutoZoom[key] : scaleAxis.IncludeZeroInAutoZoom;

            return new ScaleRangeSettings
            (
                GetDualOrMultipleScaleRangeInput(scaleAxis, key, RangeValueType.Low),
                GetDualOrMultipleScaleRangeInput(scaleAxis, key, RangeValueType.High),
                new RangeButton(new IgnoreObjectValueType<bool>(useContinuousAxisMode), false),
                new CheckboxState(new IgnoreObjectValueType<bool>(zoomIsActive), includeZero)
            );
        }

        private static ScaleRangeInput GetDualOrMultipleScaleRangeInput(ScaleAxis scaleAxis, CategoryKey key, RangeValueType rangeExtremity)
        {
            // The inputs are enabled only on a continuous axis with a column; when disabled, or
            // when the bound is null, the text is null.
            var isEnabled = scaleAxis.AxisMode == AxisMode.Continuous && scaleAxis.HasColumn;
            var valueParser = new ValueParser(scaleAxis);

            object rangeValue;
            if (key == null)
            {
                rangeValue = rangeExtremity == RangeValueType.Low ? scaleAxis.Range.Low : scaleAxis.Range.High;
            }
            else
            {
                rangeValue = rangeExtremity == RangeValueType.Low ? scaleAxis.IndexedRange[key].Low : scaleAxis.IndexedRange[key].High;
            }

            return new ScaleRangeInput(
                new IgnoreObjectValueType<bool>(isEnabled),
                rangeValue == null || !isEnabled ? null : valueParser.Format(rangeValue));
        }

        /// <summary>
        /// Returns the validation result and writes the range only on success, so the axis keeps
        /// its previous range when the text is rejected.
        /// </summary>
        internal static (bool IsSuccess, string ErrorMessage) ValidateAndSetRangeValue(ScaleAxisBase scaleAxis, string text, RangeValueType type, ScaleType scaleType, CategoryKey key = null)
        {
            // Reads the range and transform for the same key being edited, so the opposite bound
            // and the log check come from that scale.
            var rangeToValidate = key == null ? scaleAxis.Range : scaleAxis.IndexedRange[key];
            var transformToValidate = key == null ? scaleAxis.TransformType : scaleAxis.IndexedTransformType[key];
            var (isSuccess, errorMsg, formattedObj) = Validate(scaleAxis, rangeToValidate, transformToValidate, text, type);

            void Set()
            {
                // Replaces only the edited bound: Low "5" on a range of 0 to 100 gives 5 to 100.
                // Empty text validates to null, which clears that bound.
                AxisRange newRange = type == RangeValueType.Low
                    ? new AxisRange(formattedObj, rangeToValidate.High)
                    : new AxisRange(rangeToValidate.Low, formattedObj);

                if (key == null)
                    scaleAxis.Range = newRange;
                else
                    scaleAxis.IndexedRange[key] = newRange;
            }

            if (isSuccess)
            {
                switch (scaleType)
                {
                    // A single scale also resets a manual zoom, so the new range is what is shown.
                    case ScaleType.SingleScale:
                        Set();
                        ResetZoomRange(scaleAxis);
                        break;
                    case ScaleType.DualScale:
                    case ScaleType.MultipleColor:
                    case ScaleType.MultipleTrellis:
                    case ScaleType.MultipleLine:
                        // An axis-wide set clears every per-key range first, so no earlier
                        // per-scale override remains.
                        if (key == null)
                            scaleAxis.IndexedRange.Clear();
                        Set();
                        break;
                }
            }

            return (isSuccess, errorMsg);
        }

        private static ScaleRangeSettings GetXScaleRange(ScaleAxisBase scaleAxis)
        {
            var zoomIsActive = scaleAxis.IsNumericAxis && !scaleAxis.ManualZoom;
            var includeZero = scaleAxis.IsNumericAxis && scaleAxis.IncludeZeroInAutoZoom;
            bool useContinuousAxisMode = scaleAxis.AxisMode == AxisMode.Continuous && scaleAxis.HasColumn && Axis.SupportsContinuousModeWithCurrentSettings(scaleAxis);

            return new ScaleRangeSettings
            (
                GetXScaleRangeInput(scaleAxis, scaleAxis.Range.Low),
                GetXScaleRangeInput(scaleAxis, scaleAxis.Range.High),
                new RangeButton(new IgnoreObjectValueType<bool>(useContinuousAxisMode), false),
                new CheckboxState(new IgnoreObjectValueType<bool>(zoomIsActive), includeZero)
            );
        }

        private static ScaleRangeInput GetXScaleRangeInput(ScaleAxisBase scaleAxis, object value)
        {
            // Formats the value, parses it back, and shows the raw value if the round trip changed
            // it.
            string SetText(object originalValue)
            {
                var valueParser = new ValueParser(scaleAxis);

                var formattedValue = valueParser.Format(originalValue);
                bool success = valueParser.TryParseValue(formattedValue, out object parsedValue);
                //If the formatting has rounded the value off, the original value is shown so the user can see what the underlying value is
                bool valueIsRounded = success && !originalValue.Equals(parsedValue);
                // For example, if 0.1234 formatted as "0.12", the parsed 0.12 differs from the
                // original, so 0.1234 is displayed.
                return valueIsRounded ? Localization.Format("{0}", originalValue) : formattedValue;
            }

            // Besides continuous mode and a column, the X axis also needs
            // Axis.SupportsContinuousModeWithCurrentSettings to enable its inputs.
            bool useContinuousAxisMode = scaleAxis.AxisMode == AxisMode.Continuous && scaleAxis.HasColumn && Axis.SupportsContinuousModeWithCurrentSettings(scaleAxis);
            return new ScaleRangeInput(new IgnoreObjectValueType<bool>(useContinuousAxisMode),
                value == null || !useContinuousAxisMode ? null : SetText(value));
        }

        private static ScaleRangeSettings GetYScaleRange(ScaleAxisBase scaleAxis)
        {
            var zoomIsActive = scaleAxis.IsNumericAxis && !scaleAxis.ManualZoom;
            var includeZero = scaleAxis.IncludeZeroInAutoZoom;

            bool useContinuousAxisMode = false;

            // With individual scaling on, the Y inputs and range button stay disabled.
            if (!scaleAxis.IndividualScaling)
            {
                useContinuousAxisMode = scaleAxis.AxisMode == AxisMode.Continuous && scaleAxis.HasColumn;
            }

            return new ScaleRangeSettings
            (
                GetYScaleRangeInput(scaleAxis, scaleAxis.Range.Low),
                GetYScaleRangeInput(scaleAxis, scaleAxis.Range.High),
                new RangeButton(new IgnoreObjectValueType<bool>(useContinuousAxisMode), false),
                new CheckboxState(new IgnoreObjectValueType<bool>(zoomIsActive), includeZero)
            );
        }

        private static ScaleRangeInput GetYScaleRangeInput(ScaleAxisBase scaleAxis, object value)
        {
            bool useContinuousAxisMode = false;

            if (!scaleAxis.IndividualScaling)
            {
                useContinuousAxisMode = scaleAxis.AxisMode == AxisMode.Continuous && scaleAxis.HasColumn;
            }

            var valueParser = new ValueParser(scaleAxis);
            return new ScaleRangeInput(new IgnoreObjectValueType<bool>(useContinuousAxisMode),
                value == null || !useContinuousAxisMode ? null : valueParser.Format(value));
        }

        /// <summary>
        /// True only when both bounds convert to numbers and low &gt; high. Equal bounds, null
        /// bounds and non-numeric values are never negative.
        /// </summary>
        private static bool IsNegativeRange(object low, object high)
        {
            if (low != null
                && high != null
                && DataType.TryConvertToNumeric(low, out double min)
                && DataType.TryConvertToNumeric(high, out double max)
                && min > max)
            {
                return true;
            }
            return false;
        }

        private static void ResetZoomRange(ScaleAxisBase axis)
        {
            if (axis.ManualZoom)
            {
                ((IZoomable)axis).Reset();
            }
        }

        /// <summary>
        /// Checks run in order: an empty or default-text entry succeeds with null, then parse
        /// failure, then a negative value under Log10, then bound ordering.
        /// </summary>
        private static (bool IsSuccess, string ErrorMessage, object FormattedValue) Validate(ScaleAxisBase scaleAxis, AxisRange axisRange, AxisTransformType transformType, string text, RangeValueType type)
        {
            var valueParser = new ValueParser(scaleAxis);

            text = text.Trim();
            if (text.Length == 0 || text == Properties.Resources.VisualizationPropertiesPanel_AxisRangeDefaultText)
            {
                return (true, string.Empty, null);
            }
            if (!valueParser.TryParseValue(text, out object parsedValue))
            {
                return (false, Properties.Resources.VisualizationPropertiesPanel_AxisRangeParseError, null);
            }
            // Zero passes under Log10, since only values below zero are rejected.
            if (transformType == AxisTransformType.Log10 && Convert.ToDouble(parsedValue, Localization.CurrentCulture) < 0)
            {
                return (false, Properties.Resources.VisualizationPropertiesPanel_AxisRangeNegativeValueForLog, null);
            }
            // Each new bound is compared with the opposite bound of the existing range.
            if ((type == RangeValueType.Low && IsNegativeRange(parsedValue, axisRange.High))
                || (type == RangeValueType.High && IsNegativeRange(axisRange.Low, parsedValue)))
            {
                return (false, Properties.Resources.VisualizationPropertiesPanel_AxisRangeNegative, null);
            }

            return (true, string.Empty, parsedValue);
        }
    }

    /// <summary>
    /// Fixed sets of scale types. All has four members without MultipleLine, while LineChartAll and
    /// the AllScaleTypes array also include MultipleLine.
    /// </summary>
    internal static class ScaleTypes
    {
        public static readonly HashSet<ScaleType> SingleOnly = new HashSet<ScaleType> { ScaleType.SingleScale };

        public static readonly HashSet<ScaleType> SingleAndMultipleTrellis = new HashSet<ScaleType>
        {
            ScaleType.SingleScale,
            ScaleType.MultipleTrellis
        };

        public static readonly HashSet<ScaleType> All = new HashSet<ScaleType>
        {
            ScaleType.SingleScale,
            ScaleType.DualScale,
            ScaleType.MultipleColor,
            ScaleType.MultipleTrellis
        };

        public static readonly HashSet<ScaleType> LineChartAll = new HashSet<ScaleType>
        {
            ScaleType.SingleScale,
            ScaleType.DualScale,
            ScaleType.MultipleColor,
            ScaleType.MultipleTrellis,
            ScaleType.MultipleLine
        };

        public static readonly ScaleType[] AllScaleTypes = {
          ScaleType.SingleScale,
          ScaleType.DualScale,
          ScaleType.MultipleColor,
          ScaleType.MultipleTrellis,
          ScaleType.MultipleLine
        };
    }
}
