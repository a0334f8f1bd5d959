namespace Elteno.Dxp.Forms.Data.Ncfe
{
    using System;
    using System.Windows.Forms;

    using Elteno.Dxp.Application.Extension;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Data.Expressions;
    using Elteno.Dxp.Data.Expressions.Preprocessing;
    using Elteno.Dxp.Data.Expressions.SyntaxTree;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Framework.License;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    using Resources = Elteno.Dxp.Forms.Properties.Resources;

    /// <summary>
    /// Defines a model for the add calculated column dialog.
    /// </summary>
    [DoNotUseOutsideAssembly]
    sealed class CalculatedColumnModel : SampleValueCapableExpression
    {
        /// <summary>
        /// Handle to aggregated transaction for add calculated column dialog.
        /// Using aggregated transaction in dialog prevent cache clearing and improve performance.
        /// </summary>
        AggregatedTransactionHandle aggregatedTransactionHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatedColumnModel"/> class using
        /// the source table specified.
        /// </summary>
        /// <param name="sourceTable">The source table in which the calculated table will be added.</param>
        /// <param name="allowTableChange">True if it is allowed to select another table, false otherwise.</param>
        internal CalculatedColumnModel(
            DataTable sourceTable,
            bool allowTableChange)
            : base(
                sourceTable,
                allowTableChange,
                Resources.ColumnNameLabel,
                ((DocumentNode)sourceTable).Context.GetService<LicenseManager>(),
                false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatedColumnModel"/> class using
        /// the source table and name specified.
        /// </summary>
        /// <param name="sourceTable">The source table in which the calculated column is defined.</param>
        /// <param name="calculatedColumnName">The name of the calculated column.</param>
        internal CalculatedColumnModel(
            DataTable sourceTable,
            string calculatedColumnName)
            : base(
                sourceTable,
                allowChangeDataTable:false,
                resultNameLabel:Resources.ColumnNameLabel,
                ((DocumentNode)sourceTable).Context.GetService<LicenseManager>(),
                false)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("calculatedColumnName", calculatedColumnName);

            // An unknown name or a column of any other type is rejected here, so edit mode always
            // starts from an existing calculated column or calculated table reference.
            if(!sourceTable.Columns.Contains(calculatedColumnName))
            {
                throw new ArgumentException(Localization.FormatInvariant("The column from expression '{0}' could not be found.", calculatedColumnName), "calculatedColumnName");
            }

            DataColumn dataColumn = sourceTable.Columns[calculatedColumnName];
            if(dataColumn.Properties.ColumnType != DataColumnType.Calculated)
            {
                throw new ArgumentException(Localization.FormatInvariant("The column '{0}' is not a column from expression.", calculatedColumnName), "calculatedColumnName");
            }

            SetEditMode(calculatedColumnName, dataColumn.DataType, dataColumn.Properties.Formatter);
            this.Expression = dataColumn.Properties.Expression;
            // The column being edited is taken out of the available columns, so the expression
            // cannot offer the column as a reference to itself.
            this.AvailableColumns.Remove(this.ResultName);
        }

        /// <summary>
        /// Gets a boolean value indicating whether date part formatting is enabled in this dialog.
        /// </summary>
        public override bool DatePartFormattingEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Gets boolean value indicating that expression editor should attempts to auto correct case sensitive parts of expressions.
        /// </summary>
        public override bool AttemptToAdaptCaseSensitivity
        {
            get { return true; }
        }

        /// <summary>
        /// Creates preprocessing context for the 'Add Calculated Column 'dialog.
        /// </summary>
        /// <returns><see cref="PreprocessorContext"/> for the 'Add Calculated Column' dialog.</returns>
        public override PreprocessorContext CreatePreprocessorContext()
        {
            DataTable dataTable = (DataTable)this.SourceTable;

            if (this.EditMode)
            {
                // The context should be built from the column itself, in order to
                // disregard a current expression with errors.
                return PreprocessorContext.From(dataTable.Columns[this.ResultName]);
            }

            return PreprocessorContext.From(dataTable);
        }

        /// <inheritdoc />
        protected override bool ShouldRemoveAggregations
        {
            get
            {
                DataTable dataTable = ((DataTable)this.SourceTable);
                // When the table cannot aggregate in calculated columns, the base class is told to
                // strip aggregations; ExecuteCore also rejects any that remain.
                return !dataTable.Capabilites.SupportsAggregationsInCalculatedColumns;
            }
        }

        /// <inheritdoc />
        protected override void Execute()
        {
            ProgressService progressService = ((DataTable)this.SourceTable).Context.GetService<ProgressService>();
            try
            {
                progressService.ExecuteWithProgress(Resources.InsertCalculatedColumnProgressTitle, Resources.InsertCalculatedColumnProgressDescription, this.ExecuteCore);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                if (e.InnerException is ExpressionException)
                {
                    // Only an ExpressionException is unwrapped from the progress service's
                    // TargetInvocationException, so callers see the expression error itself; any
                    // other failure is rethrown still wrapped, with its original stack.
                    throw e.InnerException;
                }

                throw;
            }
            catch (CanceledException)
            {
            }
        }

        internal override bool IsPreprocessorEntitiesUsed()
        {
            return ExpressionParser.ParseColumnExpression(this.Expression, CreatePreprocessorContext()).IsPreprocessorEntitiesUsed;
        }

        void ExecuteCore()
        {
            DataTable dataTable = (DataTable)this.SourceTable;
            PreprocessorContext preprocessorContext = CreatePreprocessorContext();
            string toExpression = this.Expression;

            // Parsing throws on an invalid expression, so nothing below runs and the table is left
            // untouched when the expression does not parse.
            ColumnExpressionParsed columnExpression = ExpressionParser.ParseColumnExpressionWithException(this.Expression, preprocessorContext);
            // Case fixing and pretty printing apply only when no preprocessor entities are used;
            // otherwise the user's text is stored exactly as typed, so those entities keep their
            // written form.
            if (!columnExpression.IsPreprocessorEntitiesUsed)
            {
                columnExpression = columnExpression.FixCaseSensitivity(this.SourceTable);
                toExpression = columnExpression.PrettyPrint(PrettyPrintContext.DefaultWithComments);
            }

            // Make sure to check for aggregation methods not supported before doing dialogs (to not convert aggregation methods to string)
            if (!dataTable.Capabilites.SupportsAggregationsInCalculatedColumns)
            {
                // A null property registry is passed, so the type check relies on the table alone.
                QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(dataTable, (IDataPropertyRegistry)null);
                // Names are qualified with the table name before the check, so the aggregation
                // test runs against fully qualified column references.
                if (columnExpression.QualifyNames(dataTable.Name).ContainsAggregationMethod(typeCheckContext, dataTable.Name))
                {
                    throw new ExpressionException("Aggregation methods are not supported.").SetUserMessage(Resources.CalculatedColumn_NoAggregationMethods, true);
                }
            }

            // In edit mode the column is looked up by its current ResultName, so the expression
            // and formatter must be applied before the rename below changes that name.
            if (this.EditMode)
            {
                dataTable.Columns[this.ResultName].As<CalculatedColumn>().Expression = toExpression;
            }
            else
            {
                dataTable.Columns.AddCalculatedColumn(this.ResultName, toExpression);
            }

            // A null Formatter leaves whatever formatter the column already has.
            if (this.Formatter != null)
            {
                this.SourceTable[this.ResultName].Properties.Formatter = this.Formatter;
            }

            // The rename comes last because both earlier lookups use ResultName; doing it first
            // would make them fail to find the column.
            if (this.EditMode && this.RenamedResultName != null)
            {
                dataTable.Columns[this.ResultName].Name = this.RenamedResultName;
            }
        }

        /// <inheritdoc />
        protected override void PreShowDialog()
        {
            base.PreShowDialog();
            // The aggregated transaction opened here must be ended in PostShowDialog; every change
            // ExecuteCore makes while the dialog is open falls inside it.
            aggregatedTransactionHandle = ((DataTable)this.SourceTable).Transactions.BeginAggregatedTransaction();
        }

        /// <inheritdoc />
        protected override void PostShowDialog(DialogResult dialogResult)
        {
            base.PostShowDialog(dialogResult);
            // Only OK commits; Cancel or any other result rolls back every change made while the
            // dialog was open, including ones already applied by Execute.
            if (dialogResult == DialogResult.OK)
            {
                aggregatedTransactionHandle.Commit();
            }
            else
            {
                aggregatedTransactionHandle.Rollback();
            }
        }
    }
}
