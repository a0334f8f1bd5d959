/*
 * Adapts the sample-value-capable expression base to an add-calculated-column transformation.
 * Create collects registries and the session from the import context and builds a LoadingViewTable
 * over the transformation's input. The constructor then puts the expression into edit mode when
 * the transformation already has an add operation. Execute writes the chosen column name,
 * expression and formatter back to the transformation.
 */
using System;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Transformations
{
	/// <summary>
	/// Expression used in AddCalculatedColumnTransformation
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AddCalculatedColumnTransformationExpression : Ncfe.SampleValueCapableExpression
	{
        private readonly TransformationPromptModel<AddCalculatedColumnTransformation> model;


		/// <summary>
		/// Initializes the expression for the transformation in the given model.
		/// </summary>
        private AddCalculatedColumnTransformationExpression(TransformationPromptModel<AddCalculatedColumnTransformation> model, LoadingViewTable inputTable, CxxViewResult inputMeta, GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry, CxxSession session) 
            : base(inputTable, true, Resources.ColumnNameLabel, model.ImportContext.GetServiceInternal<LicenseManager>(), true)
		{
            this.model = model;
            // If this is a edit, parse table and use calculated data type as the suggested
            // data type and formatter so it won't be computed on the fly during expression.
            if (model.Transformation.AddOperation != null)
            {
                // Edit mode tries to find the existing expression's result type so it can seed the
                // suggested data type and formatter.
                IDataTable sourceTable = SourceTable;
                DataType expType = null;
                ColumnExpressionParsed parsedExpr;
                // Parsing is outside the try block, so parse errors propagate. Only type-check
                // failures are caught.
                parsedExpr = ColumnExpressionParsed.Create(model.Transformation.AddOperation.Expression, PreprocessorContext.FromTable(sourceTable));
                try
                {
                    // Names are qualified with the source table name before type checking. The
                    // type check uses the same registries and session that built the input table.
                    parsedExpr = parsedExpr.QualifyNames(sourceTable.Name);
                    expType = parsedExpr.CreateTypecheckedExpression(new QualifiedTypeCheckContext(inputMeta.View, propertyRegistry, globalMethodRegistry, session), sourceTable.Name).ReturnType.DataType;
                }
                catch (ExpressionTypeException)
                {
                    /*ignore type exception*/
                }
                // The stored formatter wins. If there is none, the type's formatter is used, which
                // is null when type checking failed and expType stayed null.
                SetEditMode(model.Transformation.ResultColumnName, expType, model.Transformation.AddOperation.Formatter ?? expType?.Formatter);
            }
		}

		/// <summary>
		/// Creates a calculated column expression for the given model.
		/// </summary>
        /// <param name="model">The model.</param>
        public static AddCalculatedColumnTransformationExpression Create(TransformationPromptModel<AddCalculatedColumnTransformation> model)
		{
            GlobalMethodRegistry methodRegistry = model.ImportContext.GetService<GlobalMethodRegistry>();
            IDataPropertyRegistry propertyReg = model.ImportContext.GetService<IDataPropertyRegistry>();
            LicensedMethodRegistry licensedMethodRegistry = model.ImportContext.GetService<LicensedMethodRegistry>();
            CxxSession session = model.ImportContext.GetService<CxxSession>();
            // The same registries and session are passed to both the table and the constructor, so
            // the edit-mode type check matches the table's context.
            LoadingViewTable table = new LoadingViewTable(model.TransformationView.Input, model.InputMeta, methodRegistry, propertyReg, licensedMethodRegistry, session, model.ImportContext.PromptService);
            return new AddCalculatedColumnTransformationExpression(model, table, model.InputMeta, methodRegistry, propertyReg, session);
		}

        public override bool DatePartFormattingEnabled => true;
        public override bool AttemptToAdaptCaseSensitivity => false;

        public override bool AllowPropertyEditing => false;

        protected override void Execute()
        {
            // A renamed result name, trimmed, takes priority. For example, ResultName "New
            // Calculated Column" with RenamedResultName "  Profit " stores "Profit", and a blank
            // rename keeps ResultName.
            string inputResultName = ResultName;
            if (!string.IsNullOrWhiteSpace(RenamedResultName))
            {
                inputResultName = RenamedResultName.Trim();
            }          
            model.Transformation.SetAddedColumn(inputResultName , Expression, Formatter);
        }

        internal override bool IsPreprocessorEntitiesUsed()
        {
            // The current Expression is reparsed against the source table on each call, so the
            // answer follows later edits.
            return ColumnExpressionParsed.Create(Expression, PreprocessorContext.FromTable(SourceTable)).IsPreprocessorEntitiesUsed;
        }

        public override bool AllowsPreProcessorSyntax => false;
    }
}
