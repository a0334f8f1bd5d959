using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// A transformation that adds a calculated column to a table. The expression for the added column can have references to
    /// a value in a row or aggregate the rows in the table.
    /// </summary>
    [Serializable()]
    [PersistenceVersion(3, 0)]
    [ApiVersion("7.10.0")]
    public sealed class AddCalculatedColumnTransformation : ExpressionTransformationWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AddCalculatedColumnTransformation"></see> class
        /// </summary>
        /// <param name="resultColumnName">The name of the added column</param>
        /// <param name="expression">An expression computing a new column</param>
        [ApiVersion("7.10.0")]
        public AddCalculatedColumnTransformation(string resultColumnName, string expression)
            : this(resultColumnName, expression, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AddCalculatedColumnTransformation"></see> class
        /// </summary>
        /// <param name="resultColumnName">The name of the added column</param>
        /// <param name="expression">An expression computing a new column</param>
        /// <param name="formatter">The formatter that will be used to interpret the data on this transformation</param>
        [ApiVersion("7.10.0")]
        public AddCalculatedColumnTransformation(string resultColumnName, string expression, IDataFormatter formatter)
        {
            // Sets up the single column addition that every property below reads from and
            // replaces.
            SetAddedColumn(resultColumnName, expression, formatter);
        }

        internal AddCalculatedColumnTransformation()
        {
        }

        internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, AsyncImport.LoadingView input, Cxx.CxxSession session, Computations.GlobalMethodRegistry globalMethodRegistry, DataProperties.IDataPropertyRegistry propertyRegistry)
        {
            return this.ExpressionTransformation.GetRowMapping(currentSubTree, input, session, globalMethodRegistry, propertyRegistry);
        }

        /// <summary>
        /// Always prompts, passing this transformation together with a loading view built from the
        /// input.
        /// </summary>
        internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, AsyncImport.LoadingView input, CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
        {
            promptRequest = new TransformationPromptModel<AddCalculatedColumnTransformation>(this, CreateLoadingView(input, importContext), importContext, inputMeta);
            return true;
        }

        /// <summary>
        /// Clears before adding, so this transformation holds at most one column addition at any
        /// time.
        /// </summary>
        internal void SetAddedColumn(string resultColumnName, string expression, IDataFormatter formatter)
        {
            this.ExpressionTransformation.ColumnAdditions.Clear();
            this.ExpressionTransformation.ColumnAdditions.Add(resultColumnName, expression, formatter);
        }

        /// <summary>
        /// A transformation with no column addition yet, such as one made by the internal
        /// constructor, asks the user for its settings.
        /// </summary>
        internal override bool ShouldPrompt
        {
            get { return this.ExpressionTransformation.ColumnAdditions.Count == 0; }
        }

        /// <summary>
        /// Null until a column has been set, and the properties below then fall back to an empty
        /// string or null.
        /// </summary>
        internal ColumnAddition AddOperation
        {
            get { return this.ExpressionTransformation.ColumnAdditions.Count > 0 ? this.ExpressionTransformation.ColumnAdditions[0] : null; }
        }

        /// <summary>
        /// Gets or sets the name of the added column. This can also be an expression that evaluates to a valid name string, for example ["Column" + 1)
        /// </summary>
        public string ResultColumnName
        {
            [ApiVersion("7.10.0")]
            get { return this.AddOperation == null ? string.Empty : this.AddOperation.ColumnNameExpression; }
            // Each setter rebuilds the whole addition from the other two current values, because a
            // ColumnAddition cannot be changed after it is made.
            [ApiVersion("7.10.0")]
            set { this.SetAddedColumn(value, this.Expression, this.Formatter); }
        }

        /// <summary>
        /// Gets or sets the expression for the added column
        /// </summary>
        public string Expression
        {
            [ApiVersion("7.10.0")]
            get { return this.AddOperation == null ? string.Empty : this.AddOperation.Expression; }
            [ApiVersion("7.10.0")]
            set { this.SetAddedColumn(this.ResultColumnName, value, this.Formatter); }
        }

        /// <summary>
        /// Gets or sets the formatter to be used when interpreting column to be added
        /// </summary>
        public IDataFormatter Formatter
        {
            [ApiVersion("7.10.0")]
            get { return this.AddOperation == null ? null : this.AddOperation.Formatter; }
            [ApiVersion("7.10.0")]
            set { this.SetAddedColumn(this.ResultColumnName, this.Expression, value); }
        }

        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
            builder.AddDetail(Properties.Resources.DataTableHistory_ColumnName, this.ResultColumnName);
            builder.AddDetail(Properties.Resources.DataTableHistory_ColumnExpression, this.Expression);
        }

        private AddCalculatedColumnTransformation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
