using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// A transformation that changes the <see cref="DataType">data type</see> for a number
    /// of columns in a table. This transformation is in fact a wrapper for the <see cref="ExpressionTransformation"/>.
    /// </summary>
    /// <example>
    /// Change the data type of <see cref="StringDataType">string</see> columns in a table:
    /// <code height="220" language="cs">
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
    ///     public class ChangeType : ToolAction
    ///     {
    ///         protected override void Execute(ExecutionContext context)
    ///         {
    ///             TextExtractColumnsAction fileReader = this.Data.Import.GetDefaultAction(ImportDataType.Delimited) as TextExtractColumnsAction;
    ///             Table newTable = fileReader.Import(@"C:\data.txt");
    /// 
    ///             // Get the columns of the desired data type
    ///             DataType stringDataType = PrimitiveDataType.String;
    ///             IList&lt;DataColumnSignature&gt; strings = new List&lt;DataColumnSignature&gt;();
    ///             foreach (DataColumnSignature dcs in newTable.ColumnSignatures)
    ///             {
    ///                 if (stringDataType.Equals(dcs.DataType))
    ///                 {
    ///                     strings.Add(dcs);
    ///                 }
    ///             }
    /// 
    ///             // Change the datatype
    ///             ChangeDataTypeTransformation trans = new ChangeDataTypeTransformation(strings, DateTimeDataType.Instance);
    ///             this.Data.Transformations.Add(newTable, trans);
    ///         }
    ///     }
    /// }
    /// </code>
    /// </example>
    [Serializable()]
    [PersistenceVersion(3, 0)]
    [ApiVersion("7.10.0")]
    public sealed class ChangeDataTypeTransformation : ExpressionTransformationWrapper
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeDataTypeTransformation"></see> class
        /// </summary>
        /// <param name="columns">The columns for which the data type should be changed</param>
        /// <param name="newDataType">The new data type</param>
        [ApiVersion("7.10.0")]
        public ChangeDataTypeTransformation(IEnumerable<DataColumnSignature> columns, DataType newDataType)
            : this(columns, newDataType, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeDataTypeTransformation"></see> class
        /// </summary>
        /// <param name="columns">The columns for which the data type should be changed</param>
        /// <param name="newDataType">The new data type</param>
        /// <param name="formatter">The formatter that will be used to interpret the data on this transformation</param>
        [ApiVersion("7.10.0")]
        public ChangeDataTypeTransformation(IEnumerable<DataColumnSignature> columns, DataType newDataType, IDataFormatter formatter)
        {
            this.ChangeDataType(columns, newDataType, formatter);
        }

        internal ChangeDataTypeTransformation()
        {
        }

        /// <summary>
        /// The transformation prompts only while it has no replacements, as with the internal
        /// constructor.
        /// </summary>
        internal override bool ShouldPrompt
        {
            get { return this.ExpressionTransformation.ColumnReplacements.Count == 0; }
        }

        internal void ClearChanges()
        {
            this.ExpressionTransformation.ColumnReplacements.Clear();
        }

        internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, AsyncImport.LoadingView input, Cxx.CxxSession session, Computations.GlobalMethodRegistry globalMethodRegistry, DataProperties.IDataPropertyRegistry propertyRegistry)
        {
            return InputRowMapTo.SameRow;
        }

        /// <summary>
        /// Appends rather than replaces, so repeated calls add more replacements. For example,
        /// newDataType named Integer gives the expression "Cast(&lt;column symbol&gt; as Integer)".
        /// </summary>
        internal void ChangeDataType(IEnumerable<DataColumnSignature> columns, DataType newDataType, IDataFormatter formatter)
        {
            string newColumnClass = "Cast(" + ExpressionTransformation.ColumnNameSymbol + " as " + newDataType.Name + ")";
            this.ExpressionTransformation.ColumnReplacements.Add(newColumnClass, new ColumnSelection(columns), formatter);    
        }

        internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, AsyncImport.LoadingView input, CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
        {
            promptRequest = new TransformationPromptModel<ChangeDataTypeTransformation>(this, CreateLoadingView(input, importContext), importContext, inputMeta);
            return true;
        }

        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
        {
            foreach (var cr in this.ExpressionTransformation.ColumnReplacements)
            {
                DataType newDataType = GetResultingDataType(cr);
                string newDataTypeName = newDataType != null ? newDataType.Name : cr.Expression;

                foreach (DataColumnSignature d in cr.ColumnSelection.DataColumnSignatures)
                {
                    builder.AddDetail(d.Name, d.DataType.Name + " > " + newDataTypeName);
                }
            }
        }

        /// <summary>
        /// Gives back the target type only when the expression is exactly a cast of the %C column,
        /// as ChangeDataType produces. For any other expression it returns null, and the history
        /// then shows the raw expression instead.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal static DataType GetResultingDataType(ColumnReplacement columnReplacement)
        {
            var parsedExpression = ExpressionParser.ParseColumnExpression(columnReplacement.Expression, PreprocessorContext.Empty);
            if (parsedExpression.IsValid)
            {
                var cast = parsedExpression.SyntaxTree as ParsedCast;
                if (cast != null)
                {
                    var columnExpression = cast.Expression as ParsedColumnObject;
                    // The name is compared case-insensitively, so %c matches as well.
                    if (columnExpression != null && columnExpression.QualifiedColumnName.Name.Equals("%C", StringComparison.OrdinalIgnoreCase))
                    {
                        return cast.ResultingDataType;
                    }
                }
            }

            return null;
        }

        private ChangeDataTypeTransformation(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
