using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// Represents an Unpivot data transformation.
	/// </summary>
	[Serializable]
	[PersistenceVersion(3, 0)]
	[ApiVersion("2.1.0")]
	public sealed class UnpivotTransformation : DataTransformation
	{
		internal static string PropertyPrefix = "Unpivot";

		/// <summary>
		/// These keys name column properties written by the unpivot step; their values come from
		/// PropertyPrefix when the class is loaded, so changing the prefix changes every key.
		/// </summary>
		internal static string ColumnCategoryProperty = PropertyPrefix + ".ColumnCategory";
		internal static string SourceColumnTypesProperty = PropertyPrefix + ".SourceColumnTypes";
		internal static string SourceColumnNamesProperty = PropertyPrefix + ".SourceColumnNames";
		internal static string SourceColumnExternalIdsProperty = PropertyPrefix + ".SourceColumnExternalId";

		private List<DataColumnSignature> identityColumns; 
		private List<DataColumnSignature> valueColumns; 
		private string categoryName;
		private DataType categoryType;
		private string resultName;
		private DataType resultType;
		private bool? removeNull;

		/// <summary>
		/// Initializes a new instance of the <see cref="UnpivotTransformation"/> class.
		/// </summary>
		[ApiVersion("2.1.0")]
		public UnpivotTransformation()
		{
			this.identityColumns = new List<DataColumnSignature>();
			this.valueColumns = new List<DataColumnSignature>();
			this.categoryName = Properties.Resources.UnpivotTransformation_DefaultCategoryName;
			this.categoryType = DataType.String;
			this.resultName = Properties.Resources.UnpivotTransformation_DefaultValueName;
			this.resultType = DataType.String;
		}

		/// <summary>
		/// Gets or sets Columns that are passed through unchanged.
		/// </summary>
		/// <remarks>
		/// Note that if a column occurs in both the identity and values collections, only the one 
		/// occurring in <see cref="ValueColumns"/> will be generated in the output. If the 
		/// column occurs in both collections, but with different settings for category and 
		/// result, the signature given in <see cref="ValueColumns"/> will be used.
		/// </remarks>
		public IList<DataColumnSignature> IdentityColumns
		{
			[ApiVersion("2.1.0")]
			get
			{
				return this.identityColumns;
			}
			[ApiVersion("2.1.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				// The setter keeps a copy of the list, so later changes to the caller's list do
				// not reach this transformation.
				this.identityColumns = new List<DataColumnSignature>(value);
			}
		}

		/// <summary>
		/// Gets or sets the columns that are to be transformed.
		/// </summary>
		public IList<DataColumnSignature> ValueColumns
		{
			[ApiVersion("2.1.0")]
			get
			{
				return this.valueColumns;
			}
			[ApiVersion("2.1.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				// The setter keeps a copy of the list; the getter returns the live list, so
				// changes made through it do reach the transformation.
				this.valueColumns = new List<DataColumnSignature>(value);
			}
		}

		/// <summary>
		/// Gets or sets the name of the category column that is to be added.
		/// </summary>
		/// <remarks>
		/// The default is <see cref="Elteno.Dxp.Data.Properties.Resources.UnpivotTransformation_DefaultCategoryName"/>.
		/// </remarks>
		public string CategoryName
		{
			[ApiVersion("2.1.0")]
			get
			{
				return this.categoryName;
			}
			[ApiVersion("2.1.0")]
			set
			{
				Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
				this.categoryName = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the category column that is to be added.
		/// </summary>
		/// <remarks>
		/// If the type is numeric, empty strings will be treated as missing values. The default is DataType.String.
		/// </remarks>
		public DataType CategoryType
		{
			[ApiVersion("2.1.0")]
			get
			{
				return this.categoryType;
			}
			[ApiVersion("2.1.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				this.categoryType = value;
			}
		}

		/// <summary>
		/// Gets or sets the name of the result column that is to be added.
		/// </summary>
		/// <remarks>
		/// The default is <see cref="Elteno.Dxp.Data.Properties.Resources.UnpivotTransformation_DefaultValueName"/>.
		/// </remarks>
		public string ResultName
		{
			[ApiVersion("2.1.0")]
			get
			{
				return this.resultName;
			}
			[ApiVersion("2.1.0")]
			set
			{
				Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
				this.resultName = value;
			}
		}

		/// <summary>
		/// Gets or sets the type of the result column that is to be added.
		/// </summary>
		/// <remarks>
		/// If the type is numeric, empty strings will be treated as missing values. The default is DataType.String.
		/// </remarks>
		public DataType ResultType
		{
			[ApiVersion("2.1.0")]
			get
			{
				return this.resultType;
			}
			[ApiVersion("2.1.0")]
			set
			{
				Robustness.ValidateArgumentNotNull("value", value);
				this.resultType = value;
			}
		}

		/// <summary>
		/// Gets or sets a flag indicating whether or not to remove empty values.
		/// </summary>
		/// <remarks>
		/// The default is false.
		/// </remarks>
		public bool RemoveNull
		{
			[ApiVersion("2.1.0")]
			get
			{
				// A value that was never set and was not read from a stream is null, and null
				// reads as false.
				return this.removeNull.GetValueOrDefault();
			}
			[ApiVersion("2.1.0")]
			set
			{
				this.removeNull = value;
			}
		}

		/// <summary>
		/// Determines how a transformation will affect the row mapping for the data table should
		/// it be added in an add rows operation.
		/// </summary>
		/// <param name="currentSubTree">The add rows operation in which the input is converted to a loading view.</param>
		/// <param name="input">The input that will be converted to a loading view</param>
		/// <param name="session">The Session to be used to convert the input to a loading view.</param>
		/// <param name="globalMethodRegistry">The GlobalMethodRegistry used during SBDF conversion.</param>
		/// <param name="propertyRegistry">The property registry to be used during SBDF conversion.</param>
		/// <returns>An enum value indicating how the Row Mapping will be affected by this transformation.</returns>
		internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry)
		{
			// Unpivoting turns one input row into one output row per value column, so input rows
			// never map to the same output row.
			return InputRowMapTo.DifferentRow;
		}

		/// <summary>
		/// Determines if a DataColumn in the Input DataRowReader created from the input table of a LoadingView will exist
		/// in the resulting DataTable of the Add Rows operation.
		/// </summary>
		/// <param name="inputOriginColumn">String containing the name of the column in the Origin property of the DataColumn in the input DataRowReader</param>
		/// <returns>True if the output DataTable will contain a DataColumn with the supplied Origin property, false otherwise</returns>
		internal override bool DoesAddRowsOriginColumnSurvive(string inputOriginColumn)
		{
			// Every output column is built fresh as a pass-through, category or result column, so
			// no input origin column survives.
			return false;
		}

		/// <summary>
		/// Gets the column type used as the output column, given a collection of possible input types.
		/// </summary>
		/// <param name="dataTypes">The possible data types of the column that is to be transformed.</param>
		/// <param name="outPossibleDataTypes">The data types that the column could safely be cast to,
		/// without any precision loss.</param>
		/// <returns>Either the first common data type, in the input collection, that preserves the
		/// most precision in all the types, or String if no such type can be found.</returns>
		internal static DataType GetResultingType(IEnumerable<DataType> dataTypes, out IList<DataType> outPossibleDataTypes)
		{
			// Null marks that no type has been seen yet; it is not the same as an empty set of
			// common casts.
			List<DataType> result = null;
			foreach (DataType type in dataTypes)
			{
				if (result == null)
				{
					// The first type sets the starting candidates in its own order, and that order
					// decides which common type is returned first.
					result = new List<DataType>(type.CastsWithoutPrecisionLoss);
				}
				else
				{
					// Only casts shared with all earlier types are kept. For example, {Integer,
					// Real, String} and {Real, String} leave {Real, String}, so Real is returned.
					List<DataType> commonCastsWithoutPrecisionLoss = new List<DataType>();
					foreach (DataType item in type.CastsWithoutPrecisionLoss)
					{
						if (result.Contains(item))
						{
							commonCastsWithoutPrecisionLoss.Add(item);
						}
					}
					result = commonCastsWithoutPrecisionLoss;
				}
			}
			// Test for null, just in case a semi-malformed input collection was sent,
			// i.e. no iterations of the above foreach loop.
			if (result == null)
			{
				result = new List<DataType>();
			}
			outPossibleDataTypes = result;
			if (result.Count == 0)
			{
				// When the types share no lossless cast, or no type was given, the result falls
				// back to String.
				return DataType.String;
			}
			else
			{
				return result[0];
			}
		}

		/// <summary>
		/// Creates a prompt request that can be used to update the values of a transformation.
		/// </summary>
		/// <param name="importContext">The context in which the transformation takes place.</param>
		/// <param name="input">The input data for the transformation.</param>
		/// <param name="inputMeta">Metadata associated with the input data.</param>
		/// <param name="promptRequest">The prompt request created.</param>
		/// <returns>True if it's possible to generate a prompt request, false otherwise.</returns>
		internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, LoadingView input, CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
		{
			promptRequest = new TransformationPromptModel<UnpivotTransformation>(this, CreateLoadingView(input, importContext), importContext, inputMeta);
			return true;
		}

		/// <summary>
		/// Creates a view representing the resulting data of the transformation applied to the given input.
		/// </summary>
		/// <param name="input">The input data for the transformation.</param>
		/// <param name="importContext">The context in which the transformation and loading view is created.</param>
		/// <returns>The resulting loading view.</returns>
		internal override TransformationLoadingView CreateLoadingView(LoadingView input, SnapshotSafeImportContext importContext)
		{
			CxxSession session = importContext.GetService<CxxSession>();
			GlobalMethodRegistry globalMethodRegistry = importContext.GetService<GlobalMethodRegistry>();
			IDataPropertyRegistry propertyRegistry = importContext.GetService<IDataPropertyRegistry>();
			return new TransformationReaderLoadingView(delegate(CxxViewResult inputView, PartialDataLoadReport loadReport)
			{
				// Each reader gets its own snapshot of the property registry, so a preview is not
				// affected by later registry changes.
				return new UnpivotReader(session, propertyRegistry.CreateSnapshotSafe(), globalMethodRegistry, identityColumns, valueColumns, inputView, categoryName, categoryType, resultName, resultType, RemoveNull, loadReport, false, inputView.Columns.Select(c => c.Properties).ToList());
			}, input, this, session, globalMethodRegistry, propertyRegistry, importContext.GetService<IPendingViewRequestsTrackerService>());
		}

		/// <summary>
		/// Converts a data table to another data table with this transformation applied to it.
		/// </summary>
		/// <remarks>
		/// This method is the heart of the transformation; the results are calculated and returned to the caller
		/// by this method.
		/// </remarks>
		/// <param name="importContext">The context in which the transformation takes place.</param>
		/// <param name="input">The data table to which the transformation is applied.</param>
		/// <returns>The resulting data table.</returns>
		protected override DataTransformationConnection ConnectCore(ImportContext importContext, DataRowReader input)
		{
			PromptService promptService = importContext.PromptService;

			// With no columns chosen, or with PromptMode.Always, the user must supply the options
			// before a connection can be made.
			bool optionsMissing = (identityColumns.Count == 0 && valueColumns.Count == 0)  || promptService.PromptMode == PromptMode.Always;
			List<object> prompts = new List<object>();
			DisposableCollection disposables = new DisposableCollection();
			ExistingViewLoadingView inputLoadingView = null;
            if (promptService.IsPromptingAllowed)
            {
                switch (promptService.PromptMode)
                {
                    case PromptMode.NotAllowed:
                        if (optionsMissing)
                        {
                            // In Never mode, missing options cannot be asked for, so the import is
                            // cancelled.
                            throw new PromptCanceledException();
                        }
                        break;
                    case PromptMode.Allowed:
                    case PromptMode.Always:
                        if (optionsMissing)
                        {
                            // This sets inputLoadingView, and the delegate below then reads the
                            // full view from it instead of the raw input.
                            prompts.Add(CreateLoadingViewPromptModel(importContext, input, disposables, out inputLoadingView));
                        }
                        break;
                    default:
                        // A prompt mode added later fails loudly here instead of being ignored.
                        throw new EnumNotImplementedException<PromptMode>(promptService.PromptMode);
                }
		    }
            return DataTransformationConnection.CreateConnection(delegate
            {
                var session = importContext.GetService<CxxSession>();
                var propertyRegistry = importContext.GetService<IDataPropertyRegistry>();
                var globalMethodRegistry = importContext.GetService<GlobalMethodRegistry>();
                CxxViewResult inputView = null;
                if (inputLoadingView != null)
                {
                    // The prompt produced a loading view, so its full view is loaded through the
                    // prompt service.
                    inputView = AsyncExecutor.Execute(importContext.PromptService,
                                                      inputLoadingView.GetFullView);
                }
                else
                {
                    // A GUID suffix gives the temporary input table a unique name, so concurrent
                    // unpivots do not clash.
                    inputView = new CxxViewResult(CxxCreateViewResult.Create(input, session, propertyRegistry, "__UnpivotInputTable__" + Guid.NewGuid().ToString()), input.ResultProperties, session, globalMethodRegistry);
                }
                // The delegate reads the fields when the connection runs, not when ConnectCore is
                // called, so changes made through the prompt are used.
                return new UnpivotReader(session, propertyRegistry, globalMethodRegistry, identityColumns, valueColumns, inputView, categoryName, categoryType, resultName, resultType, RemoveNull, this.LoadReport, true, input.Columns.Select(c=>new ImmutableDataColumnProperties(c.Properties)).ToList());
            }, prompts, disposables);
		}

		/// <summary>
		/// Generates a description of the data history of the transformation. This history is shown in
		/// the Elteno user interface for the end user to look at.
		/// </summary>
		/// <param name="builder">A builder that collects the data history.</param>
		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
			// Fields read from a stream may be null, so the history falls back to an empty list.
			builder.AddNames(Properties.Resources.DataTableHistory_UnpivotColumnsToPassThrough, identityColumns ?? new List<DataColumnSignature>());
			builder.AddNames(Properties.Resources.DataTableHistory_UnpivotColumnsToTransform, valueColumns ?? new List<DataColumnSignature>());
			builder.AddDetail(Properties.Resources.DataTableHistory_UnpivotCategoryName, categoryName);
			builder.AddDetail(Properties.Resources.DataTableHistory_UnpivotCategoryType, categoryType.Name);
			builder.AddDetail(Properties.Resources.DataTableHistory_UnpivotResultName, resultName);
			builder.AddDetail(Properties.Resources.DataTableHistory_UnpivotResultType, resultType.Name);
			// The history records whether empty values are kept, which is the opposite of
			// RemoveNull.
			builder.AddDetail(Properties.Resources.DataTableHistory_EmptyValuesIncluded, RemoveNull ? Properties.Resources.No : Properties.Resources.Yes);
		}

		private UnpivotTransformation(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			identityColumns = (List<DataColumnSignature>)info.GetValue("IdentityColumns", typeof(List<DataColumnSignature>));
			valueColumns = (List<DataColumnSignature>)info.GetValue("ValueColumns", typeof(List<DataColumnSignature>));
			categoryName = (string)info.GetValue("CategoryName", typeof(string));
			categoryType = (DataType)info.GetValue("CategoryType", typeof(DataType));
			resultName = (string)info.GetValue("ResultName", typeof(string));
			resultType = (DataType)info.GetValue("ResultType", typeof(DataType));
			// The stored value is read as a bool and then widened to bool?.
			removeNull = (bool?)info.GetValue("RemoveNull", typeof(bool));
		}

		/// <summary>
		/// Gets the data related to the object that will be serialized.
		/// </summary>
		/// <param name="info">An object that holds all the data needed to serialize the current object.</param>
		/// <param name="context">A context that describes the source or destination of the serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("IdentityColumns", identityColumns, typeof(List<DataColumnSignature>));
			info.AddValue("ValueColumns", valueColumns, typeof(List<DataColumnSignature>));
			info.AddValue("CategoryName", categoryName, typeof(string));
			info.AddValue("CategoryType", categoryType, typeof(DataType));
			info.AddValue("ResultName", resultName, typeof(string));
			info.AddValue("ResultType", resultType, typeof(DataType));
			// A null removeNull is written under the declared type bool.
			info.AddValue("RemoveNull", removeNull, typeof(bool));
		}
	}
}
