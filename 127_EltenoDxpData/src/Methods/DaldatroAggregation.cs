/*
 * Implements a typed aggregation method whose first argument is a DALDATRO script string. The
 * query engine reaches Worker through the worker that TryCreateCxxWorker supplies, not through a
 * group accumulator. Worker reads the script, approval stamps, script name, input columns and
 * group column from fixed positions of the temporary table. It builds an internal data function
 * definition and invocation from them and runs it through the injected executor. The script's
 * "output" column is converted to the result type if needed and written as one value per group;
 * when the script cannot run or its output is unusable, null values are written instead.
 * GroupDataRowReader supplies group numbers to the script, and IsTrusted judges an inline script
 * constant in a parsed call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Import;
using ImmutableCollections = Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.Methods
{
	/// <summary>
	/// Aggregation that executes a DALDATRO script translated from an expression.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DaldatroAggregation<T> : InternalAggregationMethod, IInsertExpression, IPublicMethod, IScriptBasedMethod
	{
		/// <summary>
		/// Runs the built DALDATRO function invocation inside Worker; any prompt it yields ends the
		/// aggregation with null results.
		/// </summary>
		private readonly IFunctionExecutor executor;
		/// <summary>
		/// Passed to every row reader and column wrapper that Worker creates over the temporary
		/// table.
		/// </summary>
		private readonly GlobalMethodRegistry globalMethodRegistry;
		private readonly IDataPropertyRegistry propertyRegistry;
		private static readonly ILog Logger = LogManager.GetLogger(typeof (DaldatroAggregation<T>));

		/// <summary>
		/// Initialize a new instance of the <see cref="DaldatroAggregation{T}"/> class.
		/// </summary>
		/// <param name="resultType">The resulting <see cref="DataType"/> of the aggregation method.</param>
		/// <param name="executor">An <see cref="IFunctionExecutor"/> for DALDATRO script functions.</param>
		/// <param name="globalMethodRegistry">The <see cref="GlobalMethodRegistry"/> to use as part of the created <see cref="DataFunctionInvocation"/>.</param>
		/// <param name="propertyRegistry">The <see cref="IDataPropertyRegistry"/> to use as part of the created <see cref="DataFunctionInvocation"/>.</param>

		public DaldatroAggregation(
			DataType resultType,
			IFunctionExecutor executor,
			GlobalMethodRegistry globalMethodRegistry,
			IDataPropertyRegistry propertyRegistry)
			: base(
				GenerateName(resultType),
				resultType,
				LicensedFeatures.RegisterDataFunctions,
				ArgTypes)
		{
			// The base call names the method from its result type, so a result type named Real
			// gives DALDATROAggregation_Real, and ties availability to the data functions license
			// feature.
			this.executor = executor;
			this.globalMethodRegistry = globalMethodRegistry;
			this.propertyRegistry = propertyRegistry;
		}

		/// <summary>
		/// Returns the description for the method.
		/// </summary>
		public string Description
		{
			get
			{
				// Looks for a resource specific to the result type, such as
				// DaldatroAggregation_Real_Description, and falls back to the generic description
				// when that key is absent or empty.
				string description =
					Properties.Resources.ResourceManager.GetString(
						"DaldatroAggregation_" + ResultType.Name + "_Description",
						System.Globalization.CultureInfo.CurrentUICulture);
				if (string.IsNullOrEmpty(description))
				{
					return Properties.Resources.DaldatroAggregation_Description;
				}
				return description;
			}
		}

		/// <summary>
		/// Returns the display name for the method.
		/// </summary>
		public string DisplayName
		{
			get { return Properties.Resources.DaldatroAggregation_DisplayName; }
		}

		/// <summary>
		/// Gets the expression string that is suitable for inserting into an expression.
		/// </summary>
		public string ExpressionString
		{
			// Formats a ready-to-edit call with a sample script and an empty trailing argument,
			// for example DALDATROAggregation_Real("output <- input1[1]",).
			get { return "{0}(\"output <- input1[1]\",)".FormatInvariant(this.Name); }
		}

		/// <summary>
		/// Gets the insertion point.
		/// </summary>
		public int InsertionPoint
		{
			get { return -1; }
		}

		/// <summary>
		/// The operator name used by the query layer is the same generated name, so it varies with
		/// the result type.
		/// </summary>
		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		/// <summary>
		/// Results are always cached, which keeps the script from being run again for the same
		/// query.
		/// </summary>
		internal override bool AlwaysCache
		{
			get { return true; }
		}

		/// <summary>
		/// Argument signature: a string script, one argument of any type, then any number of
		/// further arguments of any type. A new list is built on each read.
		/// </summary>
		private static ImmutableCollections.ImmutableList<CalculationType> ArgTypes
		{
			get
			{
				return new ImmutableCollections.ImmutableList<CalculationType>(
					DataType.String.CalculationType, DataType.Undefined.CalculationType,
					DataType.Undefined.MultipleArgumentsCalculationType);
			}
		}

		/// <summary>
		/// Gets the name of the operator.
		/// </summary>
		public string GetOperatorName()
		{
			// Returns the generated per-result-type name through QueryOperatorName.
			return QueryOperatorName;
		}

		/// <summary>
		/// Get the <see cref="ScriptTrustApproval"/> belonging to the <see cref="ApprovedScriptTrustService"/> approval
		/// </summary>
		public ScriptTrustApproval GetTrustApproval()
		{
			// The approval carries only empty strings and an empty list; the real approval for
			// execution is built inside Worker from the stamps in the temporary table.
			return new ScriptTrustApproval(string.Empty, string.Empty, new ImmutableCollections.ImmutableList<string>(Array.Empty<string>()));
		}

		/// <summary>
		/// Tries to get the script used by the script method.
		/// </summary>
		/// <param name="script">Null if no associated script.</param>
		/// <param name="scriptName">Null if no associated script.</param>
		/// <returns>True if the script could be requested; otherwise false.</returns>
		public bool TryGetScript(out string script, out string scriptName)
		{
			// No script is attached to the method itself; the script arrives as data in each call,
			// so both outputs are null and the result is always false.
			script = null;
			scriptName = null;
			return false;
		}

		/// <summary>
		/// Creates an aggregation supporting grouped computation by calls to Accumulate and Transform
		/// for groups of values as defined by Partitions.
		/// </summary>
		/// <param name="arguments">The arguments.</param>
		/// <returns>
		/// The created aggregation.
		/// </returns>
		public override IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			// Unreachable in normal use because TryCreateCxxWorker always succeeds and supplies
			// Worker instead.
			throw ExceptionHelper.InvalidOperation("Should never be called since it supplies a custom worker function");
		}

		internal override bool TryCreateCxxWorker(out CxxIterativeAggregationOpWorker worker)
		{
			// Hands the engine this instance's Worker as the per-query function and reports
			// success unconditionally.
			worker = new CxxIterativeAggregationOpWorker(Worker);
			return true;
		}

		private static string GenerateName(DataType resultType)
		{
			return "DALDATROAggregation_" + resultType.Name;
		}

		/// <summary>
		/// Expects the temporary table to hold the script in column 0, the approval stamp in 1, the
		/// joined additional stamps in 2, and the script name in 3. User inputs follow from column
		/// 4, and the group column is last. It must write exactly groupCount values and then mark
		/// end of stream on every non-cancelled path.
		/// </summary>
		private CxxQueryOperatorStatus Worker(CxxSession session, ulong groupCount, CxxTable tempTable,
			CxxReader[] dependencies, CxxWriter writer, IList<PropertiesWorker> propertyGetters)
		{
			var notificationService = AnalysisServices.GetServiceSafe<NotificationService>();
			// Declared outside the try so that the catch block can tag a reported error with
			// whatever name was read before the failure.
			var scriptName = string.Empty;
			try
			{
				// With zero groups nothing is read or executed and the writer is only closed.
				if (groupCount > 0)
				{
					//Create output column
					//Create wrapper columns for input columns
					//Create DALDATRO function
					//Create arguments for DALDATRO function
					//Call DALDATRO function
					var scriptColumn = CreateColumnWrapper(session, tempTable[0], tempTable.Id,
						propertyGetters[0], "script");

					//empty scriptColumn used for aggregation function callee levels
					if (scriptColumn.RowCount == 0)
					{
						// An empty script column is expected only with a single group; with any
						// other count it is logged as an error, but null output is still produced
						// for every group.
						if (groupCount != 1)
						{
							Logger.ErrorFormat("No rows for a grouping query with {0} groups", groupCount);
						}
						return GenerateInvalidColumn(groupCount, writer);
					}
					// Only the first row of the script column is read, so all groups share one
					// script.
					var value = scriptColumn.RowValues.GetValue_POOR_PERFORMANCE(0);
					
					//null or error
					if (value.IsNullValue)
					{
						Logger.Info("Null script sent to daldatro call.");
						return GenerateInvalidColumn(groupCount, writer);
					}
					// A non-string value becomes null here and is rejected by the whitespace check
					// below along with empty scripts.
					string script = value.ValidValue as string;
					//empty string or error
					if (string.IsNullOrWhiteSpace(script))
					{
						Logger.DebugFormat("Incorrect script in DALDATRO call: {0}.", script ?? string.Empty);
						return GenerateInvalidColumn(groupCount, writer);
					}
					var groupingColumn = CreateColumnWrapper(session, tempTable[tempTable.Count - 1], tempTable.Id,
						propertyGetters[((int) tempTable.Count - 1)], "group");
					var columns = new List<CxxDataColumn>();
					// Maps table columns 4 through Count-2 to input1, input2 and so on. For
					// example, with Count 7, j runs 1 and 2, wrapping columns 4 and 5, while
					// column 6 is the group column.
					for (ulong j = 1; j < tempTable.Count - 4; j++)
					{
						var colname = "input" + j;
						columns.Add(CreateColumnWrapper(session, tempTable[j + 3], tempTable.Id,
							propertyGetters[((int) j + 3)], colname));
					}
					// Owns the readers created below; they are disposed when this block ends,
					// after the inner invocation has been disposed.
					using (var disposer = new DisposableCollection())
					{
						var builder = new DataFunctionDefinitionBuilder("InternalDaldatroCall",
							DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor)
						{
							CreatedProgrammatically = false
						};
						builder.Settings["script"] = script;
						// Forces local execution of the script and marks it as an aggregation
						// script through the settings the executor reads.
						builder.Settings["forcelocalengine"] = "true";
						builder.Settings["analyticType"] = "aggregationScript";
						//Add _resultType as a DALDATRO input parameter.
						var resultColumn = new InputParameterBuilder("_resultType", ParameterType.Value);
						resultColumn.AddAllowedDataType(DataType.String);
						builder.InputParameters.Add(resultColumn.Build());

						//Add _groupCount as a DALDATRO input parameter with value being the groupCount.
						var groupCountInputParameter = new InputParameterBuilder("_groupCount", ParameterType.Value);
						groupCountInputParameter.AddAllowedDataType(DataType.Integer);
						builder.InputParameters.Add(groupCountInputParameter.Build());

						//Add _group as a DALDATRO input parameter with the values in the wrapper columns.
						var groupInputParameter = new InputParameterBuilder("_group", ParameterType.Column);

						groupInputParameter.AddAllowedDataType(DataType.Integer);
						builder.InputParameters.Add(groupInputParameter.Build());
						var readerList = new List<DataRowReader>();
						foreach (var column in columns)
						{
							// Each input column gets its own single-column reader, which is both
							// registered for disposal and kept for adding as an invocation input
							// later.
							var eltenoColumn = new DataColumnDataRowReader(new[] { column },
								globalMethodRegistry, propertyRegistry, session, column.TableId);
							disposer.Add(eltenoColumn);
							readerList.Add(eltenoColumn);
							//Add wrapper columns as DALDATRO input parameters.
							var columnInputParameter = new InputParameterBuilder(
								column.Properties.Name, ParameterType.Column);
							// Each parameter accepts only the wrapped column's own data type.
							columnInputParameter.AddAllowedDataType(column.DataType);
							builder.InputParameters.Add(columnInputParameter.Build());
						}
						//Add output column as a DALDATRO output parameter.			
						var outputParameter = new OutputParameterBuilder(
							"output", ParameterType.Column);
						builder.OutputParameters.Add(outputParameter.Build());

						//Build, add inputs and execute function.
						var cliContext = new ImportContext(
							AnalysisServices.CurrentServiceProvider);

						// The stamp columns, like the script, are read from their first row only;
						// a non-string value becomes null.
						var approvalStamp = CreateColumnWrapper(session, tempTable[1], tempTable.Id,
							propertyGetters[1], "approvalStamp").RowValues.GetValue_POOR_PERFORMANCE(0)
							.ValidValue as string;
						var additionalStamps = CreateColumnWrapper(session, tempTable[2], tempTable.Id,
							propertyGetters[2], "additionalApprovalStampsJoined").RowValues.GetValue_POOR_PERFORMANCE(0)
							.ValidValue as string;
						scriptName = CreateColumnWrapper(session, tempTable[3], tempTable.Id,
							propertyGetters[3], "scriptName").RowValues.GetValue_POOR_PERFORMANCE(0).ValidValue as string;

						// Falls back to a fixed display name when no script name was provided.
						if (string.IsNullOrEmpty(scriptName))
						{
							scriptName = "DaldatroScriptInlinedInExpression";
						}

						builder.DisplayName = scriptName;

						// The approval is computed from the script text together with both stamps,
						// so a change to any of them yields a different approval.
						builder.TrustApproval = ScriptTrustApproval.CreateApprovedFromHashInput(
							script, approvalStamp, additionalStamps);

						var invocationBuilder = new DataFunctionInvocationBuilder(builder.Build(), cliContext);

						// Passes the result type's name as a string value, so the script can tell
						// which type it is expected to produce.
						var resultReader = new ValueDataRowReader<string>(DataType.String, this.ResultType.Name, ColumnOrigin.Temporary);
						disposer.Add(resultReader);

						invocationBuilder.AddInput("_resultType", resultReader);

						// Supplies the group count as an integer value; its original value is used
						// here before the write loop below counts it down.
						var groupCountReader = new ValueDataRowReader<int>(DataType.Integer, (int)groupCount, ColumnOrigin.Temporary);
						disposer.Add(groupCountReader);

						invocationBuilder.AddInput("_groupCount", groupCountReader);

						var groupReader = new GroupDataRowReader(groupingColumn, globalMethodRegistry, propertyRegistry, session);
						disposer.Add(groupReader);

						invocationBuilder.AddInput("_group", groupReader);
						foreach (var column in readerList)
						{
							// Each reader is added under its first column's name, which has to
							// match the input parameter name registered for that column earlier.
							invocationBuilder.AddInput(column.Columns[0].Name, column);
						}
						using (var invocation = invocationBuilder.Build())
						{
							// The executor's sequence yields prompts; the first one ends
							// execution, because prompting is not supported inside a query.
							foreach (var prompt in executor.ExecuteFunction(invocation))
							{
								Logger.Debug("DALDATRO script tried to prompt which is not supported.");
								if (notificationService != null)
									notificationService.AddErrorNotificationThreadLocalIfPossible(
										"DALDATRO script tried to prompt which is not supported.", null);
								return GenerateInvalidColumn(groupCount, writer);
							}
							invocation.MarkAllOutputsForDispose();
							DataRowReader outputreader;
							// The script must assign a column named "output"; without it every
							// group gets null.
							if (!invocation.TryGetOutput("output", out outputreader))
							{
								Logger.Debug("DALDATRO script did not return any outputs.");
								if (notificationService != null)
									notificationService.AddWarningNotificationThreadLocalIfPossible(
										"DALDATRO script did not return any outputs.", null);
								return GenerateInvalidColumn(groupCount, writer);
							}
							if (outputreader.Columns.Count == 0)
							{
								Logger.Debug("DALDATRO script returned zero columns.");
								if (notificationService != null)
									notificationService.AddWarningNotificationThreadLocalIfPossible(
										"DALDATRO script returned zero columns.", null);
								return GenerateInvalidColumn(groupCount, writer);
							}

							DataValueCursor<T> outputcursor = null;
							var foundType = outputreader.Columns[0].DataType;
							// An exact type match uses the cursor directly; a type that casts to
							// the result type without loss of range is wrapped in a conversion
							// cursor; any other type is rejected.
							if (foundType == ResultType)
								outputcursor = outputreader.Columns[0].Cursor as DataValueCursor<T>;
							else if (foundType.CastsWithoutLossOfRange.Contains(ResultType))
								outputcursor = DataValueCursor.CreateConversionCursor(ResultType, outputreader.Columns[0].Cursor) as
									DataValueCursor<T>;
							else
							{
								Logger.DebugFormat("DALDATRO script {0} did not return the expected type {1} instead returned {2}.", script, ResultType.Name,
									foundType.Name);
								if (notificationService != null)
									notificationService.AddWarningNotificationThreadLocalIfPossible(
										"DALDATRO script {0} did not return the expected type {1} instead returned {2}.".FormatInvariant(script, ResultType, foundType), null);

								return GenerateInvalidColumn(groupCount, writer);
							}
							// The cast to the generic cursor type yields null when the cursor's
							// value type differs from T, which is caught here instead of failing
							// later.
							if (outputcursor == null)
							{
								Logger.Error("Incorrect cursor type.");
								return GenerateInvalidColumn(groupCount, writer);
							}
							using (var iter = EnumerateValues(outputreader, outputcursor).GetEnumerator())
							{
								while (groupCount > 0)
								{
									// Writes in blocks no larger than the writer's free space. A
									// block shorter than requested means the script ran out of
									// rows. For example, with 5 groups and 3 output rows, 3 values
									// are written and the loop stops with 2 groups left; rows
									// beyond the group count are never read.
									var writeCount = Math.Min(groupCount, writer.Available);
									var written = CxxWriterUtilities.WriteBlock(writer, 0, writeCount, iter);
									writer.Advance(written);
									groupCount -= written;
									if (written < writeCount)
										break;
								}
							}
							if (groupCount > 0)
							{
								// Fills the groups the script did not cover with nulls and closes
								// the stream.
								return GenerateInvalidColumn(groupCount, writer);
							}
						}
					}
				}
				writer.SetEndOfStream();
				return CxxQueryOperatorStatus.Ok;
			}
			catch (CanceledException)
			{
				// Cancellation is reported as its own status without writing placeholder values.
				return CxxQueryOperatorStatus.Cancelled;
			}
			catch (Exception ex)
			{
				DataFunctionExecutionError error;
				// Errors carrying data function details are added to the current partial load
				// report and labelled with the script name read so far.
				if (ExceptionHelper.TryGetContextualData(ex, out error))
				{
					PartialDataLoadReport.ReportErrorToCurrentReport(error.Details);
					error.SetExpressionFunction(scriptName);
				}
				if (notificationService != null)
					notificationService.AddErrorNotificationThreadLocalIfPossible(Properties.Resources.CouldNotExecuteDaldatroMethodCall, ex);
				// Writes nulls for the groups still outstanding at the time of failure, which can
				// be fewer than the original count if writing had already begun.
				return GenerateInvalidColumn(groupCount, writer);
			}
		}

		private static IEnumerable<DataValue> EnumerateValues(DataRowReader reader, DataValueCursor<T> cursor)
		{
			// Yields the cursor's current value after each advance, so the cursor must be bound to
			// this reader's first output column.
			while (reader.MoveNext())
			{
				yield return cursor.CurrentDataValue;
			}
		}

		private static IEnumerable<DataValue> EnumerateInvalidValues(ulong count)
		{
			// One null value instance is reused for every yielded position.
			DataValue<T> dv = DataValue.Create<T>();
			dv.SetNullValue();
			for (ulong i = 0; i < count; i++)
			{
				yield return dv;
			}
		}

		/// <summary>
		/// Writes count null values in blocks sized to the writer's free space, then ends the
		/// stream. This keeps the output length equal to the group count even on failure, and it
		/// reports Ok rather than an error status.
		/// </summary>
		private static CxxQueryOperatorStatus GenerateInvalidColumn(ulong count, CxxWriter writer)
		{
			using (var iter = EnumerateInvalidValues(count).GetEnumerator())
			{
				while (count > 0)
				{
					var writeCount = Math.Min(count, writer.Available);
					var written = CxxWriterUtilities.WriteBlock(writer, 0, writeCount, iter);
					writer.Advance(written);
					count -= written;
				}
			}
			writer.SetEndOfStream();
			return CxxQueryOperatorStatus.Ok;
		}

		private CxxDataColumn CreateColumnWrapper(CxxSession session, CxxColumnId columnId,
			CxxTableId tableId, PropertiesWorker worker, string name)
		{
			// Resolves the column properties through the worker delegate and wraps the engine
			// column as a temporary column under the given name.
			return CxxDataColumn.Create(session, globalMethodRegistry, worker().Get<IDataPropertiesAccessor>(), columnId,
				tableId, name, ColumnOrigin.Temporary);
		}

		/// <summary>
		/// Exposes the group column to the script as a single integer column named "group", with
		/// each group number increased by one.
		/// </summary>
		private class GroupDataRowReader : DataRowReader
		{
			/// <summary>
			/// Mutable cursor that MoveNextCore rewrites for every row; it backs the only column
			/// this reader reports.
			/// </summary>
			private readonly MutableValueCursor<int> cursor;
			private readonly DataRowReaderColumn column;
			private DataColumnDataRowReader reader;

			public GroupDataRowReader(
				CxxDataColumn groupColumn,
				GlobalMethodRegistry globalMethodRegistry,
				IDataPropertyRegistry propertyRegistry,
				CxxSession session)
			{
				cursor = new MutableValueCursor<int>(DataType.Integer);
				column = new DataRowReaderColumn("group", DataType.Integer, new DataColumnProperties(), cursor, groupColumn.ColumnOrigin);
				// The underlying reader over the engine column is owned here and released in
				// Dispose.
				reader = new DataColumnDataRowReader(new[] { groupColumn }, globalMethodRegistry, propertyRegistry, session, groupColumn.TableId);
			}

			protected override void Dispose(bool disposing)
			{
				// The inner reader is disposed only on explicit disposal and then cleared, so a
				// second Dispose does nothing more.
				base.Dispose(disposing);
				if (disposing)
				{
					if (reader != null)
						reader.Dispose();
					reader = null;
				}
			}

			protected override IEnumerable<DataRowReaderColumn> GetColumnsCore()
			{
				return new[] { column };
			}

			protected override ResultProperties GetResultPropertiesCore()
			{
				// Result properties come from the wrapped reader, since this reader only reshapes
				// the values.
				return reader.ResultProperties;
			}

			protected override bool MoveNextCore()
			{
				if (reader.MoveNext())
				{
					// Assumes the group column holds integers; the cast fails for any other value
					// type.
					DataValue<int> temp = (DataValue<int>)reader.Columns[0].Cursor.CurrentDataValue;
					if (temp.HasValidValue)
					{
						// Shifts each group number up by one, so group 0 is passed to the script
						// as 1; null group values stay null.
						cursor.MutableDataValue.ValidValue = temp.ValidValue + 1;
					}
					else
					{
						cursor.MutableDataValue.SetNullValue();
					}
					return true;
				}
				return false;
			}

			protected override void ResetCore()
			{
				// Resetting rewinds the underlying reader; the cursor keeps its last value until
				// the next MoveNext.
				reader.Reset();
			}
		}
		/// <summary>
		/// Trust is decided only for a first argument that is a string literal; without session
		/// overrides, a command history service provider, a trust service or such a literal, the
		/// call is reported as untrusted.
		/// </summary>
		public bool IsTrusted(ParsedFunctionCall functionCall)
		{
			var overrides = SessionOverrides.CurrentOverrides;
			if (overrides == null)
				return false;

			var sp = overrides.CommandHistory.ServiceProvider;
			if (sp == null)
				return false;

			var m = sp.GetService<InternalLibraryManager>();
			var trustservice = sp.GetService<ScriptTrustService>();
			if (trustservice == null)
				return false;

			if (functionCall.Arguments.Count == 0)
				return false;

			var constant = functionCall.Arguments[0].As<ParsedConstant<string>>();
			if (constant == null)
				return false;

			// Wraps the literal script text with a fixed label and the DALDATRO script type, then
			// asks the trust service, passing the library manager found in the same service
			// provider.
			var script = new DefaultScriptTruster(constant.Value, "Inline DALDATRO script", ScriptTrustService.ScriptType.DALDATRO,
				string.Empty);

			return trustservice.IsTrusted(script, m);
		}
	}
}
