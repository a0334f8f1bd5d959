/*
 * Runs hierarchical clustering on a data table by opening a prompt whose options are preloaded
 * from the stored recent-settings preference. On OK it builds a heat map with row and column
 * dendrograms on the active page, or on a new page, and writes the choices back to the preference.
 * Cancelling, or running where prompting is not allowed, rolls the work back. One aggregated
 * transaction spans every step: a temporary context node is added to the document, loaded, shown
 * in the prompt, and then removed just before commit. The preference object is fetched once and
 * then kept on the tool instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Elteno.Dxp.Application.Calculations;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.Clustering;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.HeatMapComponents
{
	/// <summary>
	/// Can be used to create element chart on the current page showing a section of data from a data table with an element hierarchical clustering.
	/// Can also be used to create matrix plot on the current page showing a section of data from a data table with a hierarchical clustering.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ClusterFromTableTool : Tool<Document>, Elteno.Dxp.Application.Calculations.IFxVisibleTool
	{
		/// <summary>
		/// Filled from the PreferenceManager on the first ExecuteCore and reused by later runs of
		/// the same tool instance. Both loading and saving work on this one object, so saving
		/// changes what the next run loads.
		/// </summary>
		private RecentlyUsedHierarchicalClusteringSettings recentHierarchicalClusteringSettings;

		/// <summary>
		/// Initializes a new instance of the <see cref="ClusterFromTableTool"/> class.
		/// </summary>
		public ClusterFromTableTool() : base(LicensedFeatures.HierarchicalClustering)
		{
		}

		string IFxVisibleTool.SvgIconPath => "Images/Application/Fx/icon_hierarchical_clustering.svg";

		internal override string MenuText
		{
			get { return Resources.ClusterFromTableToolTitle; }
		}

		internal override ushort MenuPriority
		{
			get { return (ushort)4; }
		}

		/// <summary>
		/// Turns a stored replacement type and its constant into a replacement object, and is the
		/// inverse of GetHeatMapEmptyValueReplacementType. Only the Constant case reads
		/// constantValue. Any enum value without a case throws InvalidOperationException.
		/// </summary>
		internal static HeatMapEmptyValueReplacement EmptyValueReplacement(RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType evrType, double constantValue)
		{
			switch (evrType)
			{
				case RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType.Constant:
					return HeatMapEmptyValueReplacement.CreateConstantEmptyValueReplacement(constantValue);

				case RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType.ColumnAverage:
					return HeatMapEmptyValueReplacement.CreateColumnAverageEmptyValueReplacement();

				case RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType.RowAverage:
					return HeatMapEmptyValueReplacement.CreateRowAverageEmptyValueReplacement();

				case RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType.RowInterpolation:
					return HeatMapEmptyValueReplacement.CreateRowInterpolationEmptyValueReplacement();

				default:
					throw ExceptionHelper.InvalidOperation("Enum not implemented");
			}
		}

		/// <summary>
		/// Builds a normalization from a stored method. Only TrimmedMean and Percentile read
		/// percentage; every other method ignores it. Together with GetNormalizationPercentage and
		/// NormalizationMethod, this round-trips the normalization through the preference. An
		/// unhandled enum value throws.
		/// </summary>
		internal static HeatMapNormalization Normalization(NormalizationMethods normType, double percentage)
		{
			switch (normType)
			{
				case NormalizationMethods.Mean:
					return HeatMapNormalization.CreateMeanNormalization();

				case NormalizationMethods.TrimmedMean:
					return HeatMapNormalization.CreateTrimmedMeanNormalization(percentage);

				case NormalizationMethods.Percentile:
					return HeatMapNormalization.CreatePercentileNormalization(percentage);

				case NormalizationMethods.ScaleBetween0And1:
					return HeatMapNormalization.CreateScaleBetween0And1Normalization();

				case NormalizationMethods.SubtractMean:
					return HeatMapNormalization.CreateSubtractMeanNormalization();

				case NormalizationMethods.SubtractMedian:
					return HeatMapNormalization.CreateSubtractMedianNormalization();

				case NormalizationMethods.ZScoreCalculation:
					return HeatMapNormalization.CreateZScoreCalculationNormalization();

				case NormalizationMethods.StandardDeviation:
					return HeatMapNormalization.CreateStandardDeviationNormalization();

				default:
					throw ExceptionHelper.InvalidOperation("Enum not implemented");
			}
		}

		/// <summary>
		/// Controls if the action is available for the given argument.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <returns><c>true</c> if this action is available; otherwise <c>false</c>.</returns>
		protected override bool IsEnabledCore(Document document)
		{
			// The tool is disabled for a null document, and for a document in which no table
			// passes SupportedTable. Only then is the base check consulted.
			if (document == null || !document.Data.Tables.Any(ClusterFromTableToolContext.SupportedTable))
			{
				return false;
			}

			return base.IsEnabledCore(document);
		}

		/// <summary>
		/// IFxVisibleTool GetEnabledTrigger.
		/// </summary>
		/// <param name="document">The document.</param>
		/// <returns>A trigger.</returns>
		Elteno.Dxp.Framework.DocumentModel.Trigger IFxVisibleTool.GetEnabledTrigger(Document document)
		{
			// Fires when tables are added to or removed from the collection, or when any table's
			// IsExternal or IncludeInAxisControls property changes. This lets the enabled state be
			// re-evaluated against the current tables.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(document.Data.Tables, DataTableCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(document.Data.Tables, typeof(DataTable),
					DataTable.PropertyNames.IsExternal, DataTable.PropertyNames.IncludeInAxisControls));
		}

		/// <summary>
		/// Executes the operation on the given document.
		/// </summary>
		/// <param name="document">The document.</param>
		protected override void ExecuteCore(Document document)
		{
			// The transaction is opened before the context node is added. Adding the node
			// therefore belongs to the same unit that is later either committed in ApplyResult or
			// rolled back.
			AggregatedTransactionHandle toolTransaction = document.BeginAggregatedTransaction("Execute ClusterFromTable Tool");
			bool shouldExecuteClustering = false;

			// Checks that no context node is left from an earlier run. A successful run removes
			// the node in ApplyResult; other runs discard it through rollback.
			Robustness.Validate(!document.CustomNodes.Contains<ClusterFromTableToolContext>(), "ClusterFromTableToolContext should not be created.");
			ClusterFromTableToolContext context = document.CustomNodes.AddNewIfNeeded<ClusterFromTableToolContext>();

			if (recentHierarchicalClusteringSettings == null)
			{
				PreferenceManager preferenceManager = document.Context.GetService<PreferenceManager>();
				recentHierarchicalClusteringSettings = preferenceManager.GetPreference<RecentlyUsedHierarchicalClusteringSettings>();
			}

			// Settings are loaded into the context before prompting, so the dialog opens with the
			// previously used table, measures and clustering options.
			LoadRecentHierarchicalClusteringSettings(document, context, recentHierarchicalClusteringSettings);

			try
			{
				// Defaults to Cancel. When prompting is not allowed, nothing is built and the
				// finally block rolls the transaction back.
				PromptResult result = PromptResult.Cancel;
				PromptService promptService = document.Context.GetService<PromptService>();

				if (promptService.IsPromptingAllowed)
				{
					result = promptService.Prompt(context);
				}

				shouldExecuteClustering = result == PromptResult.Ok;
			}
			finally
			{
				// This sits in finally, so the transaction is still rolled back if Prompt throws.
				// The exception then propagates.
				if (shouldExecuteClustering)
				{
					ProgressService progressService = document.Context.GetService<ProgressService>();

					// With no progress service the result is applied without showing progress.
					if (progressService != null)
					{
						try
						{
							// Saving runs before ApplyResult inside the progress callback. A
							// CanceledException raised while the heat map is being built therefore
							// rolls back the document changes, but the new choices stay stored in
							// the preference.
							progressService.ExecuteWithProgress(Resources.DendrogramClusteringProgress, Resources.DendrogramCalculatingProgress, () =>
							{
								SaveRecentHierarchicalClusteringSettings(context, recentHierarchicalClusteringSettings);
								ApplyResult(document, toolTransaction, context);
							});
						}
						catch (CanceledException)
						{
							toolTransaction.Rollback();
						}
					}
					else
					{
						SaveRecentHierarchicalClusteringSettings(context, recentHierarchicalClusteringSettings);
						ApplyResult(document, toolTransaction, context);
					}
				}
				else
				{
					toolTransaction.Rollback();
				}
			}
		}

		/// <summary>
		/// Chooses the table in this order: the stored name if the document still has it, then the
		/// active table, then the default table. If that choice is unsupported, it switches to the
		/// first supported table; when none exists, it keeps the unsupported one. For example, if
		/// the stored table was deleted, the active table is used.
		/// </summary>
		private static void LoadRecentHierarchicalClusteringSettings(Document document, ClusterFromTableToolContext context, RecentlyUsedHierarchicalClusteringSettings settings)
		{
			var dataTableName = settings.DataTableName;
			if (!string.IsNullOrEmpty(dataTableName) && document.Data.Tables.Contains(dataTableName))
			{
				context.DataTableReference = document.Data.Tables[dataTableName];
			}

			// The context is newly created, so its reference is null here unless the stored name
			// was found above.
			if (context.DataTableReference == null)
			{
				context.DataTableReference = document.ActiveDataTableReference ?? document.Data.Tables.DefaultTableReference;
			}

			if (!ClusterFromTableToolContext.SupportedTable(context.DataTableReference))
			{
				DataTable supportedDataTable = document.Data.Tables.FirstOrDefault(ClusterFromTableToolContext.SupportedTable);
				if (supportedDataTable != null)
				{
					context.DataTableReference = supportedDataTable;
				}
			}

			// Rebuilds the row clustering settings from the three stored values: distance measure,
			// clustering method and ordering weight. The column settings below are rebuilt the
			// same way.
			var rowSettings = new HierarchicalClusteringSettings(settings.RowClusteringSimilarityDistanceMeasure, settings.RowClusteringMethod, settings.RowClusteringOrderingWeight);
			context.RowClusteringSettings = rowSettings;

			var columnSettings = new HierarchicalClusteringSettings(settings.ColumnClusteringSimilarityDistanceMeasure, settings.ColumnClusteringMethod, settings.ColumnClusteringOrderingWeight);
			context.ColumnClusteringSettings = columnSettings;

			context.ShowColumnDendrogram = settings.ShowColumnDendrogram;
			context.ShowRowDendrogram = settings.ShowRowDendrogram;

			context.RowEmptyValueReplacement = EmptyValueReplacement(settings.RowEmptyValueReplacement, settings.RowEmptyValueReplacementConstant);
			context.ColumnEmptyValueReplacement = EmptyValueReplacement(settings.ColumnEmptyValueReplacement, settings.ColumnEmptyValueReplacementConstant);

			// A disabled normalization is stored as null, and ApplyResult copies that null onto
			// the dendrogram.
			context.RowNormalization = settings.RowNormalizationMethodEnabled
				? Normalization(settings.RowNormalizationMethod, settings.RowNormalizationPercentage)
				: null;

			context.ColumnNormalization = settings.ColumnNormalizationMethodEnabled
				? Normalization(settings.ColumnNormalizationMethod, settings.ColumnNormalizationPercentage)
				: null;

			// Keeps only stored measures whose unescaped column name exists in the chosen table.
			// For example, a measure saved against a different table is dropped when that column
			// is absent. When there is no table, the list ends up empty.
			var measures = new ImmutableListBuilder<ColumnExpressionParsed>(Array.Empty<ColumnExpressionParsed>());
			foreach (var measure in settings.Measures)
			{
				if (context.DataTableReference != null && context.DataTableReference.Columns.Contains(ExpressionUtilities.UnescapeIdentifier(measure)))
				{
					measures.Add(ColumnExpressionParsed.Create(measure, context));
				}
			}
			
			context.Measures = measures.Build();
		}

		/// <summary>
		/// Mirrors LoadRecentHierarchicalClusteringSettings field by field, then persists with
		/// Save. It does nothing when no preference object was obtained.
		/// </summary>
		private static void SaveRecentHierarchicalClusteringSettings(ClusterFromTableToolContext context, RecentlyUsedHierarchicalClusteringSettings settings)
		{
			if (settings == null)
			{
				return;
			}

			settings.ShowRowDendrogram = context.ShowRowDendrogram;
			settings.ShowColumnDendrogram = context.ShowColumnDendrogram;

			// Requires a non-null table reference, which a prompt ending in OK is expected to
			// leave in place.
			settings.DataTableName = context.DataTableReference.Name;

			var measures = new List<string>();
			// Stores each measure's original input string, which the next load parses again
			// through ColumnExpressionParsed.Create.
			foreach (var measure in context.Measures)
			{
				measures.Add(measure.InputString);
			}
			settings.Measures = measures;

			settings.RowClusteringSimilarityDistanceMeasure = context.RowClusteringSettings.SimilarityDistanceMeasure;
			settings.RowClusteringMethod = context.RowClusteringSettings.ClusteringMethod;
			settings.RowClusteringOrderingWeight = context.RowClusteringSettings.OrderingWeight;

			settings.ColumnClusteringSimilarityDistanceMeasure = context.ColumnClusteringSettings.SimilarityDistanceMeasure;
			settings.ColumnClusteringMethod = context.ColumnClusteringSettings.ClusteringMethod;
			settings.ColumnClusteringOrderingWeight = context.ColumnClusteringSettings.OrderingWeight;

			// The out value carries the constant only for a Constant replacement. Every other type
			// stores 0.0.
			settings.RowEmptyValueReplacement = GetHeatMapEmptyValueReplacementType(context.RowEmptyValueReplacement, out var rowConstantValue);
			settings.RowEmptyValueReplacementConstant = rowConstantValue;
			settings.ColumnEmptyValueReplacement = GetHeatMapEmptyValueReplacementType(context.ColumnEmptyValueReplacement, out var columnConstantValue);
			settings.ColumnEmptyValueReplacementConstant = columnConstantValue;

			// When normalization is off, only the enabled flag is cleared. The previously stored
			// method and percentage stay in the preference.
			if (context.RowNormalization != null)
			{
				settings.RowNormalizationMethod = context.RowNormalization.NormalizationMethod;
				settings.RowNormalizationPercentage = GetNormalizationPercentage(context.RowNormalization);
				settings.RowNormalizationMethodEnabled = true;
			}
			else
			{
				settings.RowNormalizationMethodEnabled = false;
			}

			if (context.ColumnNormalization != null)
			{
				settings.ColumnNormalizationPercentage = GetNormalizationPercentage(context.ColumnNormalization);
				settings.ColumnNormalizationMethod = context.ColumnNormalization.NormalizationMethod;
				settings.ColumnNormalizationMethodEnabled = true;
			}
			else
			{
				settings.ColumnNormalizationMethodEnabled = false;
			}

			settings.Save();
		}

		/// <summary>
		/// Maps a replacement object back to its enum by runtime type. Any object that is not a
		/// Constant, RowAverage or RowInterpolation replacement, including null, is reported as
		/// ColumnAverage.
		/// </summary>
		private static RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType GetHeatMapEmptyValueReplacementType(HeatMapEmptyValueReplacement emptyValueReplacement, out double constantValue)
		{
			constantValue = 0.0;
			if (emptyValueReplacement is HeatMapEmptyValueReplacementConstant heatMapEmptyValueReplacementConstant)
			{
				constantValue = heatMapEmptyValueReplacementConstant.Value;
				return RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType.Constant;
			}

			if (emptyValueReplacement is HeatMapEmptyValueReplacementRowAverage)
			{
				return RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType.RowAverage;
			}

			if (emptyValueReplacement is HeatMapEmptyValueReplacementRowInterpolation)
			{
				return RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType.RowInterpolation;
			}

			return RecentlyUsedHierarchicalClusteringSettings.HeatMapEmptyValueReplacementType.ColumnAverage;
		}

		/// <summary>
		/// Returns 100.0 for methods that carry no percentage. Normalization ignores that value on
		/// the next load for every method except TrimmedMean and Percentile.
		/// </summary>
		private static double GetNormalizationPercentage(HeatMapNormalization normalization)
		{
			if (normalization is HeatMapNormalizationTrimmedMean heatMapNormalizationTrimmedMean)
			{
				return heatMapNormalizationTrimmedMean.Percentage;
			}

			if (normalization is HeatMapNormalizationPercentile heatMapNormalizationPercentile)
			{
				return heatMapNormalizationPercentile.Percentage;
			}

			return 100.0;
		}

		/// <summary>
		/// Builds the heat map from the confirmed context, removes the context node, and commits
		/// the transaction begun in ExecuteCore. Every document change here is therefore part of
		/// that single transaction.
		/// </summary>
		private static void ApplyResult(Document document, AggregatedTransactionHandle toolTransaction, ClusterFromTableToolContext context)
		{
			Page page = document.ActivePageReference ?? document.Pages.AddNew();
			HeatMap heatMap = page.Visuals.AddNew<HeatMap>();

			heatMap.Data.DataTableReference = context.DataTableReference;
			// Auto-configuration runs first, so the axis and plot settings that follow override
			// whatever it chose.
			heatMap.AutoConfigure();

			heatMap.XAxis.Expression = "<>"; //Empty plot expression
			// When rows are not known to be unique, the Y axis is set to the base row id. This
			// gives every data row its own heat map row, so measures are never combined across
			// duplicate rows.
			bool rowsAreUnique = context.DataTableReference.HasValidPrimaryKey || context.DataTableReference.IsExternal; //From the UI we don't know about external data tables
			if (!rowsAreUnique)
			{
				heatMap.YAxis.Expression = "<baserowid()>";
			}

			List<ColumnExpressionParsed> plotExpression = new List<ColumnExpressionParsed>();
			foreach (var measure in context.Measures)
			{
				// For unique rows, each measure becomes an Avg over its first qualified column.
				// Otherwise the parsed measure is used exactly as entered.
				plotExpression.Add(rowsAreUnique ? ColumnExpressionParsed.SingleColumnMethod("Avg", measure.FirstColumnNameQualified) : measure);
			}

			heatMap.MeasureAxis.PlotExpression = PlotExpressionParsed.Continuous(plotExpression); //Create the continuous plot expression to split colors on

			heatMap.RowDendrogram.EmptyValueReplacement = context.RowEmptyValueReplacement;
			heatMap.ColumnDendrogram.EmptyValueReplacement = context.ColumnEmptyValueReplacement;

			heatMap.RowDendrogram.Normalization = context.RowNormalization;
			heatMap.ColumnDendrogram.Normalization = context.ColumnNormalization;

			// Clustering settings are applied, and Update is called, only for a dendrogram that is
			// shown. Empty value replacement and normalization above are set on both dendrograms
			// regardless.
			if (context.ShowRowDendrogram)
			{
				heatMap.RowDendrogram.ClusteringSettings = context.RowClusteringSettings;
				heatMap.RowDendrogram.Update();
				heatMap.RowDendrogram.Visible = context.ShowRowDendrogram;
			}

			if (context.ShowColumnDendrogram)
			{
				heatMap.ColumnDendrogram.ClusteringSettings = context.ColumnClusteringSettings;
				heatMap.ColumnDendrogram.Update();
				heatMap.ColumnDendrogram.Visible = context.ShowColumnDendrogram;
			}

			// Removing the node before commit keeps it out of the saved document, and lets the
			// next run pass the check that no context node exists.
			document.CustomNodes.Remove(context);

			toolTransaction.Commit();
		}
	}
}
