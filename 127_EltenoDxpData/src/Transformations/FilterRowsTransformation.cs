using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// Represents a data table transformation step that filters rows.
	/// </summary>
    [Serializable, PersistenceVersion(37, 0), PersistenceCompatibilityTypeAdded(37, 0)]
    [PersistanceCompatibilityDocumentIndependent]
	[ApiVersion("10.1.0")]
	public sealed class FilterRowsTransformation : ExpressionTransformationWrapper
	{
		/// <summary>
		/// Creates a new transformation that filters rows.
		/// </summary>
		[ApiVersion("10.1.0")]
		public FilterRowsTransformation(string expression)
		{
			// The expression is stored as the wrapped step's where clause; a null or empty value
			// makes the step prompt.
			Expression = expression;
        }

        /// <summary>
        /// Creates a step with no expression, so ShouldPrompt is true and the user is asked for
        /// one.
        /// </summary>
        internal FilterRowsTransformation()
        {
        }

		/// <summary>
		/// Gets or sets the expression that returns true for rows that should be kept, and false for rows that should be filtered out.
		/// </summary>
		/// <example>
		/// FilterRows sets the expression to [GDP] &lt; 15 to exclude rows where the value of the column GDP is 15
		/// or higher. The size of the input set of this transformation is 129 rows.
		/// <code region="TransformationExamples" lang="C#">
		/// private static GeneralTransformationWithResults FilterRows(
		///  DataTable input,
		///  IList&lt;AggregateTransformationStep&gt; subsequentAggregation,
		///  bool useOneOffTable)
		/// {
		///  string expression = "[GDP] &lt; 15";
		///  GeneralTransformationWithResults generalTransformationWithResults =
		///   new GeneralTransformationWithResults()
		///   {
		///    Transformation = new FilterRowsTransformation(expression),
		///    SubsequentAggregations = subsequentAggregation,
		///    DataTableName = input.Name + "_filter_rows_with_results",
		///    UseOneOffTable = useOneOffTable,
		///    AggregateFirst = true
		///   };
		/// 
		///  return generalTransformationWithResults;
		/// }
		/// </code>
		/// <code region="TransformationExampleReferences" lang="C#">
		/// using System;
		/// using System.Collections.Generic;
		/// using Elteno.Dxp.Data;
		/// using Elteno.Dxp.Data.Transformations;
		/// using Elteno.Dxp.Data.Import;
		/// </code>
		/// </example>
		public string Expression
		{
			// The expression is not held here; it lives as the where clause of the wrapped step,
			// so both always agree.
			[ApiVersion("10.1.0")]
			get { return ExpressionTransformation.WhereClause; }
			[ApiVersion("10.1.0")]
			set { ExpressionTransformation.WhereClause = value; }
        }

        /// <summary>
        /// Row mapping is delegated so the kept rows are traced back to their input rows by the
        /// wrapped filter.
        /// </summary>
        internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, CxxSession session, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry)
        {
            return ExpressionTransformation.GetRowMapping(currentSubTree, input, session, globalMethodRegistry, propertyRegistry);
        }

        internal override bool ShouldPrompt
        {
            // A missing expression forces a prompt, since there is nothing to filter by.
            get { return String.IsNullOrEmpty(Expression); }
        }

        internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, LoadingView input,
            CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
        {
            // Always returns true: a filter step can always build a prompt model from its loading
            // view.
            promptRequest = new TransformationPromptModel<FilterRowsTransformation>(this, CreateLoadingView(input, importContext), importContext, inputMeta);
            return true;
        }

		/// <summary>
		/// Creates a data history step for this transformation using information from the specified data table.
		/// </summary>
		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
			// The history entry records the expression text, which may be null or empty when none
			// is set.
			builder.AddDetail(Resources.DataTableHistory_Expression, Expression);
		}

		#region Serialization and persistence

		/// <summary>
		/// Nothing of its own to read; the expression comes back through the base class.
		/// </summary>
		private FilterRowsTransformation(SerializationInfo info, StreamingContext context)
            : base(info, context)
		{
		}

		#endregion
	}
}
