using System;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Internal.Utilities;
using SysList = System.Collections.Generic.List<string>;

namespace Elteno.Dxp.Application.Configurators
{
    /// <summary>
    /// Sets the selection in a marking.
    /// </summary>
    /// <seealso cref="ActionConfiguratorBase.RunActionBy(Document,String)"/>
    internal class SetMarkingConfigurator : Configurator
    {
        /// <summary>
        /// Validation checks Operation against this list and normalizes it; keep it in step with
        /// the Operation constants and the switch in ApplyCore.
        /// </summary>
        private static readonly SysList operationConstants = new SysList(new[] { OperationAdd, OperationSubtract, OperationReplace, OperationToggle, OperationIntersect, OperationClear });
        private string markingName;
        private string tableName;
        private string tableId;
        private string whereClause;
        private string operation;

        #region Arguments

        /// <summary>
        /// Sets the marking to operate on. If omitted the active marking will be used.
        /// </summary>
        public string MarkingName
        {
            get { return this.markingName; }
            set { this.markingName = value; }
        }

        /// <summary>
        /// Sets the name of the data table to operate on. Cannot be used at the same time as <see cref="TableId"/>.
        /// If neither this nor <see cref="TableId"/> is specified, the active table will be used.
        /// </summary>
        public string TableName
        {
            get { return this.tableName; }
            set { this.tableName = value; }
        }

        /// <summary>
        /// Sets the id of the data table to operate on. Cannot be used at the same time as <see cref="TableName"/>.
        /// If neither this nor <see cref="TableName"/> is specified, the active table will be used.
        /// </summary>
        public string TableId
        {
            get { return this.tableId; }
            set { this.tableId = value; }
        }

        /// <summary>
        /// A boolean expression that will be used to select the item to be marked in the data table.
        /// If <see cref="Operation"/> is <see cref="OperationClear"/> this will not be used.
        /// </summary>
        public string WhereClause
        {
            get { return this.whereClause; }
            set { this.whereClause = value; }
        }

        /// <summary>
        /// How to mark the item. Possible values are: <see cref="Add"/>, <see cref="Subtract"/>, <see cref="Replace"/>,
        /// <see cref="Toggle"/>, <see cref="Intersect"/>, and <see cref="Clear"/>.
        /// </summary>
        public string Operation
        {
            get { return this.operation; }
            set { this.operation = value; }
        }

        private const string OperationAdd = "Add";
        private const string OperationSubtract = "Subtract";
        private const string OperationReplace = "Replace";
        private const string OperationToggle = "Toggle";
        private const string OperationIntersect = "Intersect";
        private const string OperationClear = "Clear";

        private static System.Collections.Generic.List<string> OperationAtoms
        {
            get { return operationConstants; }
        }

        #endregion

        /// <summary>
        /// Default constructor.
        /// </summary>
        public SetMarkingConfigurator()
            : base()
        {
            // Replace is the default when a script gives no operation.
            this.operation = OperationReplace;
        }


        /// <inheritdoc/>
        protected override void ApplyCore(Document document, ConfigurationIssueCollection issues)
        {
            string failureReason;
            DataMarkingSelection marking;
            DataTable table;
            // Short-circuits, so when the marking lookup fails, its failure reason is kept and the
            // table is never looked up.
            if (TryGetMarking(document, out marking, out failureReason) && TryGetDataTable(document, out table, out failureReason))
            {
                try
                {
                    switch (Operation)
                    {
                        case OperationAdd:
                            Selection selectionA = table.Select2(WhereClause);
                            marking.SetSelection(selectionA, table, DataSelectionOperation.Add);
                            failureReason = null;
                            break;
                        case OperationSubtract:
                            Selection selectionS = table.Select2(WhereClause);
                            marking.SetSelection(selectionS, table, DataSelectionOperation.Subtract);
                            failureReason = null;
                            break;
                        case OperationReplace:
                            Selection selectionR = table.Select2(WhereClause);
                            marking.SetSelection(selectionR, table, DataSelectionOperation.Replace);
                            failureReason = null;
                            break;
                        case OperationToggle:
                            Selection selectionT = table.Select2(WhereClause);
                            marking.SetSelection(selectionT, table, DataSelectionOperation.Toggle);
                            failureReason = null;
                            break;
                        case OperationIntersect:
                            Selection selectionI = table.Select2(WhereClause);
                            marking.SetSelection(selectionI, table, DataSelectionOperation.Intersect);
                            failureReason = null;
                            break;
                        // Clear ignores WhereClause and replaces the selection with an empty one.
                        case OperationClear:
                            Selection selectionC = Selection.CreateEmpty();
                            marking.SetSelection(selectionC, table, DataSelectionOperation.Replace);
                            failureReason = null;
                            break;
                        // Reached for an operation outside the list, for example when ApplyCore
                        // runs without ValidateSettings having normalized Operation first.
                        default:
                            failureReason = Localization.Format(Resources.Configurator_NotSupportedOperation, Operation);
                            break;
                    }
                }
                catch (Data.Exceptions.ExpressionException ex)
                {
                    // Only expression errors become configuration issues; any other exception
                    // passes up to the caller.
                    failureReason = ex.Message;
                }
            }

            // A null reason means success. Every path sets this variable, so a stale reason cannot
            // cause a false failure.
            if (failureReason != null)
            {
                issues.Add(Resources.Configurator_FailedToSetMarking, failureReason);
            }
        }

