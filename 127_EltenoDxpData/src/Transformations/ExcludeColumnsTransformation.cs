using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
	#region Transformation

	/// <summary>
	/// Data transformation type that excludes specified columns from the data source's column set.
	/// </summary>
	[Serializable]
	[PersistenceVersion(3, 0)]
	[ApiVersion("7.10.0")]
	public sealed class ExcludeColumnsTransformation : ExpressionTransformationWrapper
	{
		#region constructor

		/// <summary>
		/// Constructor for the transformation initializing the columns to exclude.
		/// </summary>
		/// <param name="columnsToExclude">Columns to exclude</param>
		[ApiVersion("7.10.0")]
		public ExcludeColumnsTransformation(IEnumerable<DataColumnSignature> columnsToExclude)
		{
			// Replaces any earlier selection with a single column selection.
			SetRemovedColumns(columnsToExclude);
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ExcludeColumnsTransformation()
			: base()
		{
		}

		private ExcludeColumnsTransformation(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion

		/// <summary>
		/// Gets the data column signatures list that specifies the columns to exclude.
		/// </summary>
		public IList<DataColumnSignature> ColumnsToExclude
		{
			[ApiVersion("7.10.0")]
			get
			{
				// We will assume that the data column signature is specified on the first column selection.

				if (ExpressionTransformation.ColumnRemovals.Count > 0)
				{
					return ExpressionTransformation.ColumnRemovals[0].ColumnSelection.DataColumnSignaturesList;
				}

				return null;
			}
		}

		internal void SetRemovedColumns(IEnumerable<DataColumnSignature> removeColumns)
		{
			// Clearing first keeps the list to a single entry, which both the getter and the
			// history depend on.
			ExpressionTransformation.ColumnRemovals.Clear();
			ExpressionTransformation.ColumnRemovals.Add(new ColumnSelection(removeColumns));
		}

		internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext,
			LoadingView input, Data.Persistence.CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
		{
			// Always offers a prompt model, built over a view with the current removals, so the
			// view exists before any prompt is shown.
			promptRequest = new TransformationPromptModel<ExcludeColumnsTransformation>(this,
				CreateLoadingView(input, importContext), importContext, inputMeta);
			return true;
		}

		internal override bool ShouldPrompt
		{
			// Prompts only when no columns have been chosen yet.
			get { return ExpressionTransformation.ColumnRemovals.Count == 0; }
		}

		internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, CxxSession session, GlobalMethodRegistry globalMethodRegistry,
			IDataPropertyRegistry propertyRegistry)
		{
			// Removing columns never adds, drops or reorders rows, so each output row maps to the
			// same input row.
			return InputRowMapTo.SameRow;
		}

		/// <summary>
		/// Generates the data history.
		/// </summary>
		/// <param name="builder"></param>
		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
			if (ExpressionTransformation.ColumnRemovals.Count > 0)
			{
				// Records the excluded column names in the table history; nothing is added when no
				// removal exists.
				builder.AddNames(Resources.DataTableHistory_ExcludedColumns,
					ExpressionTransformation.ColumnRemovals[0].ColumnSelection.DataColumnSignatures);
			}
		}
	}

	#endregion
}
