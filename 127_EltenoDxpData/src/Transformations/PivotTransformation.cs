using log4net;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Elteno.Dxp.Data.Transformations {
	/// <summary>
	/// Pivoting moves categorical columns out of rows into columns.
	/// </summary>
	/// <remarks>
	/// Pivoting consists of performing horizontal concatenation of columns, where each categorical column acts as a "bin".
	/// The data within the output columns can be aggregated with a variety of aggregation functions.
	/// Note that there are two ways to aggregate data with pivot: with <see cref="ValueColumns">value</see> columns, and with <see cref="TransferColumns">transfer</see>
	/// columns. The difference being in the shape of column names that are produced by default. See <see cref="ResultNamingExpression"/> and <see cref="TransferNamingExpression"/>
	/// for more details.
	/// </remarks>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("2.1.0")]
	public sealed class PivotTransformation : DataTransformation {
		/// <summary>
		/// Property keys below are built from this prefix at type initialization, so changing it
		/// renames every key that uses it.
		/// </summary>
		internal static string PropertyPrefix = "Pivot";

		internal static string ColumnCategoryProperty = PropertyPrefix + ".ColumnCategory";
		internal static string SourceColumnTypesProperty = PropertyPrefix + ".SourceColumnTypes";
		internal static string SourceColumnNamesProperty = PropertyPrefix + ".SourceColumnNames";
		internal static string SourceColumnExternalIdsProperty = PropertyPrefix + ".SourceColumnExternalId";
		internal static string CategorySourceColumnTypesProperty = PropertyPrefix + ".CategorySourceColumnTypes";
		internal static string CategorySourceColumnNamesProperty = PropertyPrefix + ".CategorySourceColumnNames";
		internal static string CategorySourceColumnExternalIdsProperty = PropertyPrefix + ".CategorySourceColumnExternalId";
		internal static string CategoryValueProperty = PropertyPrefix + ".CategoryValues";
		internal static string ColumnNamingExpressionProperty = PropertyPrefix + ".ColumnNamingExpression";
		internal static string AggregationMethodProperty = PropertyPrefix + ".AggregationMethod";
		internal static string ConfiguredPosition = PropertyPrefix + ".ConfiguredPosition";

		private static readonly ILog Logger = LogManager.GetLogger(typeof(PivotTransformation));

		/// <summary>
		/// Not readonly and may be null: null means all non-categorical source columns are used,
		/// and the null survives serialization and the history entry.
		/// </summary>
		private List<DataColumnSignature> identityColumns;
		private readonly List<DataColumnSignature> categoryColumns;
		private readonly List<ColumnAggregation> valueColumns;
		private readonly List<ColumnAggregation> transferColumns;
		private readonly List<SortRule> sortRules;
		private string resultNamingExpression = Resources.PivotResultNamingExpression;
		/// <summary>
		/// Default transfer naming puts the aggregation method outside the parenthesised transfer
		/// name.
		/// </summary>
		private string transferNamingExpression = "%A(%T)";
		private string categorySeparator = ".";

		/// <summary>
		/// Initializes a new instance of the <see cref="PivotTransformation"/> class.
		/// </summary>
		[ApiVersion("2.1.0")]
		public PivotTransformation() {
			categoryColumns = new List<DataColumnSignature>();
			valueColumns = new List<ColumnAggregation>();
			transferColumns = new List<ColumnAggregation>();
			sortRules = new List<SortRule>();
		}

		/// <summary>
		/// Gets or sets the identity columns.
		/// </summary>
		/// <value>
		/// The identity columns tells Elteno which columns to preserve when pivoting.  
		/// </value>
		/// <remarks>
		/// <para>
		/// Identity columns are non categorical columns that should be preserved. When evaluating these each result row of the 
		/// transformation's output will contain a distinct combination of them. If set to null then Elteno will use all 
		/// non-categorical columns in the source.
		/// </para>
		/// </remarks>
		public IEnumerable<DataColumnSignature> IdentityColumns {
			[ApiVersion("2.1.0")]
			get { return identityColumns; }
			[ApiVersion("2.1.0")]
			set {
				// Unlike the other list setters, this replaces the reference, so a null value
				// keeps the null meaning instead of producing an empty list.
				identityColumns = CollectionUtilities.ToList(value);
			}
		}

		/// <summary>
		/// Gets or sets the categorical columns.
		/// </summary>
		/// <value>
		/// The categorical columns tells Elteno which categorical columns to pivot on when pivoting.  
		/// </value>
		/// <remarks>
		/// <para>
		/// The columns to use as pivot axes.
		/// </para>
		/// </remarks>
		public IEnumerable<DataColumnSignature> CategoryColumns {
			[ApiVersion("2.1.0")]
			get { return categoryColumns; }
			[ApiVersion("2.1.0")]
			set {
				// Replaces contents in place because the field is readonly; callers holding the
				// enumerable returned by the getter see the new contents.
				categoryColumns.Replace(CollectionUtilities.ToList(value));
			}
		}

		/// <summary>
		/// Gets or sets the value columns.
		/// </summary>
		/// <value>
		/// The value columns tells Elteno which data to preserve when pivoting.
		/// </value>
		/// <remarks>
		/// <para>
		/// For each of value columns one result column will be created for each distinct combination of categorical values
		/// in the input data.
		/// </para>
		/// </remarks>
		public IEnumerable<ColumnAggregation> ValueColumns {
			[ApiVersion("2.1.0")]
			get { return valueColumns; }
			[ApiVersion("2.1.0")]
			set {
				valueColumns.Replace(CollectionUtilities.ToList(value));
			}
		}

		/// <summary>
		/// Gets or sets the transfer columns.
		/// </summary>
		/// <value>
		/// The transfer columns is a second way to choose which columns to preserve when pivoting.
		/// </value>
		/// <remarks>
		/// <para>
		/// Transfer columns are columns that should be "transferred" to output columns. Similarly to <see cref="ValueColumns"/>, the produced result data
		/// contains an aggregation of a column for each distinct combination of categorical values. Contrary to Value columns,
		/// Transfer columns are renamed using the <see cref="TransferNamingExpression"/> property.
		/// </para>
		/// </remarks>
		public IEnumerable<ColumnAggregation> TransferColumns {
			[ApiVersion("2.1.0")]
			get { return transferColumns; }
			[ApiVersion("2.1.0")]
			set {
				transferColumns.Replace(CollectionUtilities.ToList(value));
			}
		}

		/// <summary>
		/// Gets or sets the column pivot naming expression.
		/// </summary>
		/// <value>
		/// An expression where "%N" is replaced with categorical value names (combined with the <see cref="CategorySeparator"/> propery) and
		/// "%C" is replaced with with transformed column name (typically the aggregation method and the name, i.e. the Column property of ColumnAggregation)
		/// of the value column.
		/// </value>
		/// <remarks>
		/// <para>
		/// This method does not apply to the <see cref="TransferColumns"/>. For those, see the <see cref="TransferNamingExpression"/> property.
		/// </para>
		/// </remarks>
		public string ResultNamingExpression {
			[ApiVersion("2.1.0")]
			get { return resultNamingExpression; }
			[ApiVersion("2.1.0")]
			set {
				resultNamingExpression = value;
			}
		}

		/// <summary>
		/// Gets or sets the transfer column naming expression.
		/// </summary>
		/// <value>
		/// An expression where "%A" is replaced with the column's aggregation method
		/// and "%T" is replaced with the transfer column's name combined with categorical values.
		/// </value>
		/// <remarks>
		/// <para>
		/// This method only applies to the <see cref="TransferColumns"/>. For <see cref="ValueColumns"/>, see the <see cref="ResultNamingExpression"/> property.
		/// </para>
		/// </remarks>
		public string TransferNamingExpression {
			[ApiVersion("2.1.0")]
			get { return transferNamingExpression; }
			[ApiVersion("2.1.0")]
			set {
				transferNamingExpression = value;
			}
		}

		/// <summary>
		/// Gets or sets the category values separator.
		/// </summary>
		/// <value>
		/// The default value of this property is ".".
		/// Is used between category values in names of new columns.
		/// </value>
		public string CategorySeparator {
			[ApiVersion("2.1.0")]
			get { return categorySeparator; }
			[ApiVersion("2.1.0")]
			set { categorySeparator = value; }
		}

		/// <summary>
		/// Gets the sort rules for the result columns produced by this pivot transformation.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The default SortRules are
		/// </para>
		/// <list type="bullet">
		/// <item><term><see cref="PivotTransformation.ColumnCategoryProperty"/></term></item>
		/// <item><term><see cref="PivotTransformation.ConfiguredPosition"/></term></item>
		/// <item><term>Name</term></item>
		/// </list>
		/// </remarks>
		public IList<SortRule> SortRules {
			[ApiVersion("2.1.0")]
			get {
				// Defaults are added lazily on first read, so an empty list from the setter or
				// from deserialization is refilled the next time this getter runs.
				if (sortRules.Count == 0) {
					sortRules.Add(new SortRule(ColumnCategoryProperty, SortOrder.Ascending));
					sortRules.Add(new SortRule(ConfiguredPosition, SortOrder.Ascending));
					sortRules.Add(new SortRule("Name", SortOrder.Ascending));
				}
				return sortRules;
			}
			[ApiVersion("2.1.0")]
			set {
				// A null value clears the rules; the getter then refills the three defaults.
				sortRules.Replace(value ?? new List<SortRule>());
			}
		}

		#region Internal Methods
		internal override bool DoesAddRowsOriginColumnSurvive(string inputOriginColumn) {
			return false;
		}

		internal override bool MayHaveDifferentOutputEvenIfInputIsIdentical() {
			// With no category columns the output columns do not depend on data values, so
			// identical input gives identical output.
			return categoryColumns.Count > 0;
		}

		internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry) {
			// Maps input rows to columns only when something is pivoted or preserved and at least
			// one value column exists; transfer columns alone still give a different row shape.
			if (categoryColumns.Count > 0 || (identityColumns != null && identityColumns.Count > 0)) {
				if (valueColumns.Count > 0) {
					return InputRowMapTo.Columns;
				}
			}

			return InputRowMapTo.DifferentRow;
		}

		internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, LoadingView input, CxxViewResult inputMeta, out TransformationPromptModel promptRequest) {
			promptRequest = new TransformationPromptModel<PivotTransformation>(
				this,
				CreateLoadingView(input, importContext),
				importContext,
				inputMeta);
			return true;
		}

		internal override TransformationLoadingView CreateLoadingView(LoadingView input, SnapshotSafeImportContext importContext) {
			CxxSession session = importContext.GetService<CxxSession>();
			GlobalMethodRegistry globalMethodRegistry = importContext.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = importContext.GetService<IDataPropertyRegistry>();

			Func<CxxViewResult, PartialDataLoadReport, DataRowReader> rowReaderFactory = (inputView, loadReport) => CreateRowReader(Either<CxxViewResult, DataRowReader>.CreateLeft(inputView), importContext, session, globalMethodRegistry, propertyRegistry, loadReport);
			return new TransformationReaderLoadingView(rowReaderFactory, input, this, session, globalMethodRegistry, propertyRegistry, importContext.GetService<IPendingViewRequestsTrackerService>());
		}

		private DataRowReader CreateRowReader(Either<CxxViewResult, DataRowReader> input, ImportContext importContext, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry,
			PartialDataLoadReport loadReport) {
			// The result naming expression may be empty but not null, whereas the transfer
			// expression and the separator must also be non-empty.
			Robustness.ValidateArgumentNotNullAfterContractBlock("ResultNamingExpression", resultNamingExpression);
			Robustness.ValidateArgumentNotNullOrEmptyStringAfterContractBlock("TransferNamingExpression", transferNamingExpression);
			Robustness.ValidateArgumentNotNullOrEmptyStringAfterContractBlock("CategorySeparator", categorySeparator);

			DataOptimizationSettings settings = importContext.GetServiceInternal<DataOptimizationSettings>();
			// The special pivot is kept only if every value and transfer aggregation is empty,
			// "first", "max", "none" or "min", compared case-insensitively; any other function
			// falls back to the general reader.
			bool useLegacyPivot = settings.UseSpecialPivotWhenApplicable;
			if (useLegacyPivot) {
				foreach (ColumnAggregation aggregation in valueColumns) {
					string valFunc = aggregation.Aggregation;
					if (!string.IsNullOrEmpty(valFunc) && !valFunc.Equals("first", StringComparison.OrdinalIgnoreCase) && !valFunc.Equals("max", StringComparison.OrdinalIgnoreCase) && !valFunc.Equals("none", StringComparison.OrdinalIgnoreCase) && !valFunc.Equals("min", StringComparison.OrdinalIgnoreCase)) {
						useLegacyPivot = false;
						break;
					}
				}
				// Transfer columns are checked only when value columns did not already rule the
				// special pivot out.
				if (useLegacyPivot) {
					foreach (ColumnAggregation aggregation in transferColumns) {
						string valFunc = aggregation.Aggregation;
						if (!string.IsNullOrEmpty(valFunc) && !valFunc.Equals("first", StringComparison.OrdinalIgnoreCase) && !valFunc.Equals("max", StringComparison.OrdinalIgnoreCase) && !valFunc.Equals("none", StringComparison.OrdinalIgnoreCase) && !valFunc.Equals("min", StringComparison.OrdinalIgnoreCase)) {
							useLegacyPivot = false;
							break;
						}
					}
				}
			}

			using (PartialDataLoadReport.BeginUse(loadReport)) {
				if (useLegacyPivot) {
					Logger.Debug("Using special pivot.");
					LegacyPivotReader pivotReader;
					// The collection disposes the non-owning view reader when the using block
					// ends, after the pivot reader has been built from it; a reader passed in
					// directly is not added and so is not disposed here.
					using (DisposableCollection disposables = new DisposableCollection()) {
						DataRowReader reader;
						if (input.IsLeft) {
							reader = CxxViewReader.CreateNonOwningReader(input.Left, disposables);
							disposables.Add(reader);
						}
						else {
							reader = input.Right;
						}
						pivotReader = new LegacyPivotReader(importContext, reader, identityColumns, categoryColumns, valueColumns, transferColumns, resultNamingExpression, transferNamingExpression, categorySeparator);
					}
					// The special pivot result is always column-sorted, using the default rules
					// when none are set.
					return new ColumnSortReader(pivotReader, SortRules);
				}
				// Reached with the setting on only when an aggregation disqualified the special
				// pivot, so this logs the fallback.
				if (settings.UseSpecialPivotWhenApplicable) {
					Logger.Debug("Special pivot was not applicable.");
				}

				PivotReader reader2;
				if (input.IsLeft) {
					reader2 = PivotReader.Create(input.Left, identityColumns, categoryColumns, valueColumns, transferColumns, resultNamingExpression, transferNamingExpression, categorySeparator, loadReport, session, globalMethodRegistry, propertyRegistry);
				}
				else {
					reader2 = PivotReader.Create(input.Right, identityColumns, categoryColumns, valueColumns, transferColumns, resultNamingExpression, transferNamingExpression, categorySeparator, loadReport, session, globalMethodRegistry, propertyRegistry);
				}
				// The general reader is column-sorted as well, using the set rules or the
				// defaults that SortRules fills in when none are set.
				if (sortRules.Count > 0) {
					return new ColumnSortReader(reader2, sortRules);
				}
				return new ColumnSortReader(reader2, SortRules);
			}

		}

		protected override DataTransformationConnection ConnectCore(ImportContext importContext, DataRowReader input) {
			PromptService promptService = importContext.PromptService;

			// Prompting is forced when identity columns are unset or prompt mode is Always, since
			// the reader requires identity columns to be set by then.
			bool notAllowedToTryAlternatives = identityColumns == null || promptService.PromptMode == PromptMode.Always;

			List<object> models = new List<object>();
			DisposableCollection disposables = new DisposableCollection();
			ExistingViewLoadingView loadingViewForPrompting = null;

			if (promptService.IsPromptingAllowed) {
				switch (promptService.PromptMode) {
					case PromptMode.Always:
					case PromptMode.Allowed:
						if (notAllowedToTryAlternatives) {
							models.Add(CreateLoadingViewPromptModel(importContext, input, disposables, out loadingViewForPrompting));
						}
						break;
				}
			}

			var session = importContext.GetService<CxxSession>();
			GlobalMethodRegistry globalMethodRegistry = importContext.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = importContext.GetService<IDataPropertyRegistry>();

			Either<CxxViewResult, DataRowReader> inputEither = null;
			// After prompting, the full view from the prompt loading view replaces the given input
			// reader as the source.
			if (loadingViewForPrompting != null) {
				inputEither = Either<CxxViewResult, DataRowReader>.CreateLeft(AsyncExecutor.Execute<CxxViewResult>(importContext.PromptService, loadingViewForPrompting.GetFullView));
			}
			else {
				inputEither = Either<CxxViewResult, DataRowReader>.CreateRight(input);
			}
			return DataTransformationConnection.CreateConnection(() =>
			{
				// Checked inside the deferred factory so a prompt can set the identity columns
				// before the reader is created.
				Robustness.ValidateArgumentNotNullAfterContractBlock("IdentityColumns", identityColumns);
				return CreateRowReader(inputEither, importContext, session, globalMethodRegistry, propertyRegistry, LoadReport);
			}, 
			models, 
			disposables);
		}

		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder) {
			// A null identity list is shown as empty, though at read time null stands for all
			// non-categorical columns.
			builder.AddNames(Resources.DataTableHistory_PivotChooseIdentity, identityColumns ?? new List<DataColumnSignature>());
			builder.AddDetail(Resources.DataTableHistory_PivotChooseValues, CreateHistoryEntries(valueColumns));
			builder.AddNames(Resources.DataTableHistory_PivotChooseCategory, categoryColumns);
			builder.AddDetail(Resources.DataTableHistory_PivotResultNaming, resultNamingExpression);
			builder.AddDetail(Resources.DataTableHistory_PivotChooseTransfer, CreateHistoryEntries(transferColumns));
			builder.AddDetail(Resources.DataTableHistory_PivotTransferNaming, transferNamingExpression);
		}

		private static ImmutableList<string> CreateHistoryEntries(IEnumerable<ColumnAggregation> expressions) {
			var builder = new ImmutableListBuilder<string>();
			foreach (ColumnAggregation aggregation in expressions) {
				// Example: aggregation "Sum" on column "Sales" gives "Sum(Sales)"; a missing
				// column gives "Sum()".
				builder.Add(Localization.Format("{0}({1})", aggregation.Aggregation, aggregation.Column != null ? aggregation.Column.Name : string.Empty));
			}
			return builder.Build();
		}
		#endregion Internal Methods

		#region Serialization code

		private PivotTransformation(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			resultNamingExpression = info.GetString("ResultNamingExpression");
			transferNamingExpression = info.GetString("TransferNamingExpression");
			categorySeparator = info.GetString("CategorySeparator");
			// Identity columns are left null when stored null, unlike the other lists, which fall
			// back to empty.
			identityColumns = (List<DataColumnSignature>)info.GetValue("IdentityColumns", typeof(List<DataColumnSignature>));
			categoryColumns = (List<DataColumnSignature>)info.GetValue("CategoryColumns", typeof(List<DataColumnSignature>)) ?? new List<DataColumnSignature>();
			valueColumns = (List<ColumnAggregation>)info.GetValue("ValueColumns", typeof(List<ColumnAggregation>)) ?? new List<ColumnAggregation>();
			transferColumns = (List<ColumnAggregation>)info.GetValue("TransferColumns", typeof(List<ColumnAggregation>)) ?? new List<ColumnAggregation>();
			sortRules = (List<SortRule>)info.GetValue("SortRules", typeof(List<SortRule>)) ?? new List<SortRule>();
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			info.AddValue("IdentityColumns", identityColumns);
			info.AddValue("CategoryColumns", categoryColumns);
			info.AddValue("ValueColumns", valueColumns);
			info.AddValue("TransferColumns", transferColumns);
			info.AddValue("ResultNamingExpression", resultNamingExpression);
			info.AddValue("TransferNamingExpression", transferNamingExpression);
			info.AddValue("CategorySeparator", categorySeparator);
			info.AddValue("SortRules", sortRules);
		}
		#endregion Serialization code
	}
}
