/*
 * Drives a modal dialog that defines or edits a manual column relation between two data tables: on
 * each side a source expression over a table and a transform over its value. The constructor
 * selects tables in the combo boxes, whose change handlers build the tray models and register
 * NeedsRefresh handlers. Each later edit refreshes the sample text boxes and reruns
 * ValidateDialog, which type-checks both sides, flags errors with the error provider, rejects
 * duplicate relations and enables OK. OkButtonClick copies the tray contents into the fields that
 * the Relation property reads. PreviewButtonClick builds a temporary view query over up to 100
 * distinct transformed values per side and shows it in a PreviewDialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.QueryExecution;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Data.Transformations;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.Relations
{
    [DoNotUseOutsideAssembly]
    sealed partial class ColumnRelationDialog : Form
    {
        /// <summary>
        /// Gap in pixels between a tray and its error icon; it is also part of errorProviderWidth,
        /// so trays with an icon shrink by this much plus the icon width.
        /// </summary>
        private const int ErrorProviderPadding = 2;

        /// <summary>
        /// Relations already held by the data manager, used by ValidateNewRelation to reject a
        /// duplicate; in Edit mode the edited relation is removed first so an unchanged edit is not
        /// flagged.
        /// </summary>
        private readonly HashSet<ColumnRelation> existingRelations;
        /// <summary>
        /// True for the whole main constructor, so ValidateDialog returns early while combo box
        /// handlers fire during setup and the width fields are still unset.
        /// </summary>
        private readonly bool isLoading;
        /// <summary>
        /// The DataManager given to the constructor, passed on to the tray models and used to reach
        /// the Document for the preview.
        /// </summary>
        private readonly IServiceProvider serviceProvider;

        /// <summary>
        /// Add starts both source trays empty; Edit fills both from the relation and removes it
        /// from existingRelations; EditRight fills only the left tray and locks the right table
        /// combo box.
        /// </summary>
        enum DialogMode
        {
            Add,
            Edit,
            EditRight
        }

        /// <summary>
        /// The four expressions below are first set by the constructor and overwritten by
        /// OkButtonClick with qualified or unqualified, alias-free versions; Relation builds its
        /// result from them.
        /// </summary>
        private ColumnExpressionParsed leftQualifiedExpression;
        private ColumnExpressionParsed leftTransform;
        private ColumnExpressionParsed rightQualifiedExpression;
        private ColumnExpressionParsed rightTransform;
        /// <summary>
        /// Result of the last ValidateDialog run; OkButtonClick uses it to keep the dialog open.
        /// </summary>
        private bool hasErrors;
        /// <summary>
        /// Width taken from a tray when an error icon is shown beside it: ErrorProviderPadding plus
        /// the icon width.
        /// </summary>
        private readonly int errorProviderWidth;
        /// <summary>
        /// Tray width as laid out by the designer, restored on every validation before any error
        /// shrinks a tray again.
        /// </summary>
        private readonly int defaultExpressionTrayControlWidth;
        /// <summary>
        /// Models behind the four trays; a table change replaces all models on that side, and each
        /// type check replaces the transform models again.
        /// </summary>
        private ExpressionTrayControlModel leftExpressionTrayControlModel;
        private ExpressionTrayControlModel leftTransformTrayControlModel;
        private ExpressionTrayControlModel rightExpressionTrayControlModel;
        private ExpressionTrayControlModel rightTransformTrayControlModel;
        private readonly DialogMode dialogMode;

        /// <summary>
        /// Constructor used when displaying the dialog in the Designer.
        /// <remarks>This constructor should never be called for real use.</remarks>
        /// </summary>
        public ColumnRelationDialog()
        {
            // Only builds the controls; the readonly state and models stay unset unless another
            // constructor runs after this one.
            InitializeComponent();
        }

        /// <summary>
        /// Constructor for an "Edit" dialog.
        /// </summary>
        /// <param name="dataManager">data manager</param>
        /// <param name="relation">existing relation for "Edit" dialog</param>
        /// <param name="dialogMode">the dialog mode</param>
        private ColumnRelationDialog(DataManager dataManager, ColumnRelation relation, DialogMode dialogMode)
            : this(dataManager, string.Empty, relation.GetLeftExpression(), relation.GetLeftTransform(), string.Empty, relation.GetRightExpression(), relation.GetRightTransform(), dialogMode)
        {
            // The main constructor has already validated with the relation still counted as
            // existing, so Edit removes it and validates again to clear the duplicate error.
            if (dialogMode == DialogMode.Edit)
            {
                existingRelations.Remove(relation);
                ValidateDialog();
            }
        }

        /// <summary>
        /// Constructor for the dialog.
        /// </summary>
        /// <param name="dataManager">data manager</param>
        /// <param name="leftTableName">name of the left table</param>
        /// <param name="leftQualifiedExpression">left qualified expression</param>
        /// <param name="leftTransform">left transform</param>
        /// <param name="rightTableName">name of the right table</param>
        /// <param name="rightQualifiedExpression">right qualified expression</param>
        /// <param name="rightTransform">right transform</param>
        /// <param name="dialogMode">the dialog mode</param>
        private ColumnRelationDialog(
            DataManager dataManager,
            string leftTableName,
            ColumnExpressionParsed leftQualifiedExpression,
            ColumnExpressionParsed leftTransform,
            string rightTableName,
            ColumnExpressionParsed rightQualifiedExpression,
            ColumnExpressionParsed rightTransform,
            DialogMode dialogMode) : this()
        {
            // Set first so that the SelectedIndexChanged handlers raised by FillTableComboBoxes
            // skip ValidateDialog.
            isLoading = true;
            serviceProvider = dataManager;
            this.leftQualifiedExpression = leftQualifiedExpression;
            this.leftTransform = leftTransform;
            this.rightQualifiedExpression = rightQualifiedExpression;
            this.rightTransform = rightTransform;

            //if table names are empty use values from existing relation.
            if (string.IsNullOrWhiteSpace(leftTableName))
            {
                // A valid expression gives its first table name, so an edited relation reselects
                // its own tables; an invalid one falls back to an empty name, and
                // FillTableComboBoxes then picks a default.
                leftTableName = this.leftQualifiedExpression.IsValid ? this.leftQualifiedExpression.TableNames.First() : string.Empty;
            }

            if (string.IsNullOrWhiteSpace(rightTableName))
            {
                rightTableName = this.rightQualifiedExpression.IsValid ? this.rightQualifiedExpression.TableNames.First() : string.Empty;
            }

            // Setting SelectedItem here raises both SelectedIndexChanged handlers, which create
            // the four tray models used below; the left combo box is then locked for every mode.
            FillTableComboBoxes(dataManager, leftTableName, rightTableName);

            // Setting the left expression on the model for the left table since it is locked and will not change after initial dialog display.
            leftTableComboBox.Enabled = false;

            // Outside Add the left tray gets the stored left expression; only Edit restores the
            // right one, leaving the right tray empty in EditRight for the user to fill.
            if (dialogMode != DialogMode.Add)
            {
                leftExpressionTrayControlModel.ReplaceOrAddExpression(0, this.leftQualifiedExpression);
                if (dialogMode == DialogMode.Edit)
                {
                    rightExpressionTrayControlModel.ReplaceOrAddExpression(0, this.rightQualifiedExpression);
                }
            }

            // The combo box handlers reset each transform to the bare Value column, so the given
            // transforms are applied only after the tables are filled.
            leftTransformTrayControlModel.ReplaceOrAddExpression(0, this.leftTransform);
            rightTransformTrayControlModel.ReplaceOrAddExpression(0, this.rightTransform);

            // Built only after FillTableComboBoxes, which is fine because validation is suppressed
            // until isLoading is cleared.
            existingRelations = new HashSet<ColumnRelation>();
            existingRelations.AddRange(dataManager.ColumnRelations);
            this.dialogMode = dialogMode;
            if (dialogMode == DialogMode.EditRight)
            {
                // EditRight fixes both tables, so only the right expression and the transforms can
                // change.
                rightTableComboBox.Enabled = false;
            }
            // Only Edit gets the edit title; Add and EditRight share the add title.
            Text = this.dialogMode == DialogMode.Edit ? Resources.ColumnRelationDialogTitleEdit : Resources.ColumnRelationDialogTitleAdd;
            hasErrors = false;
            // For example a 16 pixel wide icon gives 2 + 16 = 18 pixels taken from a tray that
            // shows an error.
            errorProviderWidth = ErrorProviderPadding + errorProvider.Icon.Width;
            // Read before the first ValidateDialog so it is the unshrunk designer width, which all
            // four trays are reset to.
            defaultExpressionTrayControlWidth = leftExpressionTrayControl.Width;
            isLoading = false;
            // First real validation, run once every model, set and width is in place.
            ValidateDialog();
        }

        /// <summary>
        /// The relation defined in the dialog.
        /// </summary>
        public ColumnRelation Relation
        {
            get
            {
                // The fields are only refreshed by OkButtonClick, so reading this before OK
                // returns constructor values, and any invalid part throws instead of yielding a
                // half-built relation.
                if (!leftQualifiedExpression.IsValid || !leftTransform.IsValid || !rightQualifiedExpression.IsValid || !rightTransform.IsValid)
                {
                    throw new InvalidOperationException("Cannot create the relation when the expressions are invalid.");
                }

                return new ColumnRelation(
                    leftQualifiedExpression,
                    leftTransform,
                    rightQualifiedExpression,
                    rightTransform,
                    RelationType.Manual);
            }
        }

        /// <summary>
        /// Creates an "Add" dialog.
        /// </summary>
        /// <param name="dataManager">data manager</param>
        /// <param name="leftTable">previously selected table</param>
        /// <returns>Add dialog.</returns>
        public static ColumnRelationDialog CreateAddDialog(DataManager dataManager, DataTable leftTable)
        {
            // Throws for a null manager or fewer than two tables, which makes tables[1] below
            // safe.
            ValidateCalledInCorrectState(dataManager);
            var tables = dataManager.Tables.ToList();
            var leftTableName = leftTable.Name;
            // The right side takes the first table that is not the left one; with tables A, B, C
            // and left A this gives B, with left B it gives A.
            var rightTableName = tables[0].Name == leftTableName ? tables[1].Name : tables[0].Name;
            // Both source expressions start empty and both transforms are the bare Value column,
            // so a new relation compares the source values unchanged.
            return new ColumnRelationDialog(
                dataManager,
                leftTableName,
                ColumnExpressionParsed.Create(string.Empty),
                ColumnExpressionParsed.Column(new QualifiedName(ColumnRelation.ValueColumnName, string.Empty)),
                rightTableName,
                ColumnExpressionParsed.Create(string.Empty),
                ColumnExpressionParsed.Column(new QualifiedName(ColumnRelation.ValueColumnName, string.Empty)),
                DialogMode.Add);
        }

        /// <summary>
        /// Creates an "Edit" dialog.
        /// </summary>
        /// <param name="dataManager">data manager</param>
        /// <param name="relation">relation to edit</param>
        /// <returns>Edit dialog.</returns>
        public static ColumnRelationDialog CreateEditDialog(DataManager dataManager, ColumnRelation relation)
        {
            ValidateCalledInCorrectState(dataManager);
            // The relation supplies both expressions, both transforms and, through them, both
            // table names.
            return new ColumnRelationDialog(dataManager, relation, DialogMode.Edit);
        }

        /// <summary>
        /// Creates an EditRight dialog: left side fixed from the given strings, right table fixed
        /// by name, right expression empty and right transform the bare Value column.
        /// </summary>
        public static ColumnRelationDialog CreateEditRightExpression(DataManager dataManager, string leftTableName, string leftExpression, string leftTransform, string rightTableName)
        {
            ValidateCalledInCorrectState(dataManager);
            return new ColumnRelationDialog(
                dataManager,
                leftTableName,
                ColumnExpressionParsed.Create(leftExpression),
                ColumnExpressionParsed.Create(leftTransform),
                rightTableName,
                ColumnExpressionParsed.Create(string.Empty),
                ColumnExpressionParsed.Column(new QualifiedName(ColumnRelation.ValueColumnName, string.Empty)),
                DialogMode.EditRight);
        }

        /// <summary>
        /// Returns null when the combo box has no selection; otherwise the table wrapped by the
        /// selected item.
        /// </summary>
        private static DataTable GetTable(ComboBox comboBox)
        {
            DataTableComboBoxItem item = (DataTableComboBoxItem) comboBox.SelectedItem;
            if ( item == null )
            {
                return null;
            }
            return item.Value;
        }

        private static void ValidateCalledInCorrectState(DataManager dataManager)
        {
            Robustness.ValidateArgumentNotNull("dataManager",dataManager);
            // A relation must join two different tables, so both the right table choice and the
            // table index in CreateAddDialog need at least two.
            if (dataManager.Tables.Count < 2) {
                throw new ArgumentException("A relation has to work on at least two tables.");
            }
        }

        /// <summary>
        /// Shows one calculated value of the expression on the table, formatted with the formatter
        /// that the calculation returns.
        /// </summary>
        private static void UpdateSampleValue(TextBox sampleTextBox, DataTable dataTable, ColumnExpressionParsed columnExpressionParsed)
        {
            // External tables show a fixed resource text instead, with no calculation.
            if (dataTable.IsExternal)
            {
                sampleTextBox.Text = Resources.ColumnSampleExternalData;
                return;
            }

            // Stays the not-applicable text when the calculation throws an ExpressionException,
            // which is caught and ignored below.
            var sampleValue = Resources.NotApplicable;
            var expression = string.Empty;
            if (columnExpressionParsed.IsValid)
            {
                // The expression is unqualified so it can be calculated against the table alone;
                // an invalid expression leaves the empty string for the calculation.
                expression = columnExpressionParsed.Unqualify().Expression;
            }

            try
            {
                IDataFormatter formatter;
                var dataValue = SampleValueCapableExpression.CalculateSampleValue(dataTable, expression, false, false, out formatter);
                // A value without a valid result is shown through FormatInvalid instead of Format.
                sampleValue = dataValue.HasValidValue
                       ? (string)formatter.Format(dataValue.ValidValue)
                       : (string)formatter.FormatInvalid(null);
            }
            catch (ExpressionException)
            {
            }
            sampleTextBox.Text = sampleValue;
        }

        /// <summary>
        /// Shows what the transform makes of the source expression's sample value by putting that
        /// value in place of the Value column and calculating the result.
        /// </summary>
        private static void UpdateTransformSampleValue(TextBox textBox, DataTable table, ColumnExpressionParsed expression, ColumnExpressionParsed transform)
        {
            // Either expression being invalid, a failed calculation, or a binary sample value all
            // give the not-applicable text.
            if (!expression.IsValid || !transform.IsValid)
            {
                textBox.Text = Resources.NotApplicable;
                return;
            }
            var unqualifiedExpression = expression.Unqualify().Expression;
            DataValue value;
            try
            {
                IDataFormatter formatter;
                value = SampleValueCapableExpression.CalculateSampleValue(table, unqualifiedExpression, false, false, out formatter);
            }
            catch (ExpressionException)
            {
                textBox.Text = Resources.NotApplicable;
                return;
            }
            if (value.DataType == DataType.Binary)
            {
                textBox.Text = Resources.NotApplicable;
                return;
            }
            // Accept on the sample's own data type calls Visit with the matching type argument,
            // which swaps the Value column in the transform for a constant of that value.
            var replaceColumnWithDataValue = new ReplaceColumnWithDataValue(transform, value);
            value.DataType.Accept(replaceColumnWithDataValue);
            var replacedExpression = replaceColumnWithDataValue.ReplacedExpression;
            // The rewritten transform now holds only constants, so the plain sample path
            // calculates and formats it against the same table.
            UpdateSampleValue(textBox, table, replacedExpression);
        }

        /// <summary>
        /// Builds the select text for one side of the preview: at most 100 distinct source values
        /// with the transform applied, named columnAlias and wrapped under a new table alias.
        /// Returns null on success or the adapter error from an external table.
        /// </summary>
        private static DataAdapterError TryGetTableSelectForPreview(
            DataTable dataTable,
            QualifiedTypeCheckContext context,
            MetadataBuilder metadataBuilder,
            ColumnExpressionParsed expressionQualified,
            ColumnExpressionParsed transform,
            string columnAlias,
            bool addNull,
            DataType nullDataType,
            DisposableCollection disposableCollection,
            CancellationToken cancellationToken,
            out string tableAlias,
            out string tableSelect)
        {
            // A new GUID for each call keeps the left and right subqueries from clashing when they
            // are combined in one query.
            tableAlias = Guid.NewGuid().ToString();
            string subquery;
            var useTopInOuter = false;
            // External tables get a native query run through the adapter, shaped by what the
            // source supports; when TOP is not supported the limit moves to the outer select.
            if (dataTable.IsExternal)
            {
                useTopInOuter = !dataTable.Capabilites.SupportsTopClause;
                var subquerySb = new StringBuilder();
                subquerySb.Append("SELECT ");
                subquerySb.AppendIf(dataTable.Capabilites.SupportsSelectDistinct, "DISTINCT ");
                subquerySb.AppendIf(dataTable.Capabilites.SupportsTopClause, "TOP(100) ");
                subquerySb.Append(expressionQualified.Expression);
                subquerySb.AppendAlias("Value");
                subquerySb.Append(" FROM ");
                subquerySb.AppendIdentifier(dataTable.Name);
                // Without DISTINCT support, grouping by the expression gives the same distinct
                // values.
                subquerySb.AppendIf(!dataTable.Capabilites.SupportsSelectDistinct, " GROUP BY " + expressionQualified.Expression);
                subquerySb.AppendIf(dataTable.Capabilites.SupportsOrderedAggregatedQueries, " ORDER BY Value ASC");
                var externalSubquery = subquerySb.ToString();
                var replacements = new Dictionary<string, string>();
                var viewHandle = ExternalQueryExecutionUtilities.ExecuteViewQuery("ExternalTable", externalSubquery, dataTable, replacements, cancellationToken);
                // A view handle error is returned as an adapter error, unwrapped when it already
                // holds one and wrapped as unknown otherwise.
                if (viewHandle.Error != null)
                {
                    tableSelect = null;
                    DataAdapterError adapterError;
                    if (viewHandle.Error is DataAdapterViewHandleError)
                    {
                        adapterError = ((DataAdapterViewHandleError)viewHandle.Error).AdapterError;
                    }
                    else
                    {
                        adapterError = new DataAdapterUnknownExternalError(viewHandle.Error.GetDetailedError());
                    }
                    return adapterError;
                }
                // The handle joins the caller's disposable collection so its view lives as long as
                // the preview, and the view result is registered under the alias in the type check
                // context and metadata so the outer query can refer to it.
                disposableCollection.Add(viewHandle);
                context.Add(viewHandle.ViewResult, tableAlias);
                metadataBuilder.Add(tableAlias, new TableMetadata(context.PropertyRegistry, new ResultProperties(), context.Session, context.GlobalMethodRegistry, viewHandle.ViewResult));

                // For external data the outer query reads from the registered view through its
                // escaped alias.
                subquery = tableAlias.EscapeIdentifier();
            }
            else
            {
                // Internal tables use an inline subquery, which always applies DISTINCT, TOP(100)
                // and ascending ordering on the escaped Value alias.
                subquery = "(SELECT DISTINCT TOP(100) {0} as {1} FROM {2} ORDER BY {1} ASC) as {3}".FormatInvariant(
                    expressionQualified.Expression,
                    ExpressionUtilities.EscapeIdentifier("Value"),
                    dataTable.Name.EscapeIdentifier(),
                    tableAlias.EscapeIdentifier());
            }

            // The transform is qualified with the alias so its Value column points at the
            // subquery's Value column, and the transformed value is named by columnAlias.
            tableSelect = "(SELECT {0}{1} as {2} FROM {3}) as {4}".FormatInvariant(
                useTopInOuter ? "TOP(100) " : string.Empty,
                transform.QualifyNames(tableAlias).Expression,
                columnAlias.EscapeIdentifier(),
                subquery,
                tableAlias.EscapeIdentifier());
            // When the two sides cannot be joined, each side gets a NullColumn typed like the
            // other side's result so their rows can be merged into one union.
            if (addNull)
            {
                tableSelect = "(SELECT {0}.{1} as {1}, {2}(null) as {3} FROM {4}) as {0}".FormatInvariant(
                    tableAlias.EscapeIdentifier(),
                    columnAlias.EscapeIdentifier(),
                    nullDataType.Name,
                    "NullColumn".EscapeIdentifier(),
                    tableSelect);
            }
            return null;
        }

        /// <summary>
        /// Type visitor that rewrites a transform by replacing the Value column with the sample
        /// value as a typed constant.
        /// </summary>
        private sealed class ReplaceColumnWithDataValue : DataTypeVisitorAdapter
        {
            public ColumnExpressionParsed ReplacedExpression { get { return expression; } }

            private readonly DataValue dataValue;
            private ColumnExpressionParsed expression;

            public ReplaceColumnWithDataValue(ColumnExpressionParsed expression, DataValue dataValue)
            {
                this.expression = expression;
                this.dataValue = dataValue;
            }

            /// <summary>
            /// The cast to DataValue of T matches because Visit is reached through Accept on the
            /// sample value's own data type.
            /// </summary>
            protected override void Visit<T>(DataType dataType)
            {
                expression = expression.ReplaceColumnWithConstant<T>(ColumnRelation.ValueColumnName, (DataValue<T>)dataValue);
            }
        }

        /// <summary>
        /// Combo box entry that shows the table name and carries the table itself.
        /// </summary>
        private sealed class DataTableComboBoxItem
        {
            private readonly DataTable dataTable;

            public DataTableComboBoxItem(DataTable dataTable)
            {
                this.dataTable = dataTable;
            }

            public DataTable Value
            {
                get { return dataTable; }
            }

            public override string ToString()
            {
                return dataTable.Name;
            }
        }

        private void FillTableComboBoxes(DataManager dataManager, string leftTableName, string rightTableName)
        {
            // The same item object goes into both lists, so removing it from the right list by
            // reference takes out exactly the left table's entry.
            foreach (DataTable dataTable in dataManager.Tables)
            {
                DataTableComboBoxItem item = new DataTableComboBoxItem(dataTable);

                leftTableComboBox.Items.Add(item);
                rightTableComboBox.Items.Add(item);

                if (dataTable.Name == leftTableName)
                {
                    leftTableComboBox.SelectedItem = item;

                    // A relation cannot connect a table to itself. By removing
                    // a table from the right list when the left list is assigned 
                    // a value, it is ensured that the selections cannot be 
                    // such that the right table given rise to getting the
                    // same item as the selected item in the left table.

                    // That is, the dialog itself ensures that the combo box selections
                    // do not violate the design-invariant of ColumnRelations.
                    rightTableComboBox.Items.Remove(item);
                }
                else if (dataTable.Name == rightTableName)
                {
                    rightTableComboBox.SelectedItem = item;
                }
            }

            // If no tables are selected - select the first item in the list.
            if (leftTableComboBox.SelectedIndex == -1)
            {
                // No table matched the left name, so the first table is used; this raises the
                // handler and builds the left models.
                leftTableComboBox.SelectedIndex = 0;
            }
            if (rightTableComboBox.SelectedIndex == -1)
            {
                // The left selection has been removed from the right list when its name matched;
                // otherwise it is the right list's first item too. Either way the first other table
                // is picked, which exists because there are at least two tables in total.
                rightTableComboBox.SelectedIndex = rightTableComboBox.Items.IndexOf(leftTableComboBox.SelectedItem) == 0 ? 1 : 0;
            }
        }

        /// <summary>
        /// Opens help with the namespace, navigator and keyword set on this form by the help
        /// provider from resources.
        /// </summary>
        void HelpButtonClick(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        /// <summary>
        /// A source edit changes both the source sample and the transform sample, since the
        /// transform is calculated on the source value.
        /// </summary>
        private void LeftExpressionTrayControlModelNeedsRefresh(object sender, EventArgs eventArgs)
        {
            UpdateSampleValue(leftSampleTextBox, GetTable(leftTableComboBox), leftExpressionTrayControlModel.FirstExpression);
            UpdateTransformSampleValue(leftTransformSampleTextBox, GetTable(leftTableComboBox), leftExpressionTrayControlModel.FirstExpression, leftTransformTrayControlModel.FirstExpression);
            ValidateDialog();
        }

        /// <summary>
        /// Only the transform sample depends on the transform, so only it is refreshed before
        /// validation.
        /// </summary>
        private void LeftTransformTrayControlModelNeedsRefresh(object sender, EventArgs eventArgs)
        {
            UpdateTransformSampleValue(leftTransformSampleTextBox, GetTable(leftTableComboBox), leftExpressionTrayControlModel.FirstExpression, leftTransformTrayControlModel.FirstExpression);
            ValidateDialog();
        }

        /// <summary>
        /// Builds fresh left models for the selected table, dropping what the trays held, and
        /// refreshes samples and validation.
        /// </summary>
        void LeftTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            var table = GetTable(leftTableComboBox);
            var defaultList = new List<ColumnExpressionParsed>();
            leftExpressionTrayControlModel = new ColumnRelationExpressionTrayControlModel(table, defaultList,  serviceProvider, false);
            leftExpressionTrayControl.ReplaceExpressionTrayControlModel(leftExpressionTrayControlModel);
            leftExpressionTrayControlModel.NeedsRefresh += LeftExpressionTrayControlModelNeedsRefresh;
            UpdateSampleValue(leftSampleTextBox, table, leftExpressionTrayControlModel.FirstExpression);

            // The transform tray works on a wrapper of the table named LHS with an added Value
            // column standing for the source value; String is a first type only, as
            // ValidateDataTypes rebuilds the wrapper with the source expression's real type.
            var fakeTable = new FakeDataTable(table, "LHS");
            fakeTable.AddColumn(ColumnRelation.ValueColumnName, DataType.String,
                DataColumnProperties.Create(DataType.String));
            leftTransformTrayControlModel = new ColumnRelationExpressionTrayControlModel(fakeTable, defaultList, serviceProvider, true);
            // The default transform is the bare Value column, passing the source value through
            // unchanged.
            leftTransformTrayControlModel.ReplaceOrAddExpression(0, ColumnExpressionParsed.Column(new QualifiedName(ColumnRelation.ValueColumnName, string.Empty)));
            leftTransformTrayControl.ReplaceExpressionTrayControlModel(leftTransformTrayControlModel);
            leftTransformTrayControlModel.NeedsRefresh += LeftTransformTrayControlModelNeedsRefresh;
            UpdateTransformSampleValue(leftTransformSampleTextBox, GetTable(leftTableComboBox), leftExpressionTrayControlModel.FirstExpression, leftTransformTrayControlModel.FirstExpression);
            ValidateDialog();
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // Validate dialog content since the OK button is clicked, but if not valid just return to allow
            // user to change values or cancel out of dialog.
            if (hasErrors)
            {
                // The OK button's DialogResult closes the form by itself, so it is reset to None
                // to keep the dialog open while errors remain.
                DialogResult = DialogResult.None;
                return;
            }
            // Source expressions are stored without aliases and qualified with their table names,
            // while transforms are stored unqualified because they refer only to the Value column.
            leftQualifiedExpression = leftExpressionTrayControlModel.FirstExpression.WithoutAlias(true).QualifyNames(leftExpressionTrayControlModel.DataTable.Name);
            leftTransform = leftTransformTrayControlModel.FirstExpression.Unqualify().WithoutAlias(true);
            rightQualifiedExpression = rightExpressionTrayControlModel.FirstExpression.WithoutAlias(true).QualifyNames(rightExpressionTrayControlModel.DataTable.Name);
            rightTransform = rightTransformTrayControlModel.FirstExpression.Unqualify().WithoutAlias(true);
        }

        /// <summary>
        /// Same refresh as for the left source tray, against the right table.
        /// </summary>
        private void RightExpressionTrayControlModelNeedsRefresh(object sender, EventArgs eventArgs)
        {
            UpdateSampleValue(rightSampleTextBox, GetTable(rightTableComboBox), rightExpressionTrayControlModel.FirstExpression);
            UpdateTransformSampleValue(rightTransformSampleTextBox, GetTable(rightTableComboBox), rightExpressionTrayControlModel.FirstExpression, rightTransformTrayControlModel.FirstExpression);
            ValidateDialog();
        }

        /// <summary>
        /// Same refresh as for the left transform tray, against the right table.
        /// </summary>
        private void RightTransformTrayControlModelNeedsRefresh(object sender, EventArgs eventArgs)
        {
            UpdateTransformSampleValue(rightTransformSampleTextBox, GetTable(rightTableComboBox), rightExpressionTrayControlModel.FirstExpression, rightTransformTrayControlModel.FirstExpression);
            ValidateDialog();
        }

        /// <summary>
        /// Mirrors the left handler for the right table, with the transform wrapper named RHS.
        /// </summary>
        private void RightTableComboBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            var table = GetTable(rightTableComboBox);
            var defaultList = new List<ColumnExpressionParsed>();
            rightExpressionTrayControlModel = new ColumnRelationExpressionTrayControlModel(GetTable(rightTableComboBox), defaultList, serviceProvider, false);
            rightExpressionTrayControl.ReplaceExpressionTrayControlModel(rightExpressionTrayControlModel);
            rightExpressionTrayControlModel.NeedsRefresh += RightExpressionTrayControlModelNeedsRefresh;
            UpdateSampleValue(rightSampleTextBox, GetTable(rightTableComboBox), rightExpressionTrayControlModel.FirstExpression);

            var fakeTable = new FakeDataTable(table, "RHS");
            fakeTable.AddColumn(ColumnRelation.ValueColumnName, DataType.String,
                DataColumnProperties.Create(DataType.String));
            rightTransformTrayControlModel = new ColumnRelationExpressionTrayControlModel(fakeTable, defaultList, serviceProvider, true);
            rightTransformTrayControlModel.ReplaceOrAddExpression(0, ColumnExpressionParsed.Column(new QualifiedName(ColumnRelation.ValueColumnName, string.Empty)));
            rightTransformTrayControl.ReplaceExpressionTrayControlModel(rightTransformTrayControlModel);
            rightTransformTrayControlModel.NeedsRefresh += RightTransformTrayControlModelNeedsRefresh;
            UpdateTransformSampleValue(rightTransformSampleTextBox, GetTable(rightTableComboBox), rightExpressionTrayControlModel.FirstExpression, rightTransformTrayControlModel.FirstExpression);
            ValidateDialog();
        }

        /// <summary>
        /// Type-checks only the parts whose expression is valid, passing null for the rest; any
        /// output can come back null, so callers test each before use.
        /// </summary>
        private bool TryTypeCheck(
            out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> leftExpressionTypeChecked,
            out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> rightExpressionTypeChecked,
            out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> leftTransformTypeChecked,
            out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> rightTransformTypeChecked,
            out ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> combinedTransformTypeChecked)
        {
            ColumnExpressionParsed leftExpressionQualified = null;
            QualifiedTypeCheckContext leftTypeCheckContext = null;
            if (leftExpressionTrayControlModel.FirstExpression.IsValid)
            {
                var leftTable = GetTable(leftTableComboBox);
                leftTypeCheckContext = new QualifiedTypeCheckContext(leftTable, null);
                // Aliases are dropped and names qualified with the table so the check matches the
                // relation form built in OkButtonClick.
                leftExpressionQualified = leftExpressionTrayControlModel.FirstExpression.WithoutAlias(false).QualifyNames(leftTable.Name);
            }

            ColumnExpressionParsed rightExpressionQualified = null;
            QualifiedTypeCheckContext rightTypeCheckContext = null;
            if (rightExpressionTrayControlModel.FirstExpression.IsValid)
            {
                var rightTable = GetTable(rightTableComboBox);
                rightTypeCheckContext = new QualifiedTypeCheckContext(rightTable, null);
                rightExpressionQualified = rightExpressionTrayControlModel.FirstExpression.WithoutAlias(false).QualifyNames(rightTable.Name);
            }

            // Transforms stay unqualified because they refer only to the Value column, not to a
            // real table.
            var leftTransformUnqualified = leftTransformTrayControlModel.FirstExpression.IsValid ? leftTransformTrayControlModel.FirstExpression.WithoutAlias(false) : null;
            var rightTransformUnqualified = rightTransformTrayControlModel.FirstExpression.IsValid ? rightTransformTrayControlModel.FirstExpression.WithoutAlias(false) : null;

            return ColumnRelation.TryTypeCheck(
                leftExpressionQualified, leftTypeCheckContext,
                rightExpressionQualified, rightTypeCheckContext,
                leftTransformUnqualified, rightTransformUnqualified,
                out leftExpressionTypeChecked, out rightExpressionTypeChecked,
                out leftTransformTypeChecked, out rightTransformTypeChecked,
                out combinedTransformTypeChecked);
        }

        /// <summary>
        /// Validates that datatypes are equal for the left and right transformations and
        /// sets an error provider info if not.
        /// </summary>
        /// <returns>true if datatypes are valid</returns>
        private bool ValidateDataTypes()
        {
            ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> leftExpressionTypeChecked, rightExpressionTypeChecked, leftTransformTypeChecked, rightTransformTypeChecked, combinedTransformTypeChecked;

            // Runs the full check first, then updates the trays and errors from the separate
            // results.
            var isValid = TryTypeCheck(out leftExpressionTypeChecked, out rightExpressionTypeChecked, out leftTransformTypeChecked, out rightTransformTypeChecked, out combinedTransformTypeChecked);
            // A type-checked source expression gives the Value column its real type, so the
            // transform tray is rebuilt with it and enabled; without one the transform cannot be
            // checked and its tray is disabled.
            if (leftExpressionTypeChecked != null)
            {
                ReplaceLeftTransformTrayControl(leftExpressionTypeChecked.Expression.ReturnType.DataType);
                leftTransformTrayControl.Enabled = true;
            }
            else
            {
                leftTransformTrayControl.Enabled = false;
            }

            if (rightExpressionTypeChecked != null)
            {
                ReplaceRightTransformTrayControl(rightExpressionTypeChecked.Expression.ReturnType.DataType);
                rightTransformTrayControl.Enabled = true;
            }
            else
            {
                rightTransformTrayControl.Enabled = false;
            }
            // Preview needs at least one side whose transform checks; one valid side previews
            // alone.
            previewButton.Enabled = (leftTransformTypeChecked != null && leftTransformTypeChecked.IsValid) ||
                                    (rightTransformTypeChecked != null && rightTransformTypeChecked.IsValid);
            if (!isValid)
            {
                // A type mismatch between the two transforms flags both trays with one message
                // naming both types, e.g. Integer on the left and String on the right.
                if (combinedTransformTypeChecked != null && !combinedTransformTypeChecked.IsValid)
                {
                    var message = Resources.ColumnRelationDialogDifferentDataTypes.Format(
                        leftTransformTypeChecked.Expression.ReturnType.DataType.Name,
                        rightTransformTypeChecked.Expression.ReturnType.DataType.Name);
                    errorProvider.SetError(leftTransformTrayControl, message);
                    errorProvider.SetIconPadding(leftTransformTrayControl, ErrorProviderPadding);

                    errorProvider.SetError(rightTransformTrayControl, message);
                    errorProvider.SetIconPadding(rightTransformTrayControl, ErrorProviderPadding);
                    // Each tray with an icon shrinks so the icon fits beside it; ValidateDialog
                    // restores the width before the next check.
                    leftTransformTrayControl.Width -= errorProviderWidth;
                    rightTransformTrayControl.Width -= errorProviderWidth;
                    return false;
                }
                // Otherwise each transform that fails its own check shows its own error message.
                if (leftTransformTypeChecked != null && !leftTransformTypeChecked.IsValid)
                {
                    errorProvider.SetError(leftTransformTrayControl, leftTransformTypeChecked.ErrorMessage);
                    errorProvider.SetIconPadding(leftTransformTrayControl, ErrorProviderPadding);
                    leftTransformTrayControl.Width -= errorProviderWidth;
                }
                if (rightTransformTypeChecked != null && !rightTransformTypeChecked.IsValid)
                {
                    errorProvider.SetError(rightTransformTrayControl, rightTransformTypeChecked.ErrorMessage);
                    errorProvider.SetIconPadding(rightTransformTrayControl, ErrorProviderPadding);
                    rightTransformTrayControl.Width -= errorProviderWidth;
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Rebuilds the left transform model on a new LHS wrapper whose Value column has the given
        /// type, keeping the current transform expressions and registering the refresh handler
        /// again.
        /// </summary>
        private void ReplaceLeftTransformTrayControl(DataType dataType)
        {
            IDataColumn column;
            leftTransformTrayControlModel.DataTable.TryGetColumn(ColumnRelation.ValueColumnName, out column);
            var existingType = column.Properties.DataType;
            var fakeTable = new FakeDataTable(GetTable(leftTableComboBox), "LHS");
            fakeTable.AddColumn(ColumnRelation.ValueColumnName, dataType, DataColumnProperties.Create(dataType));
            var existingExpressions = leftTransformTrayControlModel.Expressions;
            leftTransformTrayControlModel = new ColumnRelationExpressionTrayControlModel(fakeTable, existingExpressions, serviceProvider, true);
            leftTransformTrayControl.ReplaceExpressionTrayControlModel(leftTransformTrayControlModel);
            leftTransformTrayControlModel.NeedsRefresh += LeftTransformTrayControlModelNeedsRefresh;
        }

        /// <summary>
        /// Rebuilds the right transform model in the same way on an RHS wrapper.
        /// </summary>
        private void ReplaceRightTransformTrayControl(DataType dataType)
        {
            IDataColumn column;
            rightTransformTrayControlModel.DataTable.TryGetColumn(ColumnRelation.ValueColumnName, out column);
            var existingType = column.Properties.DataType;
            var fakeTable = new FakeDataTable(GetTable(rightTableComboBox), "RHS");
            fakeTable.AddColumn(ColumnRelation.ValueColumnName, dataType, DataColumnProperties.Create(dataType));
            var existingExpressions = rightTransformTrayControlModel.Expressions;
            rightTransformTrayControlModel = new ColumnRelationExpressionTrayControlModel(fakeTable, existingExpressions, serviceProvider, true);
            rightTransformTrayControl.ReplaceExpressionTrayControlModel(rightTransformTrayControlModel);
            rightTransformTrayControlModel.NeedsRefresh += RightTransformTrayControlModelNeedsRefresh;
        }

        private void ValidateDialog()
        {
            // During construction models, sets or widths may not exist yet, so validation waits
            // for the explicit call at the end.
            if (isLoading)
            {
                return;
            }

            // Errors and widths are reset first because the checks below only add icons and
            // subtract width; without the reset trays would shrink further on every run.
            errorProvider.Clear();
            leftExpressionTrayControl.Width = defaultExpressionTrayControlWidth;
            leftTransformTrayControl.Width = defaultExpressionTrayControlWidth;
            rightExpressionTrayControl.Width = defaultExpressionTrayControlWidth;
            rightTransformTrayControl.Width = defaultExpressionTrayControlWidth;

            hasErrors = !ValidateDataTypes();
            var leftExpressionValid = leftExpressionTrayControlModel.FirstExpression.IsValid;
            var rightExpressionValid = rightExpressionTrayControlModel.FirstExpression.IsValid;

            // The duplicate check needs both source expressions, so with either one invalid only
            // the type result counts.
            if (leftExpressionValid && rightExpressionValid)
            {
                hasErrors |= !ValidateNewRelation();
            }
            
            okButton.Enabled = !hasErrors;
        }

        /// <summary>
        /// Returns false and flags both source trays when a relation with the same qualified source
        /// expressions is already in existingRelations.
        /// </summary>
        private bool ValidateNewRelation()
        {
            var leftQualifiedExpression = leftExpressionTrayControlModel.FirstExpression.QualifyNames(leftExpressionTrayControlModel.DataTable.Name);
            var rightQualifiedExpression = rightExpressionTrayControlModel.FirstExpression.QualifyNames(rightExpressionTrayControlModel.DataTable.Name);

            // Transforms are passed as null, so the match against existing relations is made from
            // the qualified source expressions only.
            var newRelationship = new ColumnRelation(leftQualifiedExpression.Expression, null, rightQualifiedExpression.Expression, null, RelationType.Manual);
            if (existingRelations.Contains(newRelationship))
            {
                errorProvider.SetError(leftExpressionTrayControl, Resources.MatchingAlreadyExist);
                errorProvider.SetIconPadding(leftExpressionTrayControl, ErrorProviderPadding);
                errorProvider.SetError(rightExpressionTrayControl, Resources.MatchingAlreadyExist);
                errorProvider.SetIconPadding(rightExpressionTrayControl, ErrorProviderPadding);
                leftExpressionTrayControl.Width -= errorProviderWidth;
                rightExpressionTrayControl.Width -= errorProviderWidth;
                return false;
            }

            return true;
        }

        void PreviewButtonClick(object sender, EventArgs args)
        {
            var leftTable = GetTable(leftTableComboBox);
            var rightTable = GetTable(rightTableComboBox);
            var typeCheckContext = new QualifiedTypeCheckContext(leftTable, null);
            typeCheckContext.Add(rightTable);

            ExpressionOrException<ColumnExpressionTypeChecked, ExpressionException> leftExpressionTypeChecked,
                rightExpressionTypeChecked,
                leftTransformTypeChecked,
                rightTransformTypeChecked,
                combinedTransformTypeChecked;

            TryTypeCheck(out leftExpressionTypeChecked,
                out rightExpressionTypeChecked,
                out leftTransformTypeChecked,
                out rightTransformTypeChecked,
                out combinedTransformTypeChecked);

            // Each side is previewed only if its transform type-checks; a join needs the combined
            // check to pass.
            var leftValid = leftTransformTypeChecked != null && leftTransformTypeChecked.IsValid;
            var rightValid = rightTransformTypeChecked != null && rightTransformTypeChecked.IsValid;
            var joinValid = combinedTransformTypeChecked != null && combinedTransformTypeChecked.IsValid;
            // Both sides valid but not joinable means their types differ, so the two lists are
            // merged with padding columns instead of joined.
            var addNullSelect = leftValid && rightValid && !joinValid;

            DataType leftNullDataType = null, rightNullDataType = null;
            if (addNullSelect)
            {
                // The null types are crossed: the left side's padding column takes the right
                // result type and the other way round, so both union branches have matching column
                // types.
                leftNullDataType = rightTransformTypeChecked.Expression.ReturnType.DataType;
                rightNullDataType = leftTransformTypeChecked.Expression.ReturnType.DataType;
            }

            var leftTableSubQuery = string.Empty;
            var leftTableAlias = string.Empty;
            var leftTableName = leftTable.Name;
            var rightTableName = rightTable.Name;

            var leftDisplayName = string.Empty;
            var rightDisplayName = string.Empty;
            // The lambda runs when PreviewDialog calculates, finding both tables again by name in
            // the document and assigning the captured aliases, subqueries and display names as it
            // goes.
            using (
                var dialog = new PreviewDialog(
                        PreviewCalculator<Document>.Create(
                            serviceProvider.GetService<Document>(),
                            (disposable, maxRowsRequested, document, cancellationToken) =>
                            {
                                var table1 = document.Data.Tables[leftTableName];
                                var table2 = document.Data.Tables[rightTableName];
                                var typeCheckContext2 = new QualifiedTypeCheckContext(table1, null);
                                typeCheckContext2.Add(table2);
                                var metadataBuilder = MetadataBuilder.Create(table1, true);
                                metadataBuilder.Add(table2, true);

                                if (leftValid)
                                {
                                    var leftExpressionQualified = leftExpressionTrayControlModel.FirstExpression.WithoutAlias(false).QualifyNames(table1.Name);
                                    var leftTransformExpression = leftTransformTrayControlModel.FirstExpression.Unqualify().WithoutAlias(false);

                                   
                                    var error = TryGetTableSelectForPreview(
                                        table1,
                                        typeCheckContext2,
                                        metadataBuilder,
                                        leftExpressionQualified,
                                        leftTransformExpression,
                                        "Left",
                                        addNullSelect,
                                        leftNullDataType,
                                        disposable,
                                        cancellationToken,
                                        out leftTableAlias,
                                        out leftTableSubQuery);
                                    // An external query failure stops the preview and returns the
                                    // adapter error instead of a view.
                                    if (error != null)
                                    {
                                        return Either<CxxViewResult, DataAdapterError>.CreateRight(error);
                                    }
                                    // The preview column heading carries the transform's result
                                    // type name.
                                    leftDisplayName = Resources.ColumnRelationDialog_PreviewLeftColumnName.FormatInvariant(leftTransformTypeChecked.Expression.ReturnType.DataType.Name);
                                }
                                var rightTableSubQuery = string.Empty;
                                var rightTableAlias = string.Empty;
                                if (rightValid)
                                {
                                    var rightExpressionQualified = rightExpressionTrayControlModel.FirstExpression.WithoutAlias(false).QualifyNames(table2.Name);
                                    var rightTransformExpression = rightTransformTrayControlModel.FirstExpression.Unqualify().WithoutAlias(false);


                                    var error = TryGetTableSelectForPreview(
                                        table2,
                                        typeCheckContext2,
                                        metadataBuilder,
                                        rightExpressionQualified,
                                        rightTransformExpression,
                                        "Right",
                                        addNullSelect,
                                        rightNullDataType,
                                        disposable,
                                        cancellationToken,
                                        out rightTableAlias,
                                        out rightTableSubQuery);
                                    if (error != null)
                                    {
                                        return Either<CxxViewResult, DataAdapterError>.CreateRight(error);
                                    }
                                    rightDisplayName = Resources.ColumnRelationDialog_PreviewRightColumnName.FormatInvariant(rightTransformTypeChecked.Expression.ReturnType.DataType.Name);
                                }
                                string query;
                                // Joinable sides use a full outer join on the transformed values,
                                // so matched values share a row and unmatched ones sit beside an
                                // empty cell.
                                if (joinValid)
                                {
                                    query =
                                        "CREATE VIEW temp AS SELECT {0}.{1} as {2}, {3}.{4} as {5} FROM ({6} FULL OUTER JOIN {7} ON ({0}.{1} = {3}.{4})) ORDER BY {2} ASC, {5} ASC"
                                            .FormatInvariant(leftTableAlias.EscapeIdentifier(), "Left".EscapeIdentifier(),
                                                leftDisplayName.EscapeIdentifier(), rightTableAlias.EscapeIdentifier(),
                                                "Right".EscapeIdentifier(), rightDisplayName.EscapeIdentifier(),
                                                leftTableSubQuery, rightTableSubQuery);
                                }
                                else if (leftValid && rightValid)
                                {
                                    // When the types differ, both value lists are merged through
                                    // the padding NullColumn, each side's values staying in its
                                    // own column.
                                    query =
                                        "CREATE VIEW temp AS SELECT {0}.{1} as {2}, {0}.{3} as {4} FROM ({5} UNIONALL {6} ON ({7}.{1}, {8}.{9}) as {1}, ({7}.{9}, {8}.{3}) as {3}) as {0} ORDER BY {2} ASC, {4} ASC"
                                            .FormatInvariant("Union".EscapeIdentifier(), "Left".EscapeIdentifier(),
                                                leftDisplayName.EscapeIdentifier(), "Right".EscapeIdentifier(),
                                                rightDisplayName.EscapeIdentifier(), leftTableSubQuery, rightTableSubQuery,
                                                leftTableAlias.EscapeIdentifier(), rightTableAlias.EscapeIdentifier(),
                                                "NullColumn".EscapeIdentifier());
                                }
                                else
                                {
                                    // Only one side is valid here, so the view lists that side's
                                    // values alone.
                                    var cxxSubquery = leftValid ? leftTableSubQuery : rightTableSubQuery;
                                    var cxxEscapedColumnName = leftValid
                                                                   ? "Left".EscapeIdentifier()
                                                                   : "Right".EscapeIdentifier();
                                    var cxxDisplayName = leftValid
                                                             ? leftDisplayName.EscapeIdentifier()
                                                             : rightDisplayName.EscapeIdentifier();
                                    var cxxTableAlias = leftValid
                                                            ? leftTableAlias.EscapeIdentifier()
                                                            : rightTableAlias.EscapeIdentifier();
                                    query =
                                        "CREATE VIEW temp AS SELECT {0}.{1} as {2} FROM {3} ORDER BY {2} ASC".FormatInvariant(
                                            cxxTableAlias, cxxEscapedColumnName, cxxDisplayName, cxxSubquery);
                                }
                                // The view text is type-checked against both tables and built with
                                // the gathered metadata; the result joins the disposable
                                // collection so it is released with the preview.
                                var result =
                                    new CxxViewResult(
                                        CxxCreateViewResult.Create(
                                            CreateViewExpressionParsed.Create(query).CreateTypecheckedExpression(typeCheckContext2,
                                                table1.Name), metadataBuilder.Build(), typeCheckContext2.Session, false,
                                            cancellationToken),
                                        new ResultProperties(),
                                        typeCheckContext2.Session,
                                        typeCheckContext2.GlobalMethodRegistry,
                                        false,
                                        null,
                                        null);
                                disposable.Add(result);
                                return Either<CxxViewResult, DataAdapterError>.CreateLeft(result);
                            }),
                        serviceProvider,
                        200,
                        250,
                        true,
                        true,
                        Resources.ColumnRelationDialog_PreviewFirst100ResultsTitle)
                    )
            {
                // The window size is set here and the dialog is shown modally over this form; the
                // using block disposes it on close.
                dialog.Size = new System.Drawing.Size(565, 388);
                dialog.ShowDialog(this);
            }
        }
    }
}
