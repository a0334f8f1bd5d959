using Elteno.Dxp.Data;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Expression class of the <see cref="ReplaceColumnTransformationDialog"/> dialog.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ReplaceColumnTransformationExpression : SampleValueCapableExpression
	{
		readonly TransformationPromptModel<ReplaceColumnTransformation> model;
		readonly ColumnSelectorComboBox replaceColumnBox;

		/// <summary>
		/// Initializes a new instance of the <see cref="ReplaceColumnTransformationExpression"/> class.
		/// </summary>
		/// <param name="model">A replace column model.</param>
		/// <param name="replaceColumnBox">A ColumnSlectorComboBox representing a ColumnSelector.</param>
		/// <param name="inputTable">The input table of the transformation.</param>
		/// <param name="inputMeta">The input CxxViewResult object of the transformation.</param>
		/// <param name="globalMethodRegistry">The method registry.</param>
		/// <param name="propertyRegistry">The property registry.</param>
		/// <param name="session">The CxxSession.</param>
		public ReplaceColumnTransformationExpression(TransformationPromptModel<ReplaceColumnTransformation> model,
			ColumnSelectorComboBox replaceColumnBox,
			LoadingViewTable inputTable,
			CxxViewResult inputMeta,
			GlobalMethodRegistry globalMethodRegistry,
			IDataPropertyRegistry propertyRegistry,
			CxxSession session) : base(inputTable,
				allowChangeDataTable: false,
				resultNameLabel: Resources.ColumnNameLabel,
				licenseManager: model.ImportContext.GetServiceInternal<LicenseManager>(),
				true)
		{
			this.model = model;
			this.replaceColumnBox = replaceColumnBox;
			// An existing transformation opens in edit mode, and only its first column replacement
			// is read. With no replacements the dialog starts as a new transformation.
			if (model.Transformation.ExpressionTransformation.ColumnReplacements.Count > 0)
			{
				var selection = new System.Collections.Generic.List<CxxDataColumn>(model.Transformation.ExpressionTransformation.ColumnReplacements[0].ColumnSelection.GetColumns<CxxDataColumn>(inputMeta, null, null, false));
				// If the stored column is not found in the input, the combo box keeps its current
				// selection.
				if (selection.Count > 0)
				{
					replaceColumnBox.SelectedColumn = replaceColumnBox.DataTable[selection[0].Name];
				}
				IDataTable sourceTable = SourceTable;
				DataType expressionReturnType = null;
				ColumnExpressionParsed exp = ColumnExpressionParsed.Create(model.Transformation.ExpressionTransformation.ColumnReplacements[0].Expression, PreprocessorContext.FromTable(sourceTable));
				// A type-check failure is tolerated so the dialog can still open. The return type
				// stays null, and the formatter then comes only from the stored replacement,
				// possibly null.
				try
				{
					expressionReturnType = exp.CreateTypecheckedExpression(new QualifiedTypeCheckContext(inputMeta.View, propertyRegistry, globalMethodRegistry, session), sourceTable.Name).ReturnType.DataType;
				}
				catch (ExpressionTypeException) { }

				SetEditMode(
					model.Transformation.ResultColumnName,
					expressionReturnType,
					model.Transformation.ExpressionTransformation.ColumnReplacements[0].Formatter ?? expressionReturnType?.Formatter); 
				}
		}

		/// <summary>
		/// Gets a boolean indicating if date part formatting is enabled.
		/// </summary>
		public override bool DatePartFormattingEnabled
		{
			get { return true; }
		}

		/// <summary>
		/// Gets a value indicating whether case sensitivity can be adapted based on source column data type.
		/// </summary>
		public override bool AttemptToAdaptCaseSensitivity
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a boolean indicating if we want to support property-based (aka CPV) expressions. If set to false, this will hide the Custom properties column
		/// in the QNE, as well as affect whether Transformation.CanCreatePropertyBasedProcess() returns true.
		/// For now, only the old dialogs will allow property-based expressions. This can be removed later, when all prompts have been converted to use
		/// AbstractExpressionControl.
		/// </summary>
		public override bool AllowPropertyEditing
		{
			get { return false; }
		}

		/// <summary>
		/// Executes a column replacement transformation.
		/// </summary>
		protected override void Execute()
		{
			string resultColumnName = ResultName;
			// A rename made only of whitespace is ignored, and ResultName is used instead.
			// Otherwise the rename is trimmed: "  Total " becomes "Total".
			if (!string.IsNullOrWhiteSpace(RenamedResultName))
				resultColumnName = RenamedResultName.Trim();
			// The column to replace is resolved by name in SourceTable at execution time, not by
			// object identity.
			model.Transformation.SetReplacedColumn(new DataColumnSignature(SourceTable[replaceColumnBox.SelectedColumn.Properties.Name]), resultColumnName, Expression, Formatter);
		}

		internal override bool IsPreprocessorEntitiesUsed()
		{
			// Parses with the same preprocessor context as the constructor, so both agree on what
			// counts as a preprocessor entity.
			return ColumnExpressionParsed.Create(Expression, PreprocessorContext.FromTable(SourceTable)).IsPreprocessorEntitiesUsed;
		}

		/// <summary>
		/// Determines if a result/column name is valid. Needs to be overridden if ResultName specified in parent class.
		/// </summary>
		/// <param name="testName">The name to verify.</param>
		/// <returns>True if valid name, otherwise false.</returns>
		public override bool IsValidResultName(string testName)
		{
			return NameString.IsValidName(testName);
		}

		/// <summary>
		/// Determines if preprocessor syntax is allowed. If false is returned, an exception will be thrown if preprocessor sytax is used.
		/// </summary>
		public override bool AllowsPreProcessorSyntax
		{
			get { return false; }
		}
	}
}
