using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// A transformation that changes the <see cref="PrimitiveDataType.String">name</see> of a number of columns in a table.
    /// This transformation is in fact a wrapper for the <see cref="ExpressionTransformation"/>.
    /// </summary>
    /// <example>
    /// <para>To change the name of a table column called sample:</para>
    /// <code height="270" language="cs">
    /// using Elteno.Dxp.Application;
    /// using Elteno.Dxp.Application.Extension;
    /// using Elteno.Dxp.Data;
    /// using Elteno.Dxp.Data.Import;
    /// using Elteno.Dxp.Data.Transformations;
    /// using Elteno.Dxp.Framework.ApplicationModel;
    /// using Elteno.Dxp.Framework.Commands;
    /// 
    /// namespace Extensions
    /// {
    ///     public class ChangeName : ToolAction
    ///     {
    ///         protected override void Execute(ExecutionContext context)
    ///         {
    ///             // Create a table
    ///             IImportDataFileSettings data = this.Data.Import.GetFileSettings(this.Data.Import.Actions[0], @"C:\data.txt").AsSettingsGroup();
    ///             Table table = this.Data.Import.ImportFile(data);
    ///             IEnumerable&lt;DataColumnSignature&gt; dcs = table.ColumnSignatures;
    ///         
    ///             // Change the name of a column            
    ///             foreach (DataColumnSignature s in dcs)
    ///             {
    ///                 ChangeNameTransformation trans = new ChangeNameTransformation(s, "A column name");
    ///                 this.Data.Transformations.Add(table, trans);
    ///             }
    ///         }
    ///     }
    /// }
    /// </code>
    /// </example>
    [Serializable()]
    [PersistenceVersion(3, 0)]
    [ApiVersion("7.10.0")]
    public sealed class ChangeNameTransformation : ExpressionTransformationWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeNameTransformation"></see> class
        /// </summary>
        /// <param name="columnsToRename">The columns to rename on this transformation</param>
        /// <param name="columnNameExpression">An expression computing a new column name</param>
        [ApiVersion("7.10.0")]
        public ChangeNameTransformation(IEnumerable<DataColumnSignature> columnsToRename, string columnNameExpression)
        {
            this.SetChangeName(columnsToRename, columnNameExpression);
        }

        [DoNotUseOutsideAssembly]
        internal ChangeNameTransformation()
        { }

        internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, AsyncImport.LoadingView input, Cxx.CxxSession session, Computations.GlobalMethodRegistry globalMethodRegistry, DataProperties.IDataPropertyRegistry propertyRegistry)
        {
            return InputRowMapTo.SameRow;
        }

        /// <summary>
        /// Replaces any earlier rename, so only one replacement exists. The name expression changes
        /// while the column value expression stays the plain column symbol.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void SetChangeName(IEnumerable<DataColumnSignature> dcs, string newNameExpression)
        {
            this.ExpressionTransformation.ColumnReplacements.Clear();
            this.ExpressionTransformation.ColumnReplacements.Add(newNameExpression, ColumnNameSymbol, new ColumnSelection(dcs));
        }

        /// <summary>
        /// Gets or sets the new name of the selected columns. This expression can also be a more complex expression evaluating to a valid name string.
        /// </summary>
        public string ColumnNameExpression
        {
            [ApiVersion("7.10.0")]
            get { return this.ExpressionTransformation.ColumnReplacements.Count == 0 ? string.Empty : this.ExpressionTransformation.ColumnReplacements[0].ColumnNameExpression; }
            // Rebuilds the replacement using the current columns. If nothing has been set yet,
            // ColumnsToRename is null at this point.
            [ApiVersion("7.10.0")]
            set { this.SetChangeName(this.ColumnsToRename, value); }
        }

        /// <summary>
        /// Gets the columns on which to change the name
        /// </summary>
        public IList<DataColumnSignature> ColumnsToRename
        {
            // Returns null, not an empty list, when no rename has been set.
            [ApiVersion("7.10.0")]
            get { return this.ExpressionTransformation.ColumnReplacements.Count <= 0 ? null : this.ExpressionTransformation.ColumnReplacements[0].ColumnSelection.DataColumnSignaturesList; }
        }

        internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, AsyncImport.LoadingView input, CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
        {
            promptRequest = new TransformationPromptModel<ChangeNameTransformation>(this, CreateLoadingView(input, importContext), importContext, inputMeta);
            return true;
        }

        internal static string ColumnNameSymbol
        {
            get { return ExpressionTransformation.ColumnNameSymbol; }
        }

        internal override bool ShouldPrompt
        {
            get { return this.ExpressionTransformation.ColumnReplacements.Count == 0; }
        }

        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
            if (this.ExpressionTransformation.ColumnReplacements.Count > 0)
            {
                var c = this.ExpressionTransformation.ColumnReplacements[0];
                builder.AddNames(Properties.Resources.DataTableHistory_ChangeName_ColumnsToRename, c.ColumnSelection.DataColumnSignatures);
                builder.AddDetail(Properties.Resources.DataTableHistory_ColumnExpression, c.ColumnNameExpression);
            }
        }

        private ChangeNameTransformation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

    }
}