        /// <inheritdoc/>
        internal override void ValidateSettings()
        {
            // A null Operation also reaches this block and so needs a where clause.
            if (!OperationClear.Equals(this.Operation, StringComparison.OrdinalIgnoreCase))
            {
                if (String.IsNullOrEmpty(this.WhereClause))
                    throw new ConfiguratorSettingsException(this.GetType(), "A where clause must be provided to specify the marking.");
                bool validExpr;
                try
                {
                    // The clause is wrapped as if(clause,1,null) so that it is checked as a
                    // condition, not as a bare value expression.
                    validExpr = ColumnExpressionParsed.Create(Localization.Format("if({0},1,null)", this.whereClause), PreprocessorContext.Empty).IsValid;
                }
                catch (Data.Exceptions.ExpressionException)
                {
                    validExpr = false;
                }

                if (!validExpr)
                    throw new ConfiguratorSettingsException(this.GetType(), Localization.Format("Not a well-formed where clause: {0}", this.whereClause));
            }

            if (this.Operation != null)
            {
                this.Operation = this.ValidateAndNormalizeAtom("operation", this.Operation, OperationAtoms);
            }

            // Setting both table arguments is rejected; setting neither means the active table is
            // used.
            if(this.TableId != null && this.TableName != null)
            {
                throw new ConfiguratorSettingsException(this.GetType(), "The table must be specified using a single argument, or not at all (using active table).");
            }

            if (this.TableId != null)
            {
                try
                {
                    // Parsing here lets the Guid constructor in TryGetDataTable assume a
                    // well-formed id.
                    new Guid(this.TableId);
                }
                catch (FormatException)
                {
                    throw new ConfiguratorSettingsException(GetType(), "Invalid guid: " + this.TableId);
                }
                catch (OverflowException)
                {
                    throw new ConfiguratorSettingsException(GetType(), "Invalid guid: " + this.TableId);
                }
            }
        }

        private bool TryGetMarking(Document document, out DataMarkingSelection marking, out string errorMessage)
        {
            if (MarkingName != null)
            {
                // A name that is given but not found is an error; it never falls back to the
                // active marking.
                if(document.Data.Markings.TryGetValue(MarkingName, out marking))
                    errorMessage = null;
                else
                    errorMessage = Localization.Format(Resources.Configurator_NoMarkingWithName, this.MarkingName);
            }
            else
            {
                marking = document.ActiveMarkingSelectionReference;
                if (marking != null)
                    errorMessage = null;
                else
                    errorMessage = Localization.Format("There is no active marking.");
            }

            return marking != null;
        }

        /// <summary>
        /// Tries to get the specified table based on the document and the configurator properties. The table is looked up
        /// by <see cref="TableName"/>, by <see cref="TableId"/>, or else the active table is used.
        /// </summary>
        /// <param name="document">The document to find the table in.</param>
        /// <param name="table">The requested table or null if the table wasn't found.</param>
        /// <param name="errorMessage">An error message if the table wasn't found.</param>
        /// <returns>True if the table is found, false otherwise.</returns>
        private bool TryGetDataTable(Document document, out DataTable table, out string errorMessage)
        {
            table = null;

            // TableName takes precedence, though validation already rejects setting both.
            if (this.TableName != null)
            {
                if (document.Data.Tables.Contains(this.TableName))
                {
                    table = document.Data.Tables[this.TableName];
                    errorMessage = null;
                }
                else
                    errorMessage = Localization.Format(Resources.Configurator_NoDataTableWithName, this.TableName);
            }
            else if(this.TableId != null)
            {
                Guid tableId = new Guid(this.TableId);
                if (document.Data.Tables.Contains(tableId))
                {
                    table = document.Data.Tables[tableId];
                    errorMessage = null;
                }
                else
                {
                    errorMessage = Localization.Format(Resources.Configurator_NoDataTableWithId, this.TableId);
                }
            }
            else
            {
                table = document.ActiveDataTableReference;
                if (table != null)
                    errorMessage = null;
                else
                    errorMessage = Localization.Format(Resources.Configurator_NoDataTableSpecifiedOrActive);
            }

            return table != null;
        }
    }
}
