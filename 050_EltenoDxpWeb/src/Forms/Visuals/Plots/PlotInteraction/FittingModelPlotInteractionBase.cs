/*
 * Builds and applies the pick-time settings panel for plots that host fitting models. It covers
 * number formatting for a picked continuous axis, one horizontal or vertical reference line, and a
 * relative time range limit on the data's when clause. The Add methods describe the current state
 * by writing keys into a JsonBundle. ApplyChangesCore receives those same keys back as property
 * names with argument bundles, changes the live plot, and passes unknown properties to the base
 * class. Both directions pick the axis coordinate details and the data formatter in the same way,
 * so a reference value is shown and parsed by one formatter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using DataType = Elteno.Dxp.Data.DataType;
using DataColumn = Elteno.Dxp.Data.DataColumn;
using System.Diagnostics.CodeAnalysis;

#pragma warning disable 1591

namespace Elteno.Dxp.Web.Forms.Visuals.Plots.PlotInteraction
{
	[DoNotUseOutsideAssembly]
	internal abstract class FittingModelPlotInteractionBase<T> : PlotInteractionBase<T> where T : Visualization, IFittingModelHost
	{
		protected FittingModelPlotInteractionBase(T visualization, Plot2dPickInfo pickInfo, FormattingWebControl formattingWebControl)
			: base(visualization, pickInfo, formattingWebControl)
		{
		}

		/// <summary>
		/// LivePlot seen through IFittingModelHost; the constraint on T guarantees that this
		/// conversion holds.
		/// </summary>
		private IFittingModelHost FittingModelHost
		{
			get
			{
				return LivePlot;
			}
		}

		protected void AddFormattingSettings(ScaleAxis axis, JsonBundle bundle)
		{
			// Categorical and time axes get no formatting keys at all, so the client shows nothing
			// for them.
			if (axis.AxisMode != AxisMode.Continuous || axis.DataType.IsTime)
			{
				return;
			}

			bool supportsLink;
			JsonBundle formatting;

			var keys = PickInfo.CategoryKeys;
			List<FormattingWebAdapter> adapters;
			DataType formatterDataType;

			// With no picked category keys, or no adapters for the axis, the client still gets a
			// formatting bundle, but an empty one with the settings link hidden.
			if (keys.Count > 0 && FormattingWebAdapter.TryGetFormatterAdapters(axis, keys, out adapters, out formatterDataType))
			{
				FormattingWebAdapter.CreateSettings(formatterDataType, adapters, out formatting, out supportsLink);
			}
			else
			{
				supportsLink = false;
				formatting = FormattingWebAdapter.CreateEmptyFormattingOptions();
			}
			bundle["showFormattingSettings"] = supportsLink;
			bundle["formatting"] = formatting;
		}

		protected void AddReferenceLineSettings(ScaleAxis scaleAxis, JsonBundle bundle)
		{
			// A null, categorical or string axis adds no reference line keys.
			if (scaleAxis == null || scaleAxis.AxisMode != AxisMode.Continuous || scaleAxis.DataType == DataType.String)
			{
				return;
			}

			// A Y axis always qualifies; an X axis qualifies only on a scatter plot, which matches
			// the vertical line case in ApplyChangesCore.
			if (scaleAxis == FittingModelHost.YAxis || LivePlot is ScatterPlot)
			{
				var coordinateDetails = scaleAxis.Equals(FittingModelHost.YAxis)
					? PickInfo.YCoordinateDetails
					: PickInfo.XCoordinateDetails;
				if (coordinateDetails == null)
				{
					return;
				}

				var categoryKey = coordinateDetails.CategoryKey;
				DataType dataType;
				// Returning here leaves the bundle without reference line keys.
				if (!scaleAxis.TryGetFormattingDataType(out dataType)) // For the valuelist and the grouping case.
				{
					return;
				}
				// A string formatting type falls back to the axis' own data type so that a numeric
				// or time formatter is used.
				if (dataType == DataType.String)
				{
					dataType = scaleAxis.DataType;
				}
				var df = GetDataFormatter(scaleAxis, categoryKey, dataType);
				if (df == null)
				{
					return;
				}

				object literalValue;
				var referenceLine = GetCurrentReferenceLine(scaleAxis, out literalValue);

				// Stays "0" unless a suggestion or an existing literal replaces it below.
				string value = "0";
				if ((referenceLine == null || !referenceLine.Enabled) && coordinateDetails.IsValid)
				{
					if (df is DateTimeFormatter)
					{
						// The picked coordinate and the span High minus Low are read as ticks, and
						// the span picks the rounding unit. Over half a year rounds to the nearest
						// January 1: adding 187 days before truncating moves dates from late June
						// onward into the next year. Over 15 days rounds to the nearest first of a
						// month. After that come day, hour, minute, second, 100 ms and 10 ms. A
						// span under 5 ms leaves the value unrounded.
						const double proportion = 0.5;
						var range = new TimeSpan((long)Math.Abs(coordinateDetails.High - coordinateDetails.Low));
						var dateTime = new DateTime(Convert.ToInt64(coordinateDetails.PickedCoordinate));

						if (range.TotalDays > 365 * proportion)
						{
							dateTime = dateTime.AddDays(187);
							dateTime = new DateTime(dateTime.Year, 1, 1);
						}
						else if (range.TotalDays > 30 * proportion)
						{
							// Adding half the month's length and then truncating to day 1 rounds
							// to the nearest month start. For example, the 20th of a 30-day month
							// plus 15 days lands in the next month.
							dateTime = dateTime.AddDays(0.5 * DateTime.DaysInMonth(dateTime.Year, dateTime.Month));
							dateTime = new DateTime(dateTime.Year, dateTime.Month, 1);
						}
						else if (range.TotalDays > proportion)
						{
							// For example, a 2-day span with a pick at 14:00 gives midnight of the
							// following day.
							dateTime = Round(dateTime, TimeSpan.FromDays(1));
						}
						else if (range.TotalHours > proportion)
						{
							dateTime = Round(dateTime, TimeSpan.FromHours(1));
						}
						else if (range.TotalMinutes > proportion)
						{
							dateTime = Round(dateTime, TimeSpan.FromMinutes(1));
						}
						else if (range.TotalSeconds > proportion)
						{
							dateTime = Round(dateTime, TimeSpan.FromSeconds(1));
						}
						else if (range.TotalMilliseconds > 100 * proportion)
						{
							dateTime = Round(dateTime, TimeSpan.FromMilliseconds(100));
						}
						else if (range.TotalMilliseconds > 10 * proportion)
						{
							dateTime = Round(dateTime, TimeSpan.FromMilliseconds(10));
						}

						value = df.Format(dateTime);
					}
					else if (df is TimeSpanFormatter)
					{
						// Same tick-based ladder as the DateTime case, without the year and month
						// steps, because a duration has no calendar.
						const double proportion = 0.5;
						var range = new TimeSpan((long)Math.Abs(coordinateDetails.High - coordinateDetails.Low));
						var span = TimeSpan.FromTicks(Convert.ToInt64(coordinateDetails.PickedCoordinate));

						if (range.TotalDays > proportion)
						{
							span = Round(span, TimeSpan.FromDays(1));
						}
						else if (range.TotalHours > proportion)
						{
							span = Round(span, TimeSpan.FromHours(1));
						}
						else if (range.TotalMinutes > proportion)
						{
							span = Round(span, TimeSpan.FromMinutes(1));
						}
						else if (range.TotalSeconds > proportion)
						{
							span = Round(span, TimeSpan.FromSeconds(1));
						}
						else if (range.TotalMilliseconds > 100 * proportion)
						{
							span = Round(span, TimeSpan.FromMilliseconds(100));
						}
						else if (range.TotalMilliseconds > 10 * proportion)
						{
							span = Round(span, TimeSpan.FromMilliseconds(10));
						}

						value = df.Format(span);
					}
					else
					{
						// Other types get a round number inside [Low, High] near the picked
						// coordinate.
						value = df.Format(ScaleBase.FindRoundValueInRange(coordinateDetails.PickedCoordinate, new Dxp.Data.Range(coordinateDetails.Low, coordinateDetails.High)));
					}
				}
				else if (referenceLine != null && literalValue != null)
				{
					// An existing line shows its own literal when it is enabled, or when the pick
					// range is invalid.
					try
					{
						value = df.Format(literalValue);
					}
					catch (InvalidCastException) // In the case that the string literal is not compatible with the axis data type, just fall back to the default.
					{
						// Becomes an empty string in the bundle.
						value = null;
					}
				}

				// The checkbox is on only for an existing, enabled line, even when a value was
				// suggested.
				bundle.Add("showReferenceLine", referenceLine != null && referenceLine.Enabled);
				bundle.Add("showReferenceLineValue", value ?? string.Empty);
			}
		}

		protected void AddTimeRangeLimitSettings(ScaleAxis axis, JsonBundle bundle)
		{
			// Time range keys are written only when the data has a table, the axis has an
			// expression, and the data supports a when clause.
			VisualizationData data = LivePlot.Data;
			var vt = data.DataTableReference;

			if (vt == null || axis.PlotExpressionTypeChecked.Expression == null || !data.SupportsWhenClause)
			{
				return;
			}

			// Iterate through all columns in expression for plot axis
			var allTimeColumns = axis.PlotExpressionTypeChecked.Expression.ColumnNamesQualified.Where(c =>
				{
					return !c.HasTableName || c.TableName == vt.Name;
				}) // Only columns from data table
				.Select(c =>
				{
					return vt.Columns[c.Name];
				}) // Get columns
				.Where(c =>
				{
					return c.Source.IsSourceColumn && c.DataType == DataType.DateTime;
				}) // Get datetime columns
				.Distinct()  // Unique matches
				.ToList();   // Collect to list

			// Exactly one distinct DateTime source column from the plot's table must appear in the
			// axis expression; zero or several columns add no keys.
			if (allTimeColumns.Count != 1)
			{
				return;
			}

			// Get available units
			var whenClause = LivePlot.Data.WhenClause;
			// This is a deferred query, enumerated only by ToList at the end, after the custom
			// entry may have been appended. Each selectable unit except Now becomes one option
			// with its display names.
			var json =
			from t in RelativeTimeType.AllSelectableTypes
			where t != RelativeTimeType.Now
			select new
			{
				value = t.ToString(),
				lowerCaseName = t.GetShortDisplayName(false).ToLower(CultureInfo.CurrentCulture),
				shortName = t.GetShortDisplayName(true),
				shortNameSingle = t.GetShortDisplayName(false),
				requiresAmount = t.RequiresAmountBeforeNow
			};

			// Get currently selected relative range, if any.
			int amount = 5;
			// Sent as amount 5 and no unit unless a recommendation or an existing range replaces
			// them.
			RelativeTimeType unit = null;
			DataColumn column;
			var timeRange = whenClause.RelativeTimeRange;
			// With no relative range, the limit is reported off, but the single time column and a
			// unit recommended from the picked coordinate (as ticks) are offered. A failed
			// recommendation sends no unit.
			if (timeRange == null) // Generic default
			{
				column = allTimeColumns[0];
				bundle.Add("timeRangeLimit", false);

				if (axis.AxisMode == AxisMode.Continuous)
				{
					var coordinateDetails = axis.Equals(FittingModelHost.YAxis)
						? PickInfo.YCoordinateDetails
						: PickInfo.XCoordinateDetails;
					if (!RelativeTime.TryRecommendRelativeTime(new DateTime(Convert.ToInt64(coordinateDetails.PickedCoordinate)), out unit, out amount))
					{
						unit = null;
					}
				}
			}
			else
			{
				// With an active range, the column comes from the when clause rather than from the
				// axis expression.
				column = whenClause.DataColumn;
				bundle.Add("timeRangeLimit", true);

				// A default end time means a preset range. Its amount is taken from the start when
				// the start has one; otherwise it stays 5.
				if (timeRange.IsDefaultEndTime)
				{
					if (timeRange.Start.AmountBeforeNow != null)
					{
						amount = timeRange.Start.AmountBeforeNow.Value;
					}
					unit = timeRange.Start.Type;
				} // Custom clause
				else
				{
					// A custom range sends its raw start and end expressions, plus a tooltip with
					// the range's display labels. A Custom option is appended so that the selected
					// unit is in the list.
					unit = RelativeTimeType.Custom;
					var custom = new JsonBundle();
					custom["start"] = timeRange.Start.Expression;
					custom["end"] = timeRange.End.Expression;

					// Create tooltip (ie. when range was set in UI)
					var list = timeRange.GetDisplayInfoLabels();
					custom["tooltip"] = Internal.Utilities.Localization.Format(
						WebControlResources.PlotInteraction_TimeRangeToolTipCustom,
						column.Name,
						string.Join(Environment.NewLine, list)
						);

					bundle.Add("timeRangeLimitCustom", custom);
					json = json.Append(new { value = unit.ToString(), lowerCaseName = WebControlResources.PlotInteraction_CustomTimeRange, shortName = string.Empty, shortNameSingle = string.Empty, requiresAmount = false });
				}
			}

			// The column goes out by Id because the timeRangeLimit branch of ApplyChangesCore
			// looks it up by GUID under "column".
			var columnDescriptor = new { value = column.Id, display = column.Name };
			bundle.Add("timeRangeLimitColumn", columnDescriptor);
			bundle.Add("timeRangeLimitAmount", amount);
			bundle.Add("timeRangeLimitUnit", unit == null ? null : unit.ToString());
			bundle.Add("timeRangeLimitUnits", json.ToList());
		}

		/// <summary>
		/// Each recognised property returns true even when nothing changed, for example with no
		/// axis or unparsable text; unknown properties go to the base class.
		/// </summary>
		protected override bool ApplyChangesCore(string property, JsonBundle args)
		{
			if ("formatting".Equals(property, StringComparison.Ordinal))
			{
				string formattingJson = args.GetString("value", null);

				var keys = PickInfo.CategoryKeys;
				IFormattingAxis axis = ScaleAxis;
				List<FormattingWebAdapter> adapters;
				DataType formatterDataType;

				// The formatting JSON is applied only when adapters exist for the picked axis and
				// keys.
				if (axis != null && FormattingWebAdapter.TryGetFormatterAdapters(axis, keys, out adapters, out formatterDataType))
				{
					FormattingWebAdapter.ApplyFormattingOption(ScaleAxis, formattingJson, FormattingControl, adapters, formatterDataType);
				}

				return true;
			}
			else if ("showFormattingSettings".Equals(property, StringComparison.Ordinal))
			{
				var keys = PickInfo.CategoryKeys;
				var axis = ScaleAxis;
				if (axis != null)
				{
					FormattingWebAdapter.ShowFormattingDialog(FormattingControl, axis, keys);
				}
				return true;
			}
			else if ("showReferenceLine".Equals(property, StringComparison.Ordinal))
			{
				var scaleAxis = ScaleAxis;
				if (scaleAxis == null)
				{
					return true;
				}
				// Chooses coordinate details the same way AddReferenceLineSettings does, so the
				// formatter matches the one used for display.
				var coordinateDetails = (scaleAxis.Equals(FittingModelHost.YAxis)
					? PickInfo.YCoordinateDetails
					: PickInfo.XCoordinateDetails);

				var categoryKey = coordinateDetails.CategoryKey;
				DataType dataType;
				if (!scaleAxis.TryGetFormattingDataType(out dataType)) // For the valuelist and the grouping case.
				{
					return true;
				}
				if (dataType == DataType.String)
				{
					dataType = scaleAxis.DataType;
				}
				var df = GetDataFormatter(scaleAxis, categoryKey, dataType);

				ReferenceLineFittingModel model;
				object value;

				if (scaleAxis != null && scaleAxis.AxisMode == AxisMode.Continuous)
				{
					// Uses the same axis rule as AddReferenceLineSettings: the Y axis, or the X
					// axis on a scatter plot.
					if (scaleAxis.Equals(FittingModelHost.YAxis) || (LivePlot is ScatterPlot && scaleAxis.Equals(FittingModelHost.XAxis)))
					{
						var active = args.GetBool("active", false);
						object literalValue;
						model = GetCurrentReferenceLine(scaleAxis, out literalValue);
						if (active)
						{
							// Text that the formatter cannot parse leaves the plot unchanged.
							if (df.TryParse(args.GetString("value", null), out value))
							{
								LivePlot.Transactions.ExecuteTransaction(new Executor(delegate
								{
									// An existing literal line is reused and retargeted. Otherwise
									// a horizontal line is added for Y or a vertical one for X. In
									// both cases the line affects axis ranges only when the axis
									// is not individually scaled.
									if (model != null)
									{
										model.Expression = Dxp.Data.Expressions.ExpressionUtilities.FormatObjectValue(value);
										model.AffectAxisRanges = !scaleAxis.IndividualScaling;

										ToggleEnableAndVisible(model, true);
									}
									else
									{
										if (scaleAxis.Equals(FittingModelHost.YAxis))
										{
											FittingModelHost.FittingModels.AddHorizontalLine(Dxp.Data.Expressions.ExpressionUtilities.FormatObjectValue(value)).AffectAxisRanges = !scaleAxis.IndividualScaling;
										}
										else
										{
											FittingModelHost.FittingModels.AddVerticalLine(Dxp.Data.Expressions.ExpressionUtilities.FormatObjectValue(value)).AffectAxisRanges = !scaleAxis.IndividualScaling;
										}
									}
								}));
							}
						}
						else
						{
							if (model != null)
							{
								// Switching off disables and hides the line instead of removing
								// it, so a later switch on finds and reuses it.
								ToggleEnableAndVisible(model, false);
							}
						}
					}
				}

				return true;
			}
			else if ("timeRangeLimit".Equals(property, StringComparison.Ordinal))
			{
				if (args.GetBool("active", false))
				{
					DataColumn column;
					string end;
					string start;

					Guid guid;
					args.TryGetGuid("stickyGuid", out guid);

					var json = args.GetBundle("value");
					var vt = LivePlot.Data.DataTableReference;

					Guid columnId;
					// An unknown column or a missing table leaves the when clause unchanged.
					if (vt == null || !json.TryGetGuid("column", out columnId) || !vt.Columns.TryGetValue(columnId, out column))
					{
						return true;
					}

					JsonBundle customRange;

					customRange = json.GetBundle("customRange");

					// Customrange is used when converting one-to-one from custom UI range.
					if (customRange != null)
					{
						// A custom range passes its start and end expressions through unchanged.
						start = customRange.GetString("start", null);
						end = customRange.GetString("end", null);
					} // Unit is used when converting one-to-one from predefined range.
					else
					{
						// A preset builds the start expression from unit and amount (amount
						// defaults to 0) through the table's capabilities, and uses the
						// capabilities' default end for that start.
						int amount = json.GetInt("amount", 0);
						RelativeTimeType unit = RelativeTimeType.FromTypeName(json.GetString("unit", null));

						var capabilities = vt.Capabilites.RelativeTimeCapabilities;
						var relative = capabilities.Create(unit, amount);
						start = relative.Expression;
						end = capabilities.GetDefaultEnd(relative).Expression;
					}

					var clause = LivePlot.Data.WhenClause;
					// Column, start and end are set together in one sticky transaction keyed by
					// the client's stickyGuid.
					clause.Transactions.ExecuteStickyTransaction(guid, new Executor(delegate
						{
							clause.DataColumn = column;
							clause.Start.SetExpression(start, LivePlot.Data.DataTableReference);
							clause.End.SetExpression(end, LivePlot.Data.DataTableReference);
						}));
				}
				else
				{
					// Switching off clears the whole when clause.
					LivePlot.Data.WhenClause.Clear();
				}

				return true;
			}
			else
			{
				return base.ApplyChangesCore(property, args);
			}
		}

		private static void ToggleEnableAndVisible(ReferenceLineFittingModel model, bool state)
		{
			// Enabled and the visibility of every point and curve of the model are set to the same
			// state.
			model.Enabled = state;
			foreach (ReferencePoint p in model.Points)
			{
				p.Visible = state;
			}
			foreach (ReferenceCurve c in model.Curves)
			{
				c.Visible = state;
			}
		}

		private static IDataFormatter GetDataFormatter(ScaleAxis axis, CategoryKey categoryKey, DataType dataType)
		{
			// Uses the first formatter found: the scale's own formatting, then its default
			// formatting, then a writeable default for the data type.
			var host = axis.Scale;

			var df =
				host.Formatting.GetFormatter(dataType, categoryKey) ??
				host.DefaultFormatting.GetFormatter(dataType, categoryKey) ??
				Formatting.GetWriteableDefaultFormatter(host, dataType);

			return df;
		}

		// Rounds the value to the nearest multiple of the significance.
		private static DateTime Round(DateTime dateTime, TimeSpan significance)
		{
			// Example: with a 1-hour significance, 10:30:00 plus half an hour and one tick passes
			// 11:00 and gives 11:00, while 10:29:59 gives 10:00.
			return new DateTime((dateTime.Ticks + (significance.Ticks / 2) + 1) / significance.Ticks * significance.Ticks);  // round up with +.5 and +1 if equal.
		}

		private static TimeSpan Round(TimeSpan timeSpan, TimeSpan significance)
		{
			// Same arithmetic on the duration's ticks.
			return new TimeSpan((timeSpan.Ticks + (significance.Ticks / 2) + 1) / significance.Ticks * significance.Ticks);
		}

		/// <summary>
		/// Find the first horizontal reference line for y-axis or vertical reference line for x-axis.
		/// Returns the reference line and its literal value if found.
		/// Otherwise return null.
		/// </summary>
		private ReferenceLineFittingModel GetCurrentReferenceLine(ScaleAxis axis, out object literalValue)
		{
			// Lines whose expression is not a valid literal are skipped. In that case
			// ApplyChangesCore adds a new line instead of editing the existing one.
			literalValue = null;
			ReferenceLineFittingModel referenceLine = null;

			foreach (FittingModel model in FittingModelHost.FittingModels)
			{
				var line = model as ReferenceLineFittingModel;
				if (line != null && line.IsHorizontal == axis.Equals(FittingModelHost.YAxis) && line.InternalExpression.IsValid &&
					line.InternalExpression.IsLiteral)
				{
					referenceLine = line;
					break;
				}
			}

			if (referenceLine != null)
			{
				literalValue = referenceLine.InternalExpression.GetLiteralValue();
			}

			return referenceLine;
		}
	}
}
