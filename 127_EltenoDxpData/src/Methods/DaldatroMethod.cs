/*
 * Exposes a family of column methods, one per result type, that run an inline DALDATRO script
 * through the data function machinery and return the script's first output column. The trust check
 * reads the script from the first parsed argument. The calculation reads a script value, a second
 * script string, a hash and a name from the first four argument columns, and treats every later
 * column as an input named input1, input2 and so on. Inputs are wrapped in row readers, bound to a
 * generated definition, run by the injected executor and read back row by row. Failures other than
 * cancellation fill the remaining rows with invalid items.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Methods;

namespace Elteno.Dxp.Data.Methods
{
	/// <summary>
	/// Column method that runs an inline DALDATRO script over its column arguments and returns the
	/// first output column as a column of T.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DaldatroMethod<T> : ColumnMethod<T>, IInsertExpression, IPublicMethod, IScriptBasedMethod
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DaldatroMethod<T>));

		/// <summary>
		/// Runs the data function invocation that CalculateColumnCore builds.
		/// </summary>
		private readonly IFunctionExecutor executor;
		/// <summary>
		/// Both registries are only handed to each per-input DataColumnDataRowReader.
		/// </summary>
		private readonly GlobalMethodRegistry globalMethodRegistry;
		private readonly IDataPropertyRegistry propertyRegistry;

		/// <summary>
		/// The declared argument types are one string followed by any number of arguments of any
		/// type; the name becomes "DALDATRO_" plus the result type name.
		/// </summary>
		public DaldatroMethod(DataType resultType, IFunctionExecutor executor, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry)
			: base(GenerateName(resultType), "Elteno", resultType, false, new ImmutableList<CalculationType>(DataType.String.CalculationType, DataType.Undefined.CalculationType, DataType.Undefined.MultipleArgumentsCalculationType))
		{
			this.executor = executor;
			this.globalMethodRegistry = globalMethodRegistry;
			this.propertyRegistry = propertyRegistry;
		}

		public override string Description
		{
			get
			{
				// Looks for a description specific to the result type first, e.g.
				// "DaldatroMethod_Real_Description", and falls back to the generic text when none is
				// found.
				string res = Properties.Resources.ResourceManager.GetString("DaldatroMethod_" + ResultType.Name + "_Description", System.Globalization.CultureInfo.CurrentUICulture);
				if (string.IsNullOrEmpty(res)) return Properties.Resources.DaldatroMethod_Description;
				return res;
			}
		}

		public override string Section
		{
			get { return Sections.StatisticalFunctions; }
		}

		/// <summary>
		/// Template inserted for the method, e.g. DALDATRO_Real("output &lt;- input1",) for a Real
		/// result type; it uses the same input and output parameter names that CalculateColumnCore
		/// declares.
		/// </summary>
		public string ExpressionString { get { return Localization.FormatInvariant("{0}(\"output <- input1\",)", Name); } }

		public int InsertionPoint { get { return -1; } }


		public override string DisplayName
		{
			get { return Properties.Resources.DaldatroMethod_DisplayName; }
		}

		internal override bool IsObsolete
		{
			// Only the LongInteger and SingleReal variants report themselves as obsolete.
			get { return ResultType == DataType.LongInteger || ResultType == DataType.SingleReal; }
		}

		internal override bool AlwaysCache
		{
			get { return true; }
		}

		internal override ILicensedFeature RequiredLicensedFeatureCore
		{
			get { return LicensedFeatures.RegisterDataFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		public string GetOperatorName()
		{
			return QueryOperatorName;
		}

		public ScriptTrustApproval GetTrustApproval()
		{
			return new ScriptTrustApproval(string.Empty, string.Empty, new ImmutableList<string>(Array.Empty<string>()));
		}

		public bool TryGetScript(out string script, out string scriptName)
		{
			script = null;
			scriptName = null;
			return false;
		}

		/// <summary>
		/// Returns true only when a session, its service provider, a ScriptTrustService and a first
		/// argument that is a string constant are all present, and the trust service then accepts a
		/// DefaultScriptTruster built from that script text. Any missing piece yields false. The
		/// library manager may be null and is passed on as is.
		/// </summary>
		public bool IsTrusted(ParsedFunctionCall functionCall)
		{
			var sessionOverrides = SessionOverrides.CurrentOverrides;
			if (sessionOverrides == null) return false;
			var serviceProvider = sessionOverrides.CommandHistory.ServiceProvider;
			if (serviceProvider == null) return false;

			InternalLibraryManager libraryManager = serviceProvider.GetService<InternalLibraryManager>();
			var scriptTrustService = serviceProvider.GetService<ScriptTrustService>();
			if (scriptTrustService == null) return false;

			if (functionCall.Arguments.Count == 0) return false;
			var fc = functionCall.Arguments[0].As<ParsedConstant<string>>();
			if (fc == null) return false;

			DefaultScriptTruster approval = new DefaultScriptTruster(fc.Value, "Inline DALDATRO script", ScriptTrustService.ScriptType.DALDATRO, string.Empty);
			return scriptTrustService.IsTrusted(approval, libraryManager);
		}

		protected override void CalculateColumnCore(ColumnBuilder<T> columnBuilder, int rowCount, IList<IDataColumn> arguments)
		{
			// With no rows there is nothing to fill, so the script is never run.
			if (rowCount == 0) return;

			string scriptName = string.Empty;
			// Counts the rows already written, so the catch block pads only what is left and the
			// builder ends with exactly rowCount items.
			int rowsAdded = 0;

			var notifications = AnalysisServices.GetServiceSafe<NotificationService>();

			try
			{
				// The first four columns carry the script value, a second script string, a hash
				// and a name, so at least one more column must be present as input. This also
				// guarantees that cxxInputs[0] exists below.
				if (arguments.Count <= 4)
				{
					Logger.DebugFormat("Incorrect number of arguments in DALDATRO call: {0}.", arguments.Count);
					ReturnInvalidColumn(columnBuilder, rowCount);
					return;
				}

				// The script and its metadata are taken from row 0 of each of the first four
				// columns only.
				var scriptValue = arguments[0].RowValues.GetValue_POOR_PERFORMANCE(0);
				if (scriptValue.IsNullValue)
				{
					Logger.Info("Null script sent to daldatro call.");
					ReturnInvalidColumn(columnBuilder, rowCount);
					return;
				}

				string script = arguments[1].RowValues.GetValue_POOR_PERFORMANCE(0).ValidValue as string;
				string hash = arguments[2].RowValues.GetValue_POOR_PERFORMANCE(0).ValidValue as string;
				scriptName = arguments[3].RowValues.GetValue_POOR_PERFORMANCE(0).ValidValue as string;
				// The name becomes the function's display name and is attached to error details in
				// the catch block.
				if (string.IsNullOrEmpty(scriptName)) scriptName = "DaldatroScriptInlinedInExpression";

				var scriptString = scriptValue.ValidValue as string;

				if (string.IsNullOrWhiteSpace(scriptString))
				{
					Logger.DebugFormat("Incorrect script in DALDATRO call: {0}.", scriptString ?? string.Empty);
					ReturnInvalidColumn(columnBuilder, rowCount);
					return;
				}

				// Checked first so the script text is not formatted into a message when debug
				// logging is off.
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("Executing DALDATRO script: {0}", scriptString);
				}

				List<CxxDataColumn> cxxInputs = new List<CxxDataColumn>();
				// Columns from index 4 on are the script inputs. Any input that has no low-level
				// column aborts the whole call with an invalid column.
				for (int i = 4; i < arguments.Count; i++)
				{
					var cxxDataColumn = DataColumn.GetImplementationColumn(arguments[i]);
					if (cxxDataColumn == null)
					{
						Logger.Warn("Invalid low level column in DALDATRO call.");
						ReturnInvalidColumn(columnBuilder, rowCount);
						return;
					}
					cxxInputs.Add(cxxDataColumn);
				}

				// The first input's session is used for every input reader.
				var cxxSession = cxxInputs[0].CxxSession;

				// Disposes every input reader after the invocation block has finished.
				using (var disposables = new DisposableCollection())
				{
					var definitionBuilder = new DataFunctionDefinitionBuilder("InternalDaldatroCall", DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor);
					definitionBuilder.CreatedProgrammatically = false;
					definitionBuilder.Settings["script"] = scriptString;
					definitionBuilder.Settings["forcelocalengine"] = "true";
					definitionBuilder.DisplayName = scriptName;

					List<DataRowReader> dataRowReaders = new List<DataRowReader>();

					// Each input column gets its own single-column reader and a column parameter
					// named input1, input2, and so on in argument order. Each parameter accepts
					// any of the twelve listed data types.
					int inputIndex = 1;
					foreach (var cxxInput in cxxInputs)
					{
						var list = new List<CxxDataColumn>();
						list.Add(cxxInput);
						var dataRowReader = new DataColumnDataRowReader(list, globalMethodRegistry, propertyRegistry, cxxSession, list[0].TableId, false);
						disposables.Add(dataRowReader);
						dataRowReaders.Add(dataRowReader);

						var execInputBuilder = new InputParameterBuilder("input" + inputIndex.ToString(System.Globalization.CultureInfo.InvariantCulture), ParameterType.Column);
						execInputBuilder.AddAllowedDataType(DataType.Integer);
						execInputBuilder.AddAllowedDataType(DataType.LongInteger);
						execInputBuilder.AddAllowedDataType(DataType.Real);
						execInputBuilder.AddAllowedDataType(DataType.SingleReal);
						execInputBuilder.AddAllowedDataType(DataType.String);
						execInputBuilder.AddAllowedDataType(DataType.Time);
						execInputBuilder.AddAllowedDataType(DataType.DateTime);
						execInputBuilder.AddAllowedDataType(DataType.Date);
						execInputBuilder.AddAllowedDataType(DataType.Binary);
						execInputBuilder.AddAllowedDataType(DataType.Boolean);
						execInputBuilder.AddAllowedDataType(DataType.Currency);
						execInputBuilder.AddAllowedDataType(DataType.TimeSpan);
						definitionBuilder.InputParameters.Add(execInputBuilder.Build());
						inputIndex++;
					}

					// A single table output named output is declared, and only its first column is
					// used for the result.
					var execOutputBuilder = new OutputParameterBuilder("output", ParameterType.Table);
					definitionBuilder.OutputParameters.Add(execOutputBuilder.Build());

					var importContext = new ImportContext(AnalysisServices.CurrentServiceProvider);

					// The approval is derived from the script text, the second script string and
					// the hash.
					definitionBuilder.TrustApproval = ScriptTrustApproval.CreateApprovedFromHashInput(scriptString, script, hash);

					var invokeBuilder = new DataFunctionInvocationBuilder(definitionBuilder.Build(), importContext);

					// The counter restarts at 1 so each reader is bound to the same name its
					// parameter was declared with.
					inputIndex = 1;
					foreach (var dataRowReader in dataRowReaders)
					{
						invokeBuilder.AddInput("input" + inputIndex.ToString(System.Globalization.CultureInfo.InvariantCulture), dataRowReader);
						inputIndex++;
					}

					using (var functionInvocation = invokeBuilder.Build())
					{
						// Prompts are not supported: the first prompt reports an error and fills
						// the whole column with invalid items.
						var prompts = executor.ExecuteFunction(functionInvocation);
						foreach (var _ in prompts)
						{
							if (notifications != null)
							{
								notifications.AddErrorNotificationThreadLocalIfPossible("DALDATRO script tried to prompt which is not supported.", null, null);
							}
							ReturnInvalidColumn(columnBuilder, rowCount);
							return;
						}

						functionInvocation.MarkAllOutputsForDispose();


						// Get the output and fill in the data from it.
						DataRowReader output;
						// A missing output, or an output with no columns, is reported as a warning
						// rather than an error and yields an all-invalid column.
						if (!functionInvocation.TryGetOutput("output", out output))
						{
							if (notifications != null)
							{
								notifications.AddWarningNotificationThreadLocalIfPossible("DALDATRO script did not return any outputs.", null, null);
							}
							ReturnInvalidColumn(columnBuilder, rowCount);
							return;
						}

						if (output.Columns.Count == 0)
						{
							if (notifications != null)
							{
								notifications.AddWarningNotificationThreadLocalIfPossible("DALDATRO script returned zero columns.", null, null);
							}
							ReturnInvalidColumn(columnBuilder, rowCount);
							return;
						}



						DataType actualType = output.Columns[0].DataType;

						DataValueCursor<T> valueCursor;

						// An exact type match reads the cursor directly. A type that widens to
						// ResultType without loss of range, per CastsWithoutLossOfRange, is
						// wrapped in a conversion cursor. Any other type is rejected with a
						// warning that names both types.
						if (actualType == ResultType)
						{
							valueCursor = output.Columns[0].Cursor as DataValueCursor<T>;
						}
						else if (actualType.CastsWithoutLossOfRange.Contains(ResultType))
						{
							valueCursor = DataValueCursor.CreateConversionCursor(ResultType, output.Columns[0].Cursor) as DataValueCursor<T>;
						}
						else
						{
							if (notifications != null)
							{
								notifications.AddWarningNotificationThreadLocalIfPossible(Localization.FormatInvariant("DALDATRO script {0} did not return the expected type {1} instead returned {2}.", scriptString, ResultType, actualType), null, null);
							}
							ReturnInvalidColumn(columnBuilder, rowCount);
							return;
						}

						// The as-casts above give null when the cursor is not a
						// DataValueCursor<T>.
						if (valueCursor == null)
						{
							Logger.Error("Incorrect cursor type.");
							ReturnInvalidColumn(columnBuilder, rowCount);
							return;
						}

						// MoveNext is no longer called once it returns false, and every later row
						// becomes invalid. For example, rowCount 5 with 3 output rows gives 3
						// values (invalid where the cursor value is invalid) followed by 2 invalid
						// items. Output rows beyond rowCount are never read.
						bool movedNext = true;
						for (int i = 0; i < rowCount; i++)
						{
							if (movedNext)
							{
								movedNext = output.MoveNext();
							}
							if (!movedNext)
							{
								columnBuilder.AddInvalidItem();
							}
							else if (valueCursor.IsCurrentValueValid)
							{
								columnBuilder.AddItem(valueCursor.CurrentValue);
							}
							else
							{
								columnBuilder.AddInvalidItem();
							}
							rowsAdded++;
						}
					}
				}
			}
			catch (CanceledException)
			{
				// Cancellation propagates unchanged instead of becoming an invalid column.
				throw;
			}
			catch (Exception ex)
			{
				DataFunctionExecutionError data;
				// When the exception carries data function error details, they are added to the
				// current partial load report and tagged with the script name.
				if (ExceptionHelper.TryGetContextualData(ex, out data))
				{
					PartialDataLoadReport.ReportErrorToCurrentReport(data.Details);
					data.SetExpressionFunction(scriptName);
				}

				notifications?.AddErrorNotificationThreadLocalIfPossible(Properties.Resources.CouldNotExecuteDaldatroMethodCall, ex);
				// Pads only the rows not yet written: an exception after 2 of 5 rows adds 3
				// invalid items.
				ReturnInvalidColumn(columnBuilder, rowCount - rowsAdded);
			}
		}

		private static void ReturnInvalidColumn(ColumnBuilder<T> columnBuilder, int rowCount)
		{
			// A count of zero or less adds nothing.
			for (int i = 0; i < rowCount; i++)
			{
				columnBuilder.AddInvalidItem();
			}
		}

		private static string GenerateName(DataType resultType)
		{
			string methodName = "DALDATRO_" + resultType.Name;
			return methodName;
		}
	}
}
