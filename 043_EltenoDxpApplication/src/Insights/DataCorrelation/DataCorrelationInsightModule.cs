using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Maps;
using Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;
using static Elteno.Dxp.Application.Insights.DataCorrelation.DataCorrelationInsight;
using Tibco.SplusServer.Api.Domain;
using Item = Tibco.SplusServer.Api.Domain.Item;
using DataType = Elteno.Dxp.Data.DataType;
using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Application.Insights.DataCorrelation
{
	/// <summary>
	/// Insight module that finds relationships between column pairs.
	/// </summary>
	internal class DataCorrelationInsightModule : SingleTableInsightModule
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(DataCorrelationInsightModule));

		#region SingleTableInsightModule members

		/// <summary>
		/// Returns a function that can create an insight module for a <see cref="DataTable"/>.
		/// </summary>
		/// <remarks>
		/// The <see cref="ModuleCreator"/> property is called a by the
		/// <see cref="InsightModuleManager"/> each time a data table is
		/// added to a document.
		/// </remarks>
		internal static InsightModule<DataTable>.CreateInsightModule ModuleCreator
		{
			get
			{
				return (DataTable table) => new DataCorrelationInsightModule(table);
			}
		}

		#endregion

		#region Setup

		/// <summary>
		/// The <see cref="InsightEngineManager"/>, where we will look
		/// for available InsightEngine connections.
		/// </summary>
		private readonly InsightEngineManager insightEngine;

		/// <summary>
		/// A directory where we will store all of our internal
		/// files.
		/// </summary>
		private readonly string artifactPath;

		/// <summary>
		/// Gets a value indicating whether we are enabled.
		/// </summary>
		/// <remarks>
		/// We are enabled if we have an InsightEngine connection,
		/// and if our hardware configuration meets our requirements.
		/// </remarks>
		private readonly bool enabled;

		/// <summary>
		/// Initializes a new instance of <see
		/// cref="DataCorrelationInsightModule"/> linked to the specified <see
		/// cref="DataTable"/>.
		/// </summary>
		/// <param name="table">The <see cref="DataTable"/> to create an
		/// insight module for.</param>
		public DataCorrelationInsightModule(DataTable table)
			: base(table)
		{
			this.insightEngine = table.GetService<InsightEngineManager>();
			this.artifactPath = CreateArtifactDirectory();
			// Both constructors compute enabled from the same conditions. If one changes, the
			// other must change with it.
			this.enabled = Environment.Is64BitOperatingSystem &&
				!table.IsExternal &&
				!table.IsContinuousStreaming &&
				table.IncludeInAxisControls &&
				!table.IsHiddenGeocodingTable &&
				insightEngine.IsOperational;
		}

		/// <summary>
		/// Initializes a new instance of the <see
		/// cref="DataCorrelationInsightModule"/> class using the specified original
		/// instance.
		/// </summary>
		/// <param name="original">Original instance of the <see
		/// cref="DataCorrelationInsightModule"/>.</param>
		public DataCorrelationInsightModule(DataCorrelationInsightModule original)
			: base(original)
		{
			var model = original.Model;
			this.insightEngine = model.GetService<InsightEngineManager>();
			this.artifactPath = CreateArtifactDirectory();
			this.enabled = Environment.Is64BitOperatingSystem &&
				!model.IsExternal &&
				!model.IsContinuousStreaming &&
				model.IncludeInAxisControls &&
				!model.IsHiddenGeocodingTable &&
				insightEngine.IsOperational;
			// The clone shares the same metadata dictionary instance. GetMetaData only ever
			// replaces the field and never mutates a published dictionary, so sharing it is
			// consistent.
			this.cache = original.cache;

			// The lock keeps Dispose's background delete and the temp-to-final move in
			// GetSbdfFilePath from changing the original's directory while its files are copied.
			// Only finished .sbdf files are copied, so the clone can reuse them without
			// recomputing.
			lock (original.fileLock)
			{
				if (Directory.Exists(original.artifactPath))
				{
					foreach (string srcFile in Directory.GetFiles(original.artifactPath, "*." + "sbdf"))
					{
						File.Copy(srcFile, Path.Combine(artifactPath, Path.GetFileName(srcFile)));
					}
				}
			}
		}

		/// <summary>
		/// Creates a clone of this module.
		/// </summary>
		/// <returns>A clone of this module.</returns>
		public override InsightModuleBase CloneCore()
		{
			return new DataCorrelationInsightModule(this);
		}

		/// <inheritdoc />
		internal override Trigger GetAbsoluteRestartTrigger()
		{
			// we want to restart when anything in one of a column changes.
			return Trigger.CreateSubTreeTrigger(Model, typeof(DataColumn), new[] { DataColumn.PropertyNames.Category, DataColumn.PropertyNames.RowValues });
		}

		/// <summary>
		/// Creates a content directory.
		/// </summary>
		/// <returns>The path to the directory.</returns>
		private static string CreateArtifactDirectory()
		{
			// Format a path to a new directory under the temporary directory
			int processId = ProductConstants.GetProcessId();
			string path = Path.Combine(
				PathUtilities.GetTempPath(),
				string.Format(
					"DataCorrelation-{0}-{1}",
					processId,
					Interlocked.Increment(ref runCount)));

			// Create the directory if it doesn't exist.
			if (Directory.Exists(path) == false)
			{
				Directory.CreateDirectory(path);
			}

			return path;
		}

		/// <summary>
		/// Disposes of the resources, other than memory, used by this object.
		/// </summary>
		/// <param name="disposing">
		/// Specifies if Dispose() has been explicitly called.
		/// </param>
		protected override void Dispose(bool disposing)
		{
			// Dispose of the resources
			base.Dispose(disposing);

			if (disposing && DataCorrelationInsightTunables.DeleteTempFiles)
			{
				// Deletion runs on a long-running background task so Dispose never blocks. It
				// retries once a second for up to 30 tries, and each try holds fileLock so it
				// cannot run between writing a temp file and moving it.
				new Task(() =>
				{
					// Repeat attempt to delete the temp files for
					// 30 seconds to make sure that they get
					// deleted eventually.

					for (int i = 0; i < 30; i++)
					{

						lock (fileLock)
						{
							if (InternalIOUtilities.TryDeleteFolder(artifactPath, recursive: true))
							{
								break;
							}
						}

						// Wait for 1 second before trying again
						Thread.Sleep(1000);
					}
				},
				TaskCreationOptions.LongRunning
				).Start();
			}
		}

		#endregion

		#region InsightModule members

		internal override Insight[] ExecuteCore(InsightInput input)
		{
			if (!this.enabled)
			{
				return null;
			}

			return GetInsights(input);
		}

		/// <summary>
		/// Gets a <see cref="IndexSet"/> in which about <see
		/// cref="DataCorrelationInsightTunables.RowThresholdForNoSampling"/> indices are
		/// v<see cref="IndexSet.True"/>. The same <see
		/// cref="IndexSet"/> is returned on each call.
		/// </summary>
		/// <returns>An <see cref="IndexSet"/> in which about <see
		/// cref="DataCorrelationInsightTunables.RowThresholdForNoSampling"/> indices are
		/// v<see cref="IndexSet.True"/>.</returns>
		private IndexSet GetSampleIndexSet(DataTable dataTable)
		{
			// The set is built once per instance and reused, so later changes to RowCount or
			// column count do not resize it. The restart trigger and the clone constructor build a
			// fresh module that starts with a null set.
			if (randomSampleIndexSet == null)
			{

				// 1. Calculate the total number of samples to generate.
				var sampleCount = Math.Min(
						dataTable.RowCount,
						Math.Max(
							DataCorrelationInsightTunables.MinSampleRowCount,
							Math.Min(
								DataCorrelationInsightTunables.RowThresholdForNoSampling,
								DataCorrelationInsightTunables.MaxSampleCellCount / dataTable.Columns.Count)));

				// 2. If we are getting too many samples -> just use all the rows
				if (sampleCount > dataTable.RowCount * 0.8)
				{
					randomSampleIndexSet = new IndexSet(dataTable.RowCount, true);
					return randomSampleIndexSet;
				}

				// The sample is drawn without replacement: takenIndices rejects repeats, so the
				// loop runs until exactly sampleCount distinct rows are set.
				// Random.Next(upperBound - 1) never returns the last row index, so that row is
				// never sampled.
				randomSampleIndexSet = new IndexSet(dataTable.RowCount, false);

				// Seeding from the table id's hash keeps the sample the same for a table across
				// calls. The metadata pass and the SBDF export therefore see the same rows.
				var random = new Random(dataTable.Id.GetHashCode());
				var takenIndices = new HashSet<int>();
				int selected = 0;
				var upperBound = dataTable.RowCount;

				while (selected < sampleCount)
				{
					var randomIndex = random.Next(upperBound - 1);
					if (!takenIndices.Contains(randomIndex))
					{
						takenIndices.Add(randomIndex);
						randomSampleIndexSet[randomIndex] = true;
						selected++;
					}
				}
			}

			return randomSampleIndexSet;
		}

		/// <summary>
		/// Creates an insight input from an InsightEngine result file, if it exists.
		/// </summary>
		/// <param name="outputFileName">The InsightEngine result file output filename.</param>
		/// <returns>An insight output from the file.</returns>
		private static DataRowReader CreateOutputReader(string outputFileName)
		{
			// First, check that the file exists
			if (!File.Exists(outputFileName))
			{
				return null;
			}

			// Read the file
			var stream = FileDataSource.OpenFileStream(outputFileName, false);

			return new StdfDataRowReader(stream, new PartialDataLoadReport(),
				FileDataOrigin.Path(typeof(StdfFileDataSource), outputFileName, false));

		}

		/// <summary>
		/// Launches InsightEngine and runs a script.
		/// </summary>
		private void RunScript(DataColumn targetColumn, int runNumber, List<List> splusInputParameters, List<List> splusOutputParameters)
		{
			if (!insightEngine.IsOperational)
			{
				return;
			}

			var columnId = DataCorrelationInsightTunables.UseColumnNames ? targetColumn.Name : targetColumn.Id.ToString();
			string scriptNameAndArguments = "TargetVariable=\"" + columnId + "\"";

			var functionContainer = new SPlusContainer();
			var item = new List();
			item.Components.Add(new Component(CreateScalar("analyticType", "script")));
			item.Components.Add(new Component(CreateScalar("scriptOrFunctionName", scriptNameAndArguments)));
			item.Components.Add(new Component(CreateScalar("debug", "true")));
			item.Components.Add(new Component(CreateList(splusInputParameters, "inputs")));
			item.Components.Add(new Component(CreateList(splusOutputParameters, "outputs")));
			functionContainer.List = item;

			// Serialize the function container to disk
			string filename = Path.Combine(artifactPath, String.Format("Func_{0}_{1}.xml", targetColumn.Id, runNumber));
			using (Stream stream = new FileStream(filename, FileMode.Create))
			using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
			{
				var serializer = new XmlSerializer(functionContainer.GetType());
				serializer.Serialize(writer, functionContainer);
			}

			var binaryDotExecutablePath = new StringBuilder();
			binaryDotExecutablePath.Append(
				Localization.FormatInvariant(
					"InsightEngine::execEltenoInsight(SPXML.file=\"{0}\")",
					filename.ReplaceOrdinal("\\", "\\\\")));

			InsightScriptResult scriptResult = null;
			InsightScript insightScript = new InsightScript(binaryDotExecutablePath.ToString());
			Exception scriptException = null;
			Task task = new Task(() =>
			{
				try
				{
					scriptResult = insightEngine.ExecuteScript(insightScript);
				}
				catch (Exception ex)
				{
					scriptException = ex;
				}
			});

			task.Start();
			while (!task.Wait(50))
			{
				try
				{
					ProgressService.CurrentProgress?.CheckCancel();
				}
				catch (ProgressCanceledException)
				{
					insightEngine.CancelScript(insightScript);

					throw;
				}
			}

			if (scriptException != null)
			{
				throw new InvalidOperationException("Failed to execute script", scriptException);
			}

			if (scriptResult.HasOutput && TraceLogger.IsTraceEnabled(Logger))
			{
				TraceLogger.Trace(Logger, "Local InsightEngine script output: " + scriptResult.Output.ReplaceOrdinal(Environment.NewLine, "\\r\\n"));
			}

			if (scriptResult.HasWarnings)
			{
				Logger.Debug("Local InsightEngine script warnings: " + Environment.NewLine + scriptResult.Warnings);
			}

			if (scriptResult.HasError)
			{
				throw new Exception(scriptResult.Error.ReplaceOrdinal("\n", "\r\n"));
			}
		}

		/// <summary>
		/// Gets the meta data about a particular data column.
		/// </summary>
		/// <param name="dataColumn">The data column to get meta data about.</param>
		/// <returns>The meta data about the column.</returns>
		private DataCorrelationInsightColumnMetaData GetMetaData(DataColumn dataColumn)
		{
			// Once a cache exists, whether empty or partial, it is authoritative. A column missing
			// from it returns null and is not computed again, including columns that were filtered
			// out as binary or hierarchy.
			if (cache != null)
			{
				if (!cache.ContainsKey(dataColumn.Id))
				{
					return null;
				}

				return cache[dataColumn.Id];
			}

			var dataTable = dataColumn.Context.GetAncestor<DataTable>();

			var newCache = new Dictionary<Guid, DataCorrelationInsightColumnMetaData>();

			var columns = dataTable.Columns.Where(c =>
					c.DataType != DataType.Binary &&
					!c.IsHierarchyColumn).ToArray();

			// An empty cache is stored even when there is nothing to profile, so later calls
			// return null at once instead of rescanning the table.
			if (columns.Any() == false)
			{
				cache = newCache;
				return null;
			}

			// only calculate 100 columns at a time
			int cols = 100;

			// start at index 0
			int colIndex = 0;
			// Columns are profiled in groups of 100 to keep each cursor's expression list bounded.
			// The loop ends when a group comes back empty. For example, 250 columns give groups of
			// 100, 100 and 50, then an empty group.
			while (true)
			{
				// gather up all necessary columns to calcluate
				var selectExpressions = new List<Tuple<string, DataType>>();

				// create a new DataRowCursorBuilder
				var builder = new DataRowCursorBuilder(dataTable);

				// want to capture the alias Guids separately, just for debugging
				var aliasList = new List<string>();

				// found the columns we need to be processing this time through
				var processingColumns = new DataColumn[Math.Min(cols, (columns.Length - colIndex))];
				Array.Copy(columns, colIndex, processingColumns, 0, processingColumns.Length);

				// increment the index for next time
				colIndex += processingColumns.Length;

				if (processingColumns.Length == 0)
				{
					break;
				}

				// loop over the columns in this group and
				// create column metadata expressions for each
				foreach (var col in processingColumns)
				{
					var expressions = CreateMetaDataSelectExpressionsForColumn(col);
					foreach (var expr in expressions)
					{
						// Each expression is parsed in the context of dataColumn, the requested
						// column, not col. The aggregate names inside the expression refer to col
						// explicitly.
						var expression = ColumnExpressionParsed.Create(
							expr.Item1,
							dataColumn);

						aliasList.Add(expression.Alias);

						// The value type chosen here must match CursorRowReader's dispatch on the
						// same Item2 tags, or the casts there will fail.
						if (expr.Item2 == DataType.Real)
						{
							builder.Create<double>(expression, col.ImplementationColumn.ColumnOrigin);
						}
						else if (expr.Item2 == DataType.TimeSpan)
						{
							builder.Create<TimeSpan>(expression, col.ImplementationColumn.ColumnOrigin);
						}
						else
						{
							builder.Create<int>(expression, col.ImplementationColumn.ColumnOrigin);
						}
					}


					selectExpressions.AddRange(expressions);
				}

				// setup the indexset on the builder
				builder.Where(GetSampleIndexSet(dataTable));

				// create the actual cursor
				using (var dataRowCursorReader = new CursorRowReader(selectExpressions, builder.Build(), aliasList))
				{

					// move to the next row (move to the first row specifically)
					while (dataRowCursorReader.MoveNext())
					{
						// cycle through each column in this group
						foreach (var column in processingColumns)
						{
							// create each meta data object
							var count = (int)dataRowCursorReader.Columns["COUNT_" + column.Name].Cursor.CurrentDataValue.ValidValue;
							// The lookups rely on the alias prefixes written by
							// CreateMetaDataSelectExpressionsForColumn. Renaming a prefix in one
							// place breaks the other.
							var distinctCount = (int)dataRowCursorReader.Columns["COUNT_DISTINCT_" + column.Name].Cursor.CurrentDataValue.ValidValue;
							var nullCount = (int)dataRowCursorReader.Columns["COUNT_NULL_" + column.Name].Cursor.CurrentDataValue.ValidValue;

							// TimeSpan.MinValue marks a column that is not a time column. For such
							// a column, MaxFrequency and AvgFrequency stay 0 and their aggregates
							// are never read.
							TimeSpan dateTimeRange = TimeSpan.MinValue;
							if (column.DataType.IsTime)
							{
								dateTimeRange = (TimeSpan)dataRowCursorReader.Columns["DATE_TIME_RANGE_" + column.Name].Cursor.CurrentDataValue.ValidValue;
							}

							double maxFrequency = 0;
							double avgFrequency = 0;
							if (!column.DataType.IsNumeric && !column.DataType.IsTime)
							{
								maxFrequency = (double)dataRowCursorReader.Columns["MAX_FREQUENCY_" + column.Name].Cursor.CurrentDataValue.ValidValue;
								avgFrequency = (double)dataRowCursorReader.Columns["AVG_FREQUENCY_" + column.Name].Cursor.CurrentDataValue.ValidValue;
							}

							var temp = new DataCorrelationInsightColumnMetaData(column.EscapedQualifiedName, count, distinctCount, nullCount, maxFrequency, avgFrequency, dateTimeRange);
							newCache.Add(column.Id, temp);
						}
					}   // This is the end of the while loop for the data reader

				}  // This is the end of the using dataRowCursorReader

			}  // This is the end of the while loop for each group of columns

			cache = newCache;

			if (cache.ContainsKey(dataColumn.Id))
			{
				return cache[dataColumn.Id];
			}

			return null;
		}

		/// <summary>
		/// Creates an expression (string) for binning and/or ranking a column.
		/// </summary>
		/// <param name="table">The <see cref="DataTable"/> containing the column.</param>
		/// <param name="column">The <see cref="DataColumn"/> to process.</param>
		/// <param name="binningMethod">Which binning method to use, from <see
		/// cref="DataCorrelationInsightTunables.BinningMethods"/>.</param>
		/// <param name="numberOfBins">The number of bins th use.</param>
		/// <param name="alias">The alias of the new column.</param>
		/// <returns>An expression as a string.</returns>
		private string CreateRankedBinnedSelectForColumn(DataTable table, DataColumn column, string binningMethod, int numberOfBins, string alias)
		{
			// get the meta data for this column
			var metaData = GetMetaData(column);

			var escapedAlias = ExpressionUtilities.EscapeIdentifier(alias);

			// First, if this is categorical, run rank
			// on top of it to renumber based on the count,
			// and return the new column
			if (ColumnCategories.GetCategory(column) == ColumnCategory.Categories || column.DataType == DataType.String)
			{
				// If a categorical column has a lot of distinct values (relative to number of rows) but not too high - combine
				if (metaData.DistinctCount > DataCorrelationInsightTunables.CharacterColumnCombiningMinThreshold && ((double)metaData.DistinctCount / (double)metaData.RowCount < DataCorrelationInsightTunables.CharacterColumnCombiningMaxDistinctPct))
				{

					var frequencyDifference = metaData.MaxFrequency - metaData.AvgFrequency;
					// The cutoff lies between the average and maximum value frequency. For
					// example, with AvgFrequency 0.02, MaxFrequency 0.30 and a grouping factor of
					// 0.5, the cutoff is 0.02 + 0.5 * 0.28 = 0.16.
					var criteriaForOther = metaData.AvgFrequency + (DataCorrelationInsightTunables.CharacterColumnGroupingFactor * frequencyDifference);

					return Localization.FormatInvariant(
						"Rank(If((Count() over ({0}) / Count({0})) >= {1}, String({0}), \"other\")) AS {2}",
						column.EscapedQualifiedName, criteriaForOther, escapedAlias);
				}
				else
				{
					return "Rank(" + table.NameEscapedForExpression + "." + column.NameEscapedForExpression + ") AS " + escapedAlias;
				}
			}

			// Bin the column (if necessary) and then rank the results.

			string binFunction = string.Empty;
			string numBinsExpression = string.Empty;
			// Bin arguments are used only above the distinct-value threshold. Otherwise
			// binFunction is empty, so the expression becomes "(value)" and the values are ranked
			// directly.
			if (metaData.DistinctCount > DataCorrelationInsightTunables.MinDistinctThresholdForBinning)
			{
				binFunction = binningMethod;
				numBinsExpression = String.Format(", {0}", numberOfBins);
			}

			// Handle ranking of date/time columns. For our purposes,
			// we consider them categorical, so we just rank them,
			// rather than binning and ranking them.
			if (column.DataType == DataType.Date || column.DataType == DataType.DateTime)
			{
				TimeSpan dataRange = metaData.DateTimeRange;
				// The date granularity follows the sampled range: more than 365 days ranks years,
				// more than 120 days ranks months, more than 30 days ranks days of the month, more
				// than 7 days ranks weekdays, and anything shorter bins the hour.
				if (dataRange.Days > 365)
				{
					return "Rank(Year(" + table.NameEscapedForExpression + "." + column.NameEscapedForExpression + ")) AS " + escapedAlias;
				}

				if (dataRange.Days > 120)
				{
					return "Rank(Integer(Month(" + table.NameEscapedForExpression + "." + column.NameEscapedForExpression + "))) AS " + escapedAlias;
				}

				if (dataRange.Days > 30)
				{
					return "Rank(Day(" + table.NameEscapedForExpression + "." + column.NameEscapedForExpression + ")) AS " + escapedAlias;
				}

				if (dataRange.Days > 7)
				{
					return "Rank(DayOfWeek(" + table.NameEscapedForExpression + "." + column.NameEscapedForExpression + ")) AS " + escapedAlias;
				}

				return "Rank(" + binFunction + "(Hour(" + table.NameEscapedForExpression + "." + column.NameEscapedForExpression + ")" + numBinsExpression + ")) AS " + escapedAlias;
			}

            // For all time spans we should lave as seconds since this is the most general time unit. The topic has been 
            // discussed, but not ruled out, that we should it would be better to always transform time spans into days.
            // For now lets keep it simple and stay in seconds.
            if (column.DataType == DataType.TimeSpan)
			{
				return "Rank(" + binFunction + "(TotalSeconds(" + table.NameEscapedForExpression + "." + column.NameEscapedForExpression + ")" + numBinsExpression + ")) AS " + escapedAlias;
			}

			// numeric - bin and then rank.
			return "Rank(" + binFunction + "(" + table.NameEscapedForExpression + "." + column.NameEscapedForExpression + numBinsExpression + ")) AS " + escapedAlias;
		}


		/// <summary>
		/// Creates expressions for collecting meta data about a column.
		/// </summary>
		/// <param name="column">The column to collect meta data about.</param>
		/// <returns>A set of expressions to collect meta data about a column.</returns>
		private static List<Tuple<string, DataType>> CreateMetaDataSelectExpressionsForColumn(DataColumn column)
		{
			var selectStatements = new List<Tuple<string, DataType>>();

			// get the row count
			selectStatements.Add(Tuple.Create("Count() AS " + ExpressionUtilities.EscapeIdentifier("COUNT_" + column.Name), DataType.Integer));

			// get the count distince (PV)
			selectStatements.Add(Tuple.Create("Count(DISTINCT " + column.EscapedQualifiedName + ") AS " + ExpressionUtilities.EscapeIdentifier("COUNT_DISTINCT_" + column.Name), DataType.Integer));

			// get the count of nulls
			selectStatements.Add(Tuple.Create("(Count() - Count(" + column.EscapedQualifiedName + ")) AS " + ExpressionUtilities.EscapeIdentifier("COUNT_NULL_" + column.Name), DataType.Integer));

			// Frequency aggregates apply only to non-numeric, non-time columns. This matches the
			// condition under which GetMetaData reads them.
			if (!column.DataType.IsNumeric && !column.DataType.IsTime)
			{
				// get the maximum count of a categorical column
				selectStatements.Add(Tuple.Create("Max(Count(" + column.EscapedQualifiedName + ") over (" + column.EscapedQualifiedName +
					") / Count(" + column.EscapedQualifiedName + ")) AS " + ExpressionUtilities.EscapeIdentifier("MAX_FREQUENCY_" + column.Name), DataType.Real));

				// get the avg count of a categorical column
				selectStatements.Add(Tuple.Create("Avg(Count(" + column.EscapedQualifiedName + ") over (" + column.EscapedQualifiedName + ") / Count(" + column.EscapedQualifiedName + ")) " +
					"AS " + ExpressionUtilities.EscapeIdentifier("AVG_FREQUENCY_" + column.Name), DataType.Real));
			}

			// Get the column range - for datetime columns
			if (column.DataType.IsTime)
			{
				selectStatements.Add(Tuple.Create("Range(" + column.EscapedQualifiedName + ") AS " + ExpressionUtilities.EscapeIdentifier("DATE_TIME_RANGE_" + column.Name) + " ",
					DataType.TimeSpan));
			}

			return selectStatements;
		}

		/// <summary>
		/// Determines which columns should be used as possible predictors.
		/// </summary>
		/// <param name="dataTable">The <see cref="DataTable"/>.</param>
		/// <returns>A collection of <see cref="DataColumn"/> objects that
		/// could be relationship predictors.</returns>
		private IEnumerable<DataColumn> GetValidPredictorColumns(DataTable dataTable)
		{
			//column is invalid if ...
			//it has a percentage of distinct values that's too high. OR
			//if PV is the same size as RC (ie- then every row is distinct), then we need to filter out the column as well.
			//it has a percentage of nulls
			List<DataColumn> invalidColumns = new List<DataColumn>();

			foreach (var column in dataTable.Columns)
			{
				var temp = GetMetaData(column);

				//if we couldn't find meta data on this column, then we don't
				//consider it valid.
				if (temp == null)
				{
					invalidColumns.Add(column);
					continue;
				}

				// make sure the distinct count isn't too high.
				// if PV = RC, then each column value is unique.
				// also make sure it's not 1
				if (!column.DataType.IsNumeric)
				{
					// Distinct-ratio and single-value checks apply only to non-numeric columns.
					// The null-share check applies to every column that has metadata.
					if (((double)temp.DistinctCount / temp.RowCount) >= DataCorrelationInsightTunables.PredictorMaxDistinctPct || temp.DistinctCount == 1)
					{
						invalidColumns.Add(column);
						continue;
					}
				}

				// ok, check the null count now ...
				if (((double)temp.NullCount / temp.RowCount) >= DataCorrelationInsightTunables.PredictorMaxNullPct)
				{
					invalidColumns.Add(column);
					continue;
				}
			}

			// Columns are excluded by reference. The result is lazy, so it is materialized with
			// ToArray by the caller.
			return dataTable.Columns.Where(column => !invalidColumns.Contains(column));
		}

		/// <summary>
		/// Gets insights.
		/// </summary>
		/// <param name="input">The <see cref="InsightInput"/> driving the process.</param>
		/// <returns>An array of insights.</returns>
		public Insight[] GetInsights(InsightInput input)
		{
			List<DataCorrelationInsight> insights = new List<DataCorrelationInsight>();

			// only handle calculating insights against 1 targetcolumn at a time.
			if (input.Columns.Length != 1)
			{
				return null;
			}

			var column = input.Columns[0].Node;
			var dataTable = column.Context.GetAncestor<DataTable>();

			if (!IsColumnValidForTarget(column))
			{
				return null;
			}

			//keep track of relationships for multiple column cross.
			List<Dictionary<string, DataCorrelationInsightResult>> relationshipCollection = new List<Dictionary<string, DataCorrelationInsightResult>>();

			List<string> uniqueRankList = new List<string>();

			// list of binning methods
			var binningMethods = DataCorrelationInsightTunables.BinningMethods.Split(new char[] { ',' });
			var numBinsEachBinningMethods = DataCorrelationInsightTunables.NumBinsForEachBinningMethod.Split(new char[] { ',' });

			// Each entry in BinningMethods pairs by position with a bin count in
			// NumBinsForEachBinningMethod. A mismatch is rejected before any script runs.
			if (binningMethods.Length != numBinsEachBinningMethods.Length)
			{
				throw new InvalidOperationException("BinningMethods and NumBinsForEachBinningMethod must be " +
					"the same length in ColumnRelationInsightTunables");
			}

			// iterate over all of the binning methods
			int binMethodIndex = 0;
			foreach (var binningMethod in binningMethods)
			{
				var binMethod = binningMethod.Trim();
				// int.Parse throws if a tunable entry is not an integer. Whitespace around the
				// commas is trimmed first.
				var numBins = int.Parse(numBinsEachBinningMethods[binMethodIndex].Trim());

				var columnRelationResults = new Dictionary<string, DataCorrelationInsightResult>();


				// The per-method index doubles as the run number. It names the SBDF, function and
				// output files, so an existing SBDF for the same table and index is reused.
				var argumentFilename = GetSbdfFilePath(dataTable, binMethodIndex, binMethod, numBins);
				var argumentTypeStr = "table";

				// Set up the function parameters for running the binning script in InsightEngine
				var splusInputParameters = new List<List>();

				// First, matrix input param
				var dataTableInputBuilder = new InputParameterBuilder("InputDataTable", ParameterType.Table);
				dataTableInputBuilder.AddAllowedDataType(DataType.String);
				dataTableInputBuilder.AddAllowedDataType(DataType.Integer);
				var argument = dataTableInputBuilder.Build();

				splusInputParameters.Add(PrepareInputArtifact(argument, argumentFilename, argumentTypeStr));

				// Result params
				var splusOutputParameters = new List<List>();

				var ResultOutputBuilder = new OutputParameterBuilder("Result", ParameterType.Table);

				var resultFilename = Path.Combine(artifactPath, String.Format("Output_{0}_{1}.stdf", column.Id, binMethodIndex));

				var outputArg = ResultOutputBuilder.Build();
				splusOutputParameters.Add(PrepareOutputArtifact(outputArg, resultFilename));

				if (TraceLogger.IsTraceEnabled(Logger))
				{
					TraceLogger.Trace(Logger, String.Format("Executing {0} for {1}, binning method '{2}'.",
						this.GetType().Name, input, binMethod));
				}

				RunScript(column, binMethodIndex, splusInputParameters, splusOutputParameters);

				if (TraceLogger.IsTraceEnabled(Logger))
				{
					TraceLogger.Trace(Logger, "Reading result file: " + resultFilename.Replace('/', '\\') + ".");
				}

				try
				{
					using (var outputReader = CreateOutputReader(resultFilename))
					{
						// A missing result file yields a null reader, and the loop guard skips it,
						// leaving this method with no results.
						while (outputReader != null && outputReader.MoveNext())
						{
							var crammWithRC = outputReader.Columns["CramersV"];
							var effective = outputReader.Columns["Desirability"];
							if (crammWithRC.Cursor.IsCurrentValueValid)
							{
								var cramerValue = (double)crammWithRC.Cursor.CurrentDataValue.ValidValue;
								var effectiveValue = (double)effective.Cursor.CurrentDataValue.ValidValue;

								// this is the column name of the target column.
								var target = (string)outputReader.Columns["X (categorical)"].Cursor.CurrentDataValue.ValidValue;

								// the target column may be a multi-column cross ... so we need to break
								// up into its constituents.
								var targetColumns = new List<DataColumn>();
								// A crossed target arrives as names or ids joined by '*'. Parts
								// that no longer resolve to a column are dropped without error.
								foreach (var crossedColumn in target.Split(new char[] { '*' }))
								{
									if (DataCorrelationInsightTunables.UseColumnNames)
									{
										if (dataTable.Columns.TryGetValue(crossedColumn, out DataColumn dc))
										{
											targetColumns.Add(dc);
										}
									}
									else
									{
										if (dataTable.Columns.TryGetValue(new Guid(crossedColumn), out DataColumn dc))
										{
											targetColumns.Add(dc);
										}
									}
								}

								if (uniqueRankList.Contains(target) == false)
								{
									uniqueRankList.Add(target);
								}

								if (TraceLogger.IsTraceEnabled(Logger))
								{
									TraceLogger.Trace(Logger, "Found relationship from " + column.EscapedQualifiedName + " to " + string.Join(", ", targetColumns.Select(c => c.EscapedQualifiedName)) + ", binnig method '" + binMethod + "'.");
								}

								var result = new DataCorrelationInsightResult(column, targetColumns, effectiveValue, cramerValue);
								// Add throws if the script returns the same target twice in one
								// run.
								columnRelationResults.Add(target, result);
							}
						}
					}
				}
				catch (FormatException e)
				{
					Logger.Error("Error reading result file", e);
				}

				// increment counter
				binMethodIndex++;
				relationshipCollection.Add(columnRelationResults);
			}

			foreach (string uniqueEntry in uniqueRankList)
			{

				double effectiveCalculation = 0;
				double numberOfRels = 0;

				// average all of the relationships together that are found
				// between this target column and whatever else that we previously
				// found.
				foreach (var dict in relationshipCollection)
				{
					if (dict.ContainsKey(uniqueEntry))
					{
						// numberOfRels counts every binning run, including runs where the target
						// was absent, so missing runs pull the average down. For example, scores
						// 0.4 and absent over two runs give 0.2.
						effectiveCalculation += dict[uniqueEntry].Desirability * dict[uniqueEntry].CramersV;
					}

					numberOfRels++;
				}

				List<DataColumn> targetColumns = new List<DataColumn>();
				foreach (var crossedColumn in uniqueEntry.Split(new char[] { '*' }))
				{
					if (DataCorrelationInsightTunables.UseColumnNames)
					{
						if (dataTable.Columns.TryGetValue(crossedColumn, out DataColumn dc))
						{
							targetColumns.Add(dc);
						}
					}
					else
					{
						if (dataTable.Columns.TryGetValue(Guid.Parse(crossedColumn), out DataColumn dc))
						{
							targetColumns.Add(dc);
						}
					}
				}

				insights.Add(new DataCorrelationInsight(input.Columns.Select(h => h.Node), targetColumns, RelationalStrength.Medium, (float)effectiveCalculation / (float)numberOfRels));
			}

			// Append long-lat insights where it makes sense.
			AppendLongLatInsights(insights);

			// Return all the insights
			return insights.Cast<Insight>().ToArray();
		}

		/// <summary>
		/// Append longitude / latitude insight to longitude / latitude insights that fits the data set.
		/// </summary>
		/// <param name="insights">Insights to be examined.</param>
		private static void AppendLongLatInsights(List<DataCorrelationInsight> insights)
		{
			// List with all long-lat insights eventually appended.
			var longLatInsights = new List<DataCorrelationInsight>();

			// Sort the insights to ensure the order.
			insights.Sort();

			foreach (var insightX in insights)
			{
				var predictors = insightX.PredictingColumns.Select(h => h.Node).ToArray();
				var targets = insightX.TargetColumns.Select(h => h.Node).ToArray();

				DataColumn counterPartColumn = null;
				var lat = MarkerLayerVisualization.FindLatitudeColumnStrict(predictors);
				var lon = MarkerLayerVisualization.FindLongitudeColumnStrict(predictors);
				if (lon == null && lat != null)
				{
					counterPartColumn = MarkerLayerVisualization.FindLongitudeColumnStrict(lat.Context.GetAncestor<DataTable>().Columns);
				}
				else if (lon != null && lat == null)
				{
					counterPartColumn = MarkerLayerVisualization.FindLatitudeColumnStrict(lon.Context.GetAncestor<DataTable>().Columns);
				}

				if (counterPartColumn == null || targets.Contains(counterPartColumn))
				{
					continue;
				}

				var columns = new List<DataColumn>(predictors);
				if (lon != null)
				{
					columns.Insert(columns.IndexOf(lon) + 1, counterPartColumn);
				}
				else
				{
					// A latitude column is placed just before its counterpart longitude is found;
					// the longitude is inserted just after the found longitude. This keeps each
					// pair in a consistent order.
					columns.Insert(columns.IndexOf(lat), counterPartColumn);
				}

				var action = new MarkerMapChartLongLatHeuristics(SelectedColumns.Create(ColumnSelection.Create(counterPartColumn.Context.GetAncestor<DataTable>(), targets.Union(columns).ToList()), false));
				if (action.RecommendationRank == BasePlotHeuristics.Rank.None)
				{
					continue;
				}

				longLatInsights.Add(new DataCorrelationInsight(targets, columns, insightX.Strength, insightX.RelativeStrength));
			}

			foreach (var longLatInsight in longLatInsights)
			{
				// A long-lat insight is skipped when an equivalent insight already exists.
				if (insights.All(i => !i.SameAs(longLatInsight)))
				{
					insights.Add(longLatInsight);
				}
			}
		}

		private class InsightsRowReader : DataRowReader
		{
			private readonly List<DataCorrelationInsight> insights;
			private int index;

			private readonly List<DataRowReaderColumn> columns = new List<DataRowReaderColumn>();

			/// <summary>
			/// Row reader such results from running Data correlation can be imported.
			/// </summary>
			/// <param name="insights">Results to turn in to insights.</param>
			internal InsightsRowReader(List<DataCorrelationInsight> insights)
			{
				this.insights = insights;
				var columnOrigin = new ImmutableListBuilder<ColumnOrigin>();
				foreach (var insight in insights)
				{
					foreach (var predictorColumn in insight.PredictingColumns)
					{
						columnOrigin.Add(predictorColumn.Node.ImplementationColumn.ColumnOrigin);
					}

					foreach (var targetColumn in insight.TargetColumns)
					{
						columnOrigin.Add(targetColumn.Node.ImplementationColumn.ColumnOrigin);
					}
				}

				var columnOriginIndirect = ColumnOrigin.Indirect(OriginCalculationType.DataCorrelationInsight, columnOrigin.Build());

				this.columns.Add(new DataRowReaderColumn("Target Columns", DataType.String, new DataColumnProperties(), new MutableValueCursor<string>(DataType.String), columnOriginIndirect));
				this.columns.Add(new DataRowReaderColumn("Predicting Columns", DataType.String, new DataColumnProperties(), new MutableValueCursor<string>(DataType.String), columnOriginIndirect));
				this.columns.Add(new DataRowReaderColumn("Relational Strength", DataType.String, new DataColumnProperties(), new MutableValueCursor<string>(DataType.String), columnOriginIndirect));
				this.columns.Add(new DataRowReaderColumn("Relative Strength", DataType.Real, new DataColumnProperties(), new MutableValueCursor<double>(DataType.Real), columnOriginIndirect));
			}

			/// <summary>
			/// Gets the columns in the reader.
			/// </summary>
			/// <returns></returns>
			protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
			{
				return this.columns;
			}

			/// <summary>
			/// Gets result properties.
			/// </summary>
			/// <returns>Result properties.</returns>
			protected override ResultProperties GetResultPropertiesCore()
			{
				return new ResultProperties();
			}

			/// <summary>
			/// Moves to next row.
			/// </summary>
			/// <returns>True if the read operation was successfull and it moved on to the next row. Otherwise false.</returns>
			protected override bool MoveNextCore()
			{
				if (this.index < this.insights.Count)
				{
					SetCursors();
					this.index++;
					return true;
				}

				return false;
			}

			/// <summary>
			/// Resets the reader.
			/// </summary>
			protected override void ResetCore()
			{
				this.index = 0;
				SetCursors();
			}

			/// <summary>
			/// Sets the cursors in the reader.
			/// </summary>
			private void SetCursors()
			{
				// This assumes index is within range and that TargetColumns is non-empty.
				// ResetCore on an empty list would throw here.
				var insight = this.insights[this.index];
				((MutableValueCursor<string>)this.columns[0].Cursor).MutableDataValue.ValidValue = insight.TargetColumns[0].Node.Name;

				var builder = string.Empty;
				foreach (var tc in insight.PredictingColumns)
				{
					if (!string.IsNullOrEmpty(builder))
					{
						builder += ",";
					}

					builder += tc.Node.Name;
				}

				((MutableValueCursor<string>)this.columns[1].Cursor).MutableDataValue.ValidValue = builder;
				((MutableValueCursor<string>)this.columns[2].Cursor).MutableDataValue.ValidValue = insight.Strength.ToString();
				((MutableValueCursor<double>)this.columns[3].Cursor).MutableDataValue.ValidValue = insight.RelativeStrength;
			}
		}

		private class CursorRowReader : DataRowReader
		{
			private readonly DataRowCursor2 cursor;
			private readonly List<string> names;
			private readonly List<Tuple<string, DataType>> expressions;

			public CursorRowReader(List<Tuple<string, DataType>> expressions, DataRowCursor2 cursor, List<string> names)
			{
				this.expressions = expressions;
				this.cursor = cursor;
				this.names = names;
			}

			protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
			{
				var index = 0;

				foreach (var column in cursor.Cursors.Zip(names, Tuple.Create))
				{
					// The expressions are zipped by position with the cursors, so both lists must
					// be in the same order as they were added to the builder.
					if (this.expressions.Count > 0 && this.expressions[index].Item2 == DataType.TimeSpan)
					{
						var temp = (ExpressionCursor<TimeSpan>)column.Item1;
						var expressionCursorAsDataValueCursor = new ExpressionCursorAsDataValueCursor<TimeSpan>(DataType.TimeSpan);
						expressionCursorAsDataValueCursor.SetWrappedCursor(temp);
						yield return new DataRowReaderColumn(column.Item2, expressionCursorAsDataValueCursor.DataType, new DataColumnProperties(), expressionCursorAsDataValueCursor, temp.Origin);
					}
					else if (this.expressions.Count > 0 && this.expressions[index].Item2 == DataType.Real)
					{
						var temp = (ExpressionCursor<double>)column.Item1;
						var expressionCursorAsDataValueCursor = new ExpressionCursorAsDataValueCursor<double>(DataType.Real);
						expressionCursorAsDataValueCursor.SetWrappedCursor(temp);
						yield return new DataRowReaderColumn(column.Item2, expressionCursorAsDataValueCursor.DataType, new DataColumnProperties(), expressionCursorAsDataValueCursor, temp.Origin);
					}
					else
					{
						var temp = (ExpressionCursor<int>)column.Item1;
						var expressionCursorAsDataValueCursor = new ExpressionCursorAsDataValueCursor<int>(DataType.Integer);
						expressionCursorAsDataValueCursor.SetWrappedCursor(temp);
						yield return new DataRowReaderColumn(column.Item2, expressionCursorAsDataValueCursor.DataType, new DataColumnProperties(), expressionCursorAsDataValueCursor, temp.Origin);
					}

					index++;
				}
			}

			protected override ResultProperties GetResultPropertiesCore()
			{
				return new ResultProperties();
			}

			protected override bool MoveNextCore()
			{
				return cursor.MoveNext();
			}

			protected override void ResetCore()
			{
				cursor.Reset();
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
				cursor.Dispose();
			}
		}

		/// <summary>
		/// Prepares an SBDF temp file using a results file from running an Insight Engine script.
		/// </summary>
		/// <remarks>
		/// To save memory, we use a database to avoid loading columns into memory, and instead create a new SBDF
		/// file on disk.
		/// </remarks>
		/// <param name="dataTable"></param>
		/// <param name="runNumber"></param>
		/// <param name="binningMethod"></param>
		/// <param name="numberOfBins"></param>
		/// <returns>The path to the temp SBDF file.</returns>
		private string GetSbdfFilePath(DataTable dataTable, int runNumber, string binningMethod, int numberOfBins)
		{
			// Check for an existing file
			string path = Path.Combine(artifactPath, $"Data_{dataTable.Id}_{runNumber}.{"sbdf"}");
			// An existing final file is returned without rebuilding. Only a completed move creates
			// that path, because partial output is written to the .tmp file.
			if (File.Exists(path))
			{
				return path;
			}

			// Create the file
			string tempFilePath = path + ".tmp";

			// Get the predictor columns
			var dataColumns = GetValidPredictorColumns(dataTable).ToArray();

			var columnNames = new List<string>();

			// Prepare for calculations
			var results = new List<CxxCreateViewResult>();
			var context = new QualifiedTypeCheckContext(dataTable);
			bool done = false;

			// the number of columns we will process at one time
			int dataColumnStartingCol = 0;
			int colsPerProcessingGroup = 100;

			try
			{
				// Create an index set used to filter columns in the queries
				using (var indexSetUtils = new CxxIndexSetUtilities(context.Session, GetSampleIndexSet(dataTable), dataTable.LowLevelId, dataTable.Name))
				{
					var inputBuilder = MetadataBuilder.Create(dataTable);
					if (indexSetUtils.ColumnCreated)
					{
						inputBuilder.AddAdditionalColumn(indexSetUtils.ColumnName, indexSetUtils.ColumnId, DataType.Boolean.DefaultProperties);
						context.AddAdditionalColumn(indexSetUtils.ColumnName, DataType.Boolean.DefaultProperties, ColumnOrigin.IndexSet);
					}

					Metadata metadata = inputBuilder.Build();

					// this loop will filter the number of columns in one group later as I
					// don't want to have the batchview creation get too huge as I noticed
					// that the expressioncursor.create was taking a long time too just
					// trying to parse everything.
					while (!done)
					{
						ProgressService.CurrentProgress?.CheckCancel();

						// This code will calculate a subset of the total number of coumns so that we
						// can process large data sets in chunks.
						var processingColumns = new DataColumn[Math.Min(colsPerProcessingGroup, (dataColumns.Length - dataColumnStartingCol))];
						Array.Copy(dataColumns, dataColumnStartingCol, processingColumns, 0, processingColumns.Length);

						dataColumnStartingCol += processingColumns.Length;

						// The view is built with at least one batch, even with zero predictor
						// columns. Done is set on the first pass in that case, so the noise column
						// can still be added.
						done = dataColumnStartingCol == dataColumns.Length;

						// Create expression columns with the desired values
						// binned and ranked.
						var selectExpressions = new List<string>();
						foreach (var column in processingColumns)
						{
							var name = DataCorrelationInsightTunables.UseColumnNames ? column.Name : column.Id.ToString();
							selectExpressions.Add(CreateRankedBinnedSelectForColumn(dataTable, column, binningMethod, numberOfBins, name));
							columnNames.Add(name);
						}

						// adding a "random noise" expression at the end just to see a value WAY below
						// any other chi squared value in the results. Should indicate how to know if
						// chi squared results are "good" or "bad".
						if (done && DataCorrelationInsightTunables.AddNoiseVariable)
						{
							// The noise column is appended after all real columns, so its name is
							// added last to columnNames to keep names aligned with the
							// concatenated columns.
							selectExpressions.Add(string.Format("Rank({0}(Rand(Integer(ToEpochSeconds(DateTimeNow()))),{1})) as [NBT_NOISE]", binningMethod, numberOfBins));
							columnNames.Add("NBT_NOISE");
						}

						// Create an in-memory temp view result
						var createViewResult = CxxCreateViewResult.Create(
								CreateViewExpressionParsed.Create(
										"CREATE VIEW [" + Guid.NewGuid() + "] as SELECT " +
										string.Join(",", selectExpressions) + " FROM " +
										dataTable.NameEscapedForExpression + " WHERE " +
										indexSetUtils.HighLevelQuery).
										CreateTypecheckedExpression(context, dataTable.Name),
								metadata,
								context.Session);

						// then add it to the session and to the list of result things
						results.Add(createViewResult);
					}


					// The batch views are joined column-wise into one result. The concatenation is
					// also added to results so the finally block removes it from the session.
					var concatenationResult = CxxCreateViewResult.Concatenate(context.Session, Guid.NewGuid().ToString(), results);
					results.Add(concatenationResult);

					// now build a cursor from the last results
					var builder = new DataRowCursorBuilder(concatenationResult, new ResultProperties(), context.PropertyRegistry, context.GlobalMethodRegistry, context.Session);
					var expressionCursors = concatenationResult.CreateColumns(context.Session,
							context.GlobalMethodRegistry).Select(builder.Create<int>).ToList();

					// Persist the result to an SBDF file
					using (var dataRowCursor = builder.Build())
					{
						WriteSbdfFile(tempFilePath, columnNames, expressionCursors, dataRowCursor);
					}
				}

				// Move the temp file to the target
				lock (fileLock)
				{
					File.Move(tempFilePath, path);
				}
			}
			finally
			{
				// Clean up the session
				results.ForEach(r =>
				{
					context.Session.ColumnManager.Tables.Remove(r.ViewId);
				});
			}

			return path;
		}

		/// <summary>
		/// Writes an SBDF source file for an InsightEngine data frame.
		/// </summary>
		private static void WriteSbdfFile(string fileName, List<string> columnNames, List<ExpressionCursor<int>> cursors, DataRowCursor2 rowCursor)
		{
			// Create table metadata
			var metadataBuilder = new StdfTableMetadataBuilder();
			foreach (var aliasInViewing in columnNames)
			{
				var metadata = new StdfColumnMetadata(aliasInViewing, StdfValueType.Int);
				metadataBuilder.AddColumn(metadata);
			}

			var tableMetadata = metadataBuilder.Build();

			// Write the metadata to the SBDF file first.
			using (var writer = new BinaryWriter(new FileStream(fileName, FileMode.Create)))
			{
				SbdfFileHeader.WriteCurrentVersion(writer);
				tableMetadata.Write(writer);

				using (var sbdfWriter = new SbdfTableWriter(writer, tableMetadata))
				{
					while (rowCursor.MoveNext())
					{
						foreach (var cursor in cursors)
						{

							// Values are written row-major across all cursors. Invalid values
							// become the SBDF integer invalid marker, so nulls survive into the
							// file.
							sbdfWriter.AddValue(cursor.IsCurrentValueValid ? cursor.CurrentValue : StdfValueType.Int.InvalidValue);
						}
					}
				}
			}
		}

		/// <summary>
		/// Check to see if the column is valid for targetting.
		/// </summary>
		/// <param name="column">The column to try to target with.</param>
		/// <returns>Whether or not the column is valid to use as a relationship target.</returns>
		private bool IsColumnValidForTarget(DataColumn column)
		{
			var columnMetaData = GetMetaData(column);

			if (columnMetaData == null ||
				(column.DataType.IsNumeric == false && ((double)columnMetaData.DistinctCount / columnMetaData.RowCount) >= DataCorrelationInsightTunables.TargetMaxDistinctPct) ||
				columnMetaData.DistinctCount == 1)
			{
				return false;
			}

			// Unlike the distinct-ratio check, the null-share limit applies to numeric targets as
			// well.
			if (((double)columnMetaData.NullCount / (double)columnMetaData.RowCount) >= DataCorrelationInsightTunables.TargetMaxNullPct)
			{
				return false;
			}

			return true;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Creates a <see cref="Column"/> based on an <see
		/// cref="InputParameter"/>. The function covers all input types.
		/// </summary>
		/// <param name="argument">The input argument to create a column
		/// from. In the column name it uses the <see
		/// cref="InputParameter.Name"/>.</param>
		/// <param name="filename">The name of the file.</param>
		/// <param name="argTypeStr">The type of the argument.</param>
		/// <returns>The generated <see cref="Column"/>.</returns>
		private static List PrepareInputArtifact(InputParameter argument, string filename, string argTypeStr)
		{
			// Create DataTable input argument
			var dataColumnsAttribute = new List(new SplusObject[]
			{
				CreateScalar("name", argument.Name),
				CreateScalar("type", argTypeStr),
				CreateScalar("isFile", true),
				CreateScalar("value", filename)
			});
			return dataColumnsAttribute;
		}

		/// <summary>
		/// Creates a scalar Vector with the specified name and value.
		/// </summary>
		/// <param name="name">The scalar name.</param>
		/// <param name="value">The scalar value.</param>
		/// <returns>The created Vector.</returns>
		private static Vector CreateScalar(string name, string value)
		{
			var item = new List<Item>();
			item.Add(new Item(value));
			return new Vector(name, Tibco.SplusServer.Api.Domain.DataType.character, null, item);
		}
		private static Vector CreateScalar(string name, bool value)
		{
			var item = new List<Item>();
			item.Add(new Item(value.ToString(CultureInfo.InvariantCulture)));
			return new Vector(name, Tibco.SplusServer.Api.Domain.DataType.logical, null, item);
		}

		/// <summary>
		/// Creates a List from the specified list. The type of the children does not have to be the same.
		/// </summary>
		/// <param name="list">The collection to create a List from.</param>
		/// <returns>The created list.</returns>
		private static List CreateList(IEnumerable<List> list)
		{
			var result = new List();
			foreach (var child in list)
			{
				result.Components.Add(new Component(child));
			}
			return result;
		}

		/// <summary>
		/// Creates a List from the specified list. The type of the children does not have to be the same.
		/// </summary>
		/// <param name="list">The collection to create a List from.</param>
		/// <param name="name">The name of the generated list.</param>
		/// <returns>The created list.</returns>
		private static List CreateList(IEnumerable<List> list, string name)
		{
			var result = CreateList(list);
			result.Name = name;
			return result;
		}

		/// <summary>
		/// Creates a <see cref="List"/> based on an <see
		/// cref="OutputParameter"/>.
		/// </summary>
		/// <param name="result">The output argument to create a column
		/// from. In the column name it uses the <see
		/// cref="OutputParameter.Name"/>.</param>
		/// <param name="fileName">The name of the file to create the Vector for.</param>
		/// <returns>The generated <see cref="List"/>.</returns>
		private static List PrepareOutputArtifact(OutputParameter result, string fileName)
		{
			return new List(new SplusObject[]
			{
				CreateScalar("name", result.Name),
				CreateScalar("isFile", true),
				CreateScalar("value", fileName)
			});
		}
		#endregion

		#region Member Variables

		/// <summary>
		/// Guards the artifact directory for file moves, clone copies and deletion.
		/// </summary>
		private readonly object fileLock = new object();

		/// <summary>
		/// A <see cref="Dictionary{TKey,TValue}"/> of <see cref="DataCorrelationInsightColumnMetaData"/> objects,
		/// each corresponding to the meta data about a <see cref="DataColumn"/>. This dictionary is used as an
		/// analysis result cache.
		/// </summary>
		private Dictionary<Guid, DataCorrelationInsightColumnMetaData> cache;

		/// <summary>
		/// An <see cref="IndexSet"/> used for view creation and analysis.
		/// </summary>
		private IndexSet randomSampleIndexSet;

		/// <summary>
		/// Counter for how many temporary file paths have been created.
		/// </summary>
		private static int runCount;
		#endregion
	}
}
