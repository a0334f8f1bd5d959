/*
 * Builds the legend text for a heat map dendrogram, reading all settings from the Dendrogram found
 * through the context's ancestor chain. Text shows the title and description only when the
 * dendrogram is visible and its pruning column is initialized. Description adds a log-scale line
 * to ExportableDescription. ExportableDescription draws on one of three sources: the data table's
 * "Description" property when UseDataTable is set, the live clustering settings when not manually
 * updated, or the saved ManualUpdateState otherwise. The appearance trigger adds data table and
 * dendrogram data triggers so the legend refreshes when those inputs change.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.HeatMapComponents;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// A legend item describing the dendrogram clustering of the heat map on a particular axis.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("3.1.0")]
	public sealed class DendrogramLegendItem : LegendTextItem
	{
		internal DendrogramLegendItem(bool visible)
			: base(visible)
		{
		}

		/// <summary>
		/// The class adds no state of its own, so the base restores everything.
		/// </summary>
		private DendrogramLegendItem(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <inheritdoc/>
		[ApiVersion("3.1.0")]
		public override string Text
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				// When hidden or the pruning column is not initialized, the builder stays empty
				// and the legend text is an empty string.
				if (Dendrogram.Visible && Dendrogram.Pruning.IsPruneColumnInitialized)
				{
					// The title line ends with the colon resource, and the description that
					// follows may span several lines.
					builder.AppendLine(Title + Resources.ColonWithoutSpaceStringForDisplay);
					builder.AppendLine(Description);
				}

				return builder.ToString();
			}
		}

		/// <inheritdoc/>
		[ApiVersion("3.1.0")]
		public override string Title
		{
			get
			{
				// A horizontal (column) dendrogram picks the column title; a vertical one falls through
				// to the row title.
				return (Dendrogram.Orientation == Elteno.Dxp.Application.Layout.Orientation.Horizontal) ? Resources.LegendColumnDendrogramTitle : Resources.LegendRowDendrogramTitle;
			}
		}

		internal string ExportableDescription
		{
			get
			{
				StringBuilder builder = new StringBuilder();
				// The same fallback text covers three cases: no data table reference, no
				// "Description" property, or a null or empty description.
				string noDesc = Resources.DendrogramNoDescriptionAvailable;

				if (Dendrogram.UseDataTable)
				{
					if (Dendrogram.DataTableReference != null)
					{
						if (Dendrogram.DataTableReference.Properties.HasPropertyValue("Description"))
						{
							string description = (string)Dendrogram.DataTableReference.Properties.GetProperty("Description");
							if (string.IsNullOrEmpty(description))
							{
								builder.AppendLine(noDesc);
							}
							else
							{
								// Append rather than AppendLine, so a real description gets no
								// trailing newline, unlike the fallback text.
								builder.Append(description);
							}
						}
						else
						{
							builder.AppendLine(noDesc);
						}
					}
					else
					{
						builder.AppendLine(noDesc);
					}
				}
				else if (!Dendrogram.ManualUpdate)
				{
					// Each line is a resource label followed by the localized enum value, e.g. the
					// clustering method label plus the method's display name.
					builder.AppendLine(Resources.HeatMapLegendClusteringMethod + Dendrogram.GetLocalizedEnumValue(Dendrogram.ClusteringSettings.ClusteringMethod));
					builder.AppendLine(Resources.HeatMapLegendSimilarityDistanceMeasure + Dendrogram.GetLocalizedEnumValue(Dendrogram.ClusteringSettings.SimilarityDistanceMeasure));
					builder.AppendLine(Resources.HeatMapLegendOrderingWeight + Dendrogram.GetLocalizedEnumValue(Dendrogram.ClusteringSettings.OrderingWeight));
					// Normalization may be null; GetNormalizationText then reports no
					// normalization instead of failing.
					HeatMapNormalization normalization = Dendrogram.Normalization;
					builder.AppendLine(DendrogramLegendItem.GetNormalizationText(normalization));
					HeatMapEmptyValueReplacement emptyValueReplacement = Dendrogram.EmptyValueReplacement;
					builder.AppendLine(GetEmptyValueReplacementText(emptyValueReplacement));
				}
				else
				{
					// With manual update, the settings captured in ManualUpdateState are shown; if
					// that state is null, this part stays empty.
					ManualUpdateState state = Dendrogram.ManualUpdateState;
					if (state != null)
					{
						builder.AppendLine(Resources.HeatMapLegendClusteringMethod + Dendrogram.GetLocalizedEnumValue(state.ClusteringSettings.ClusteringMethod));
						builder.AppendLine(Resources.HeatMapLegendSimilarityDistanceMeasure + Dendrogram.GetLocalizedEnumValue(state.ClusteringSettings.SimilarityDistanceMeasure));
						builder.AppendLine(Resources.HeatMapLegendOrderingWeight + Dendrogram.GetLocalizedEnumValue(state.ClusteringSettings.OrderingWeight));
						HeatMapNormalization normalization = state.Normalization;
						builder.AppendLine(DendrogramLegendItem.GetNormalizationText(normalization));
						HeatMapEmptyValueReplacement emptyValueReplacement = state.EmptyValueReplacement;
						builder.AppendLine(GetEmptyValueReplacementText(emptyValueReplacement));
					}
				}

				return builder.ToString();
			}
		}

		internal string Description
		{
			get
			{
				StringBuilder description = new StringBuilder();

				// The log-scale note is kept out of ExportableDescription, so only Description
				// carries it.
				description.Append(ExportableDescription);

				if (Dendrogram.LogScale)
				{
					description.AppendLine(Resources.HeatMapLegendLogScale);
				}

				return description.ToString();
			}
		}

		Dendrogram Dendrogram
		{
			get
			{
				// Looked up on every access rather than stored, so it always reflects the current
				// parent in the document tree.
				return Context.GetAncestor<Dendrogram>();
			}
		}

		[DoNotUseOutsideAssembly]
		internal override Trigger GetHasContentTriggerCore()
		{
			// Content presence changes on the same events as appearance.
			return GetAppearanceTrigger();
		}

		internal override Trigger GetAppearanceTrigger()
		{
			Trigger appearance = base.GetAppearanceTrigger();
			// The base may return null; NeverTrigger keeps the composite trigger free of null
			// parts.
			if (appearance == null)
			{
				appearance = Trigger.NeverTrigger;
			}

			// Fires when the dendrogram's DataTableReference changes or the referenced table's
			// Properties change, which covers the "Description" property read by
			// ExportableDescription.
			Trigger dataTableTrigger = Trigger.CreateMutablePropertyTrigger<Data.DataTable>(this.Dendrogram, Dendrogram.PropertyNames.DataTableReference,
				Data.DataTable.PropertyNames.Properties);

			return Trigger.CreateCompositeTrigger(
				appearance,
				dataTableTrigger,
				Trigger.CreatePropertyTrigger(this.Dendrogram, Dendrogram.PropertyNames.DendrogramData)
				);
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// No fields beyond the base need saving.
			base.GetObjectData(info, context);
		}

		/// <summary>
		/// Gets the string for a specified HeatMapEmptyValueReplacement.
		/// </summary>
		/// <param name="emptyValueReplacement">The input replacement.</param>
		/// <returns>The string value of the emptyValueReplacement.</returns>
		private static string GetEmptyValueReplacementText(HeatMapEmptyValueReplacement emptyValueReplacement)
		{
			// A null or unrecognized replacement yields an empty string, which callers still
			// append as a blank line.
			if (emptyValueReplacement is HeatMapEmptyValueReplacementColumnAverage)
			{
				return Resources.HeatMapEmptyValueReplacementTitle + HeatMapEmptyValueReplacementColumnAverage.DisplayName;
			}
			else if (emptyValueReplacement is HeatMapEmptyValueReplacementConstant)
			{
				return Resources.HeatMapEmptyValueReplacementTitle + (emptyValueReplacement as HeatMapEmptyValueReplacementConstant).DisplayNameWithValue;
			}
			else if (emptyValueReplacement is HeatMapEmptyValueReplacementRowAverage)
			{
				return Resources.HeatMapEmptyValueReplacementTitle + HeatMapEmptyValueReplacementRowAverage.DisplayName;
			}
			else if (emptyValueReplacement is HeatMapEmptyValueReplacementRowInterpolation)
			{
				return Resources.HeatMapEmptyValueReplacementTitle + HeatMapEmptyValueReplacementRowInterpolation.DisplayName;
			}

			return string.Empty;
		}

		/// <summary> 
		/// Gets the string from a HeatMapNormalization.
		/// </summary>
		/// <param name="normalization">The normalization to get the string value from.</param>
		/// <returns>A string description of the HeatMapNormalization.</returns>
		private static string GetNormalizationText(HeatMapNormalization normalization)
		{
			// A null normalization is reported with the no-normalization text.
			if (normalization == null)
			{
				return Resources.HeatMapNormalizationTitle + Resources.HeatMapNormalizationNoNormalization;
			}

			NormalizationMethods method = normalization.NormalizationMethod;
			string normalizationSource = NormalizationMethodsInfo.NormalizationMethodName(method);

			// The stored Percentage is divided by 100 before formatting in the percentage
			// category, e.g. 10 is passed as 0.1, and the result is appended in parentheses after
			// the method name.
			if (normalization is HeatMapNormalizationTrimmedMean)
			{
				double per = ((HeatMapNormalizationTrimmedMean)normalization).Percentage;
				NumberFormatter formatter = new RealNumberFormatter { Category = NumberFormatCategory.Percentage };
				normalizationSource += " (" + formatter.Format(per / 100) + ")";
			}
			// Checked with a separate if, not else-if, so this test runs even after the
			// trimmed-mean branch.
			if (normalization is HeatMapNormalizationPercentile)
			{
				double per = ((HeatMapNormalizationPercentile)normalization).Percentage;
				NumberFormatter formatter = new RealNumberFormatter { Category = NumberFormatCategory.Percentage };
				normalizationSource += " (" + formatter.Format(per / 100) + ")";
			}

			return Resources.HeatMapNormalizationTitle + normalizationSource;
		}
	}
}
