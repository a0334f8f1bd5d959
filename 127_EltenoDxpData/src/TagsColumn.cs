using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System;
using System.Collections.Generic;
using System.Text;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A column containing tag values.
    /// </summary>
    /// <remarks>
    /// <para>
    /// A tags column is a column type that automatically parses its values when setting/changing, updating common tags values. The column can 
    /// be of 'text with tags' or 'categorical with tags' format. The TagsColumn class is a wrapper class for a <see cref="DataColumn"/>, which 
    /// means you can use the expression methods in the DataColumn class to edit tags, together with the special methods in the TagsColumn class.
    /// </para>
    /// 
    /// <example>
    /// Example shows how to use the TagsColumn class for manipulating a preconfigured tags column.
    /// <code language="CS">
    /// // Get the document's active page.
    /// Page page = Application.Document.ActivePageReference;
    /// 
    /// // Get the data table called "Data table". 
    /// DataTable table = Application.Document.Data.Tables["Data table"];
    /// 
    /// // Get the "Category tag" data column. This column contains category (category) tags.
    /// DataColumn tagDataColumn = table.Columns["Category Tag"];
    /// 
    /// // Get the tags column.
    /// TagsColumn tagsColumn = tagDataColumn.TagsColumn();
    /// 
    /// // Write the current tags to a string.
    /// string tagListResult = "Current Category Tags: \n";
    /// foreach (string s in tagsColumn.TagValues)
    /// {
    ///     tagListResult = tagListResult + s + "\n";
    /// }
    /// MessageBox.Show(tagListResult);
    /// </code>
    /// </example>
    /// 
    /// <example>
    /// Example shows how to use the TagsColumn class for manipulating a preconfigured tags column.
    /// <code language="VBNET">
    /// Sub _
    ///     Main()
    ///     ' Get the document's active page.
    ///     Dim pageRef As Page = Application.Document.ActivePageReference
    /// 
    ///     ' Get the data table called "Data table". 
    ///     Dim table As DataTable = Application.Document.Data.Tables("Data table")
    /// 
    ///     ' Get the "Category tag" data column. This column contains category (category) tags.
    ///     Dim tagDataColumn As DataColumn = table.Columns("Category Tag")
    /// 
    ///     ' Get the tags column.
    ///     Dim tagsColumn As TagsColumn = tagDataColumn.TagsColumn()
    /// 
    ///     ' Write the current tags to a string.
    ///     Dim tagListResult As String = "Current Category Tags: " & Environment.NewLine
    ///     For Each s As String In tagsColumn.TagValues
    ///         tagListResult = tagListResult + s + Environment.NewLine
    ///     Next
    ///     System.Windows.Forms.MessageBox.Show(tagListResult)
    /// End Sub
    /// </code>
    /// </example>
    /// 
    /// </remarks>
    [ApiVersion("2.0")]
    public sealed class TagsColumn
    {
        private readonly DataColumn dataColumn;

        [DoNotUseOutsideAssembly]
        internal TagsColumn(DataColumn dataColumn)
        {
            Robustness.ValidateArgumentNotNull("dataColumn", dataColumn);

            // Only the constructor checks the source type. The accessors check it again because
            // the column's Source can be read again after construction.
            if (!(dataColumn.Source is TagsColumnImpl))
            {
                throw new ArgumentException("The column is not a tags column.");
            }

            this.dataColumn = dataColumn;
        }

        /// <summary>
        /// Gets or sets a list of all the tags in this column.
        /// </summary>
        [ApiVersion("2.0")]
        public IList<string> TagValues
        {
            [ApiVersion("2.0")]
            get { return GetTagsColumn().TagValues; }
            [ApiVersion("2.0")]
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                TagsColumnImpl tagsColumn = GetTagsColumn();
                // The assignment runs inside a transaction, so the whole new tag list is applied
                // or undone as a single change.
                tagsColumn.Transactions.ExecuteTransaction(() => tagsColumn.TagValues = value);
            }
        }

        /// <summary>
        /// Renames all rows with the specified tag value to a new value.
        /// </summary>
        /// <param name="oldValue">The old tag value.</param>
        /// <param name="newValue">The new tag value.</param>
        [ApiVersion("2.0")]
        public void RenameTagValue(string oldValue, string newValue)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("oldValue", oldValue);
            Robustness.ValidateArgumentNotNullOrEmptyString("newValue", newValue);
            TagsColumnImpl tagsColumn = GetTagsColumn();
            tagsColumn.Transactions.ExecuteTransaction(() => tagsColumn.RenameTagValue(oldValue, newValue));
        }

        /// <summary>
        /// Marks the rows in <paramref name="rowMask"/> with the tag value.
        /// </summary>
        /// <param name="value">The tag.</param>
        /// <param name="rowMask">The row mask indicating which rows to set to the tag value.</param>
        [ApiVersion("2.0")]
        public void Tag(string value, RowSelection rowMask)
        {
            Robustness.ValidateArgumentNotNull("value", value);
            Robustness.ValidateArgumentNotNull("rowMask", rowMask);
            TagsColumnImpl tagsColumn = GetTagsColumn();
            tagsColumn.Transactions.ExecuteTransaction(() => tagsColumn.Tag(value, rowMask));
        }

        /// <summary>
        /// Freezes the column. The column becomes all blank. This method requires a call to <see cref="DataTable.Refresh"/> to be evaluated.
        /// </summary>
        [ApiVersion("2.0")]
        public void Freeze()
        {
            TagsColumnImpl tagsColumn = dataColumn.Source as TagsColumnImpl;
            if (tagsColumn == null)
            {
                throw new InvalidOperationException("Not a tag column.");
            }

            // Freezing is done by the owning table, but it runs in the column's transaction so it
            // can be undone as one step.
            tagsColumn.Transactions.ExecuteTransaction(() => dataColumn.Context.GetAncestor<DataTable>().Freeze(dataColumn));
        }

        internal void AddTag(string newTagName)
        {
            List<string> existingTags = new List<string>(TagValues);
            // Only the last entry is checked for blank, so a blank tag stays last and new tags go
            // before it. An empty list throws here, because index Count - 1 is -1.
            if (string.IsNullOrEmpty(existingTags[existingTags.Count - 1]))
            {
                existingTags.Insert(existingTags.Count - 1, newTagName);
            }
            else
            {
                existingTags.Add(newTagName);
            }

            // Going through the public setter checks the value and wraps the change in a
            // transaction.
            TagValues = existingTags;
        }

        internal void RenameTag(string tagName, string newTagName)
        {
            Robustness.ValidateArgumentNotNull("tagName", tagName);
            // The comparison uses the current culture. When the names are equal, the call is
            // skipped, so no transaction is opened and no empty rename is made.
            if (!tagName.Equals(newTagName, StringComparison.CurrentCulture))
            {
                RenameTagValue(tagName, newTagName);
            }
        }

        internal void MarkRowsForTag(string tagName, DataMarkingSelection selection)
        {
            DataTable table = dataColumn.Context.GetAncestor<DataTable>();
            Selection tagSelection = Selection.CreateFromQuery(
                Localization.FormatInvariant(
                    "{0} = {1}",
                    dataColumn.NameEscapedForExpression,
                    ExpressionUtilities.EscapeStringLiteralWithoutPreprocessor(tagName)),
                table);

            // Rebuilding from the evaluated index set fixes the marked rows to those matched now,
            // so the marking does not follow later tag changes as a live query would.
            tagSelection = Selection.CreateFromIndexSet(tagSelection.GetIndexSetWithoutTranslating(table), table);
            selection.SetSelection(tagSelection, table, DataSelectionOperation.Replace, null);
        }

        internal void AttachTagToRows(string tagName, DataSelection mask, bool overwriteExistingTags)
        {
            Robustness.ValidateArgumentNotNull("mask", mask);

            DataTable dataTable = dataColumn.Context.GetAncestor<DataTable>();
            Selection rowMaskSelection = mask.GetSelection2(dataTable);

            // Rows already carrying this tag or no tag are not counted, so only rows holding a
            // different tag take the overwrite-or-skip choice below.
            if (IntersectsExistingTags(tagName, mask))
            {
                if (overwriteExistingTags)
                {
                    Tag(tagName, rowMaskSelection);
                }
                else 
                {
                    // Blank rows are the ones still free. When the mask does not overwrite, the
                    // tag goes only to rows that are blank and inside the mask.
                    Selection isNotTaggedSelection = Selection.CreateFromQuery(
                        Localization.FormatInvariant(
                            "{0} = \"\"",
                            dataColumn.NameEscapedForExpression),
                        dataTable);

                    // Example: if the mask covers rows 1-4, and rows 2 and 3 are already tagged,
                    // only rows 1 and 4 receive the tag.
                    isNotTaggedSelection = isNotTaggedSelection.And(rowMaskSelection);
                    Tag(tagName, isNotTaggedSelection);
                }
            }
            else
            {
                Tag(tagName, rowMaskSelection);
            }
        }

        internal bool IntersectsExistingTags(string tagName, DataSelection mask)
        {
            Robustness.ValidateArgumentNotNull("mask", mask);

            DataTable table = dataColumn.Context.GetAncestor<DataTable>();
            Selection maskSelection = mask.GetSelection2(table);

            QualifiedName columnName = dataColumn.QualifiedName;

            // The where clause from the mask can register resources in disposables, and they must
            // stay alive until the query has run below.
            using (DisposableCollection disposables = new DisposableCollection())
            {
                StringBuilder queryBuilder = new StringBuilder();

                queryBuilder.Append("SELECT Count(");
                Utilities.AppendIdentifier(queryBuilder, columnName);
                queryBuilder.Append(") FROM ");
                Utilities.AppendIdentifier(queryBuilder, table.Name);
                // The mask condition is put in parentheses, so an OR inside it cannot combine with
                // the tag conditions that follow.
                queryBuilder.Append(" WHERE (");
                queryBuilder.Append(maskSelection.GetWhereQuery(table, disposables));
                queryBuilder.Append(") AND (");
                Utilities.AppendIdentifier(queryBuilder, columnName);
                queryBuilder.Append(" <> ");
                // The empty literal and the tag name are escaped the same way as the column value,
                // so blank rows and rows with this tag drop out of the count.
                queryBuilder.Append(ExpressionUtilities.EscapeStringLiteral(string.Empty));
                queryBuilder.Append(" AND ");
                Utilities.AppendIdentifier(queryBuilder, columnName);
                queryBuilder.Append(" <> ");
                queryBuilder.Append(ExpressionUtilities.EscapeStringLiteral(tagName));
                queryBuilder.Append(')');

                // The query returns a single count. Any row in the mask holding some other tag is
                // enough to report an intersection.
                int existingTagCount = (int)QueryExecutionUtilities.CalculateSingleRowOneColumn(queryBuilder.ToString(), table);
                return existingTagCount > 0;
            }
        }

        internal void RemoveRowsFromTag(string tagName, DataSelection mask)
        {
            Robustness.ValidateArgumentNotNull("mask", mask);

            DataTable table = dataColumn.Context.GetAncestor<DataTable>();
            Selection tagSelection = Selection.CreateFromQuery(
                                        Localization.FormatInvariant("{0} = {1}", 
                                        dataColumn.NameEscapedForExpression, 
                                        ExpressionUtilities.EscapeStringLiteralWithoutPreprocessor(tagName)),
                                        table);

            Selection maskSelection = mask.GetSelection2(table);
            // Intersecting with the tag query keeps rows in the mask that hold other tags from
            // being blanked.
            tagSelection = tagSelection.And(maskSelection);
            // A tag is removed by writing an empty value to the rows. Only rows that hold this tag
            // and are also in the mask are cleared.
            this.Tag(string.Empty, tagSelection);
        }

        internal void Tag(string value, Selection rowMask)
        {
            Robustness.ValidateArgumentNotNull("value", value);
            Robustness.ValidateArgumentNotNull("rowMask", rowMask);
            TagsColumnImpl tagsColumn = GetTagsColumn();
            // The internal Selection overload and the public RowSelection overload both go through
            // one transaction per call.
            tagsColumn.Transactions.ExecuteTransaction(() => tagsColumn.Tag(value, rowMask));
        }

        internal IndexSetSelection GetIndexSetSelection(List<string> values)
        {
            TagsColumnImpl tagsColumn = GetTagsColumn();
            DataTable table = dataColumn.Context.GetAncestor<DataTable>();
            return new IndexSetSelection(tagsColumn.GetIndexSet(values), table);
        }

        private TagsColumnImpl GetTagsColumn()
        {
            TagsColumnImpl tagsColumn = dataColumn.Source as TagsColumnImpl;
            if (tagsColumn == null)
            {
                throw new InvalidOperationException("Not a tag column.");
            }

            return tagsColumn;
        }
    }
}
