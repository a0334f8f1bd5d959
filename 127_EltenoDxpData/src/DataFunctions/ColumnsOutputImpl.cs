/*
 * Maps a data function's result columns onto an existing data table, either by adding them as new
 * columns or by refreshing columns added earlier. ColumnsOutputBuilder gathers the target table,
 * the re-execution mode and the settings it inherits, and Build turns them into a
 * ColumnsOutputImpl. That serializable document node keeps a cross reference to the table, a
 * reference to the ExternalColumnProducer it created, and a read-only copy of the re-execution
 * flag. On each UpdateResult the result is first fitted to the table's row count by AdaptRowCount,
 * which pads it with null rows or filters out extra rows through a generated view. The fitted
 * result then either becomes a new producer on the table or replaces the data of the existing
 * producer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using log4net;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// A builder representing output columns of a data table.
    /// </summary>
    /// <seealso cref="DataFunction"/>
    [ApiVersion("3.1.0")]
    public sealed class ColumnsOutputBuilder : DataFunctionOutputBuilder
    {
        /// <summary>
        /// Holds the target table through a handle; the DataTable getter reads it back through the
        /// handle's Node.
        /// </summary>
        private DocumentNodeHandle<DataTable> dataTable;
        private bool addNewColumnsWhenUpdating;

        /// <summary>
        /// Initializes a new instance of the <see cref="ColumnsOutputBuilder"/> class.
        /// </summary>
        /// <param name="dataTable">The target data table</param>
        [ApiVersion("3.1.0")]
        public ColumnsOutputBuilder(DataTable dataTable)
        {
            // A null table is rejected at construction, so a new builder always starts with a
            // table.
            Internal.Utilities.Robustness.ValidateArgumentNotNull("dataTable", dataTable);
            this.dataTable = new DocumentNodeHandle<DataTable>(dataTable);
            // False by default, so re-running the function refreshes the columns it already added
            // instead of adding a second set.
            this.addNewColumnsWhenUpdating = false;
        }

        /// <summary>
        /// Gets or sets the data table that will contain the new columns.
        /// </summary>
        public DataTable DataTable
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.dataTable.Node;
            }
            [ApiVersion("3.1.0")]
            set
            {
                Internal.Utilities.Robustness.ValidateArgumentNotNull("dataTable", value);
                // Each assignment wraps the table in a new handle instead of changing the old one.
                this.dataTable = new DocumentNodeHandle<DataTable>(value);
            }
        }

        /// <summary>
        /// Gets or sets whether new columns should be added when reexecuting. If set to false, the columns of the existing
        /// datatable will be updated with new data. It is important that the columns in the dataframe returned have the
        /// exact same name and data type as the existing columns in this case.
        /// </summary>
        public bool AddNewColumnsWhenUpdating
        {
            [ApiVersion("3.1.0")]
            get
            {
                return this.addNewColumnsWhenUpdating;
            }
            [ApiVersion("3.1.0")]
            set
            {
                this.addNewColumnsWhenUpdating = value;
            }
        }

        [DoNotUseOutsideAssembly]
        internal ColumnsOutputImpl Build()
        {
            // Checked again through the Node getter, because Build reads the table from the handle
            // and not from the argument given earlier.
            Internal.Utilities.Robustness.Validate(this.DataTable != null, "A datatable must be set for the builder to be valid.");

            // Transformations and InputToAdaptSelectionsFrom come from the base builder, so
            // settings made there are carried into the built output.
            return new ColumnsOutputImpl(this.DataTable, this.Transformations, this.AddNewColumnsWhenUpdating, this.InputToAdaptSelectionsFrom);
        }
    }

    [Serializable]
    [PersistenceVersion(6, 0)]
    internal sealed class ColumnsOutputImpl : DataFunctionOutputImpl
    {
        /// <summary>
        /// Shared by all instances; messages are only formatted when debug logging is on.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(ColumnsOutputImpl));
        /// <summary>
        /// Cross reference to the table that receives the columns; TableReference may return null,
        /// and callers check for that.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataTable> tableReference;
        /// <summary>
        /// Starts as null and is set by the first UpdateResult; null means no producer has been
        /// created for this output yet.
        /// </summary>
        private readonly UndoableProperty<ExternalProducerReference> producerReference;

        /// <summary>
        /// Copied once from the read-only document property, so it cannot change after construction
        /// or deserialization.
        /// </summary>
        private readonly bool addNewColumnsWhenRexecuting;


        /// <summary>
        /// The shorter constructors fill in defaults in turn: an empty transformation list,
        /// add-new-columns off, and no input parameter to adapt selections from.
        /// </summary>
        public ColumnsOutputImpl(DataTable table)
            : this(table, new List<DataTransformation>())
        { }

        public ColumnsOutputImpl(DataTable table, IEnumerable<DataTransformation> transformations)
            : this(table, transformations, false)
        { }

        public ColumnsOutputImpl(DataTable table, IEnumerable<DataTransformation> transformations, bool addNewColumnsWhenRexecuting)
            : this(table, transformations, addNewColumnsWhenRexecuting, null)
        { }

        public ColumnsOutputImpl(DataTable table, IEnumerable<DataTransformation> transformations, bool addNewColumnsWhenRexecuting, InputParameter inputParameterToAdaptSelectionsFrom)
            : base(transformations, inputParameterToAdaptSelectionsFrom)
        {
            Internal.Utilities.Robustness.ValidateArgumentNotNull("table", table);

            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Creating columns output for table: '{0}'.", table.Name);
                if (addNewColumnsWhenRexecuting)
                {
                    log.Debug("Adding new columns when reexecuting.");
                }
            }

            // The null initial producer reference is what makes the first UpdateResult create a
            // producer.
            CreateProperty(PropertyNames.TableReference, out tableReference, table);
            CreateProperty(PropertyNames.Reference, out producerReference, null);
            CreateReadOnlyProperty(PrivatePropertyNames.AddNewColumnsWhenRexecuting, addNewColumnsWhenRexecuting, out this.addNewColumnsWhenRexecuting);
        }

        /// <summary>
        /// Deserialization constructor; it reads the same three property names that GetObjectData
        /// writes.
        /// </summary>
        private ColumnsOutputImpl(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.TableReference, out tableReference);
            DeserializeProperty(info, context, PropertyNames.Reference, out producerReference);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.AddNewColumnsWhenRexecuting, out addNewColumnsWhenRexecuting);
        }

        public DataTable TableReference
        {
            get
            {
                return tableReference.Value;
            }
        }

        public bool AddNewColumnsWhenUpdating
        {
            get
            {
                return addNewColumnsWhenRexecuting;
            }
        }

        /// <summary>
        /// Returns a new read-only list on each call; it is empty until a producer reference that
        /// has a producer exists.
        /// </summary>
        public IList<DataColumn> ResultColumns
        {
            get
            {
                List<DataColumn> result = new List<DataColumn>();
                
                if (ProducerReference != null && ProducerReference.HasReference)
                {
                    ExternalColumnProducer producer = ProducerReference.Producer;
                    result.AddRange(producer.GetResultColumns());
                }
                
                return result.AsReadOnly();
            }
        }
        
        /// <summary>
        /// Exposes the producer reference to the base class as its mapper reference.
        /// </summary>
        internal override MapperReference Reference
        {
            get
            {
                return ProducerReference;
            }
        }
        
        internal ExternalProducerReference ProducerReference
        {
            get
            {
                return producerReference.Value;
            }
            // The setter is private; UpdateResult is the only place in this class that assigns it.
            private set
            {
                producerReference.Value = value;
            }
        }


        /// <summary>
        /// Records the output type, the table name (or None when the reference is gone), the
        /// current result column names and the re-execution mode, then adds the shared details from
        /// the base class.
        /// </summary>
        internal override void AddDataHistory(DataHistoryBuilder outputEntry)
        {
            outputEntry.AddDetail(Resources.DataTableHistory_OutputType, Resources.DataTableHistory_CalculatedColumns);
            outputEntry.AddDetail(Resources.DataTableHistory_DataTable, (TableReference != null ? TableReference.Name : Resources.None));
            outputEntry.AddDetail(Resources.DataTableHistory_Columns, new ImmutableList<string>(from c in ResultColumns select c.Name));
            outputEntry.AddDetail(Resources.DataTableHistory_ReexecutionBehavior, addNewColumnsWhenRexecuting ? Resources.DataTableHistory_AddNewColumnsWhenReExecuting : Resources.DataTableHistory_ReplaceDataInColumnsWhenReExecuting);
            AddDefaultDataHistoryInformation(outputEntry);
        }

        internal override DataFunctionOutput CreateOutputMapping()
        {
            return new ColumnsOutput(this);
        }

        /// <summary>
        /// Only in replace mode with a live producer is that producer registered as one whose
        /// dependencies are replaced; in add mode, or before the first run, nothing is added.
        /// </summary>
        internal override void ProvideDependencies(HashSet<IDependentComponent> producersToAddDependenciesTo, HashSet<IDependentComponent> producersToReplaceDependencies)
        {
            if (ProducerReference != null && addNewColumnsWhenRexecuting == false && ProducerReference.HasReference)
            {
                producersToReplaceDependencies.Add(ProducerReference.Producer);
            }
        }

        /// <summary>
        /// Chooses between creating a producer and updating the existing one, based on the producer
        /// reference and the re-execution flag.
        /// </summary>
        internal override void UpdateResult(CxxViewResult result, DataFunctionImpl function)
        {
            // Taken on the first run, when no producer exists yet, and on every run in add mode,
            // so add mode attaches a new producer to the table each time.
            if (ProducerReference == null || addNewColumnsWhenRexecuting)
            {
                // Without a table nothing is added and the producer reference stays as it was.
                if (TableReference != null) //Safety check.
                {
                    if (log.IsDebugEnabled)
                    {
                        log.DebugFormat("Adding columns to table: '{0}'.", TableReference.Name);
                    }

                    // The row-fitted result is disposed when the block ends, after the producer
                    // has been built from it.
                    using (CxxViewResult modified = AdaptRowCount(TableReference, result))
                    {
                        ExternalColumnProducer producer = new ExternalColumnProducer(modified, function, TableReference);
                        TableReference.AddAdditionalProducer(producer);
                        // Storing the reference sends later runs in replace mode to the else
                        // branch.
                        ProducerReference = new ExternalProducerReference(producer);
                    }
                }
            }
            else
            {
                // Replace mode: the existing producer gets the new data only if it still exists
                // and reports it can be updated; otherwise this run changes nothing.
                if (ProducerReference.Producer != null && ProducerReference.Producer.CanBeUpdated())
                {
                    if (log.IsDebugEnabled)
                    {
                        log.Debug("Updating values in columns.");
                    }

                    using (CxxViewResult modified = AdaptRowCount(TableReference, result))
                    {
                        ProducerReference.Producer.Set(modified);
                    }
                }
            }
        }

        /// <summary>
        /// Marks the table as refreshing and returns the action that clears the mark, which the
        /// caller runs when it is done.
        /// </summary>
        internal override Action SetRefreshing()
        {
            if (TableReference == null)
            {
                // With no table there is nothing to mark, so a no-op action is returned and
                // callers can still invoke it.
                return () => { };
            }
            else
            {
                TableReference.Refreshing = true;
                // A fresh handle is captured so the closure looks the table up again when it runs;
                // if the table is no longer attached as a live node, the flag is left alone.
                DocumentNodeHandle<DataTable> tableReference = new DocumentNodeHandle<DataTable>(TableReference);

                return () =>
                {
                    DataTable table = tableReference.AttachedLiveNode;
                    if (table != null)
                    {
                        table.Refreshing = false;
                    }
                };
            }
        }

        /// <summary>
        /// Writes the properties under the names the deserialization constructor reads, after the
        /// base class data.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, this.tableReference);
            SerializeProperty(info, context, this.producerReference);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.AddNewColumnsWhenRexecuting, addNewColumnsWhenRexecuting);
        }

        #region PropertyNames definitions

        /// <summary>
        /// Public property names for this output type; TableReference names the table cross
        /// reference.
        /// </summary>
        public abstract class PropertyNames : DataFunctionOutputImpl.PropertyNames
        {
            protected PropertyNames()
            { }

            public static readonly PropertyName TableReference = DocumentNode.PropertyNames.CreatePropertyName("TableReference");
        }

        /// <summary>
        /// Names for this class only; the re-execution flag is stored under this name as a
        /// read-only property.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            { }

            public static readonly PropertyName AddNewColumnsWhenRexecuting = DocumentNode.PropertyNames.CreatePropertyName("AddNewColumnsWhenRexecuting");
        }

        #endregion

        #region Private methods for columns output functionality

        /// <summary>
        /// Returns a result whose row count equals the table's: an unchanged clone when they
        /// already match, a union with null rows when the result is shorter, and a filtered view
        /// when it is longer.
        /// </summary>
        private CxxViewResult AdaptRowCount(DataTable dataTable, CxxViewResult original)
        {
            // compare the row count of the result columns with the row count of the datatable
            var tableRowCount = dataTable.RowCount;
            // Starts from the table's row count and then takes the count of each column in turn,
            // so the last column decides; a result with no columns keeps the table's count and is
            // cloned unchanged.
            int rowCount = tableRowCount;
            foreach (var column in original.Columns)
            {
                rowCount = column.RowValues.Count;
            }

            // For example, a 10-row table and 10-row result columns need no change; only a
            // mismatch goes on to the view building below.
            if (rowCount == tableRowCount)
            {
                // no correction needed
                return original.CloneUnderlyingView();
            }


            // NotificationService is used to notify users that the result table row count doesn't match the output columns row count.
            var notificationService = dataTable.Context.GetService<NotificationService>();

            // inform the user that an adaptation is done to the result
            if (notificationService is object)
            {
                var impl = this.Context.GetAncestor<DataFunctionImpl>(); // this is not necessarily direct parent, so need to look for the actual data function impl instance this is part of
                // The message gets the result row count, the table row count and the table name,
                // in that order.
                var info = Internal.Utilities.Localization.Format(Resources.DataFunctions_AllColumnsInAnAddColumnsOperationNeedToHaveTheSameRowCount, rowCount, tableRowCount, dataTable.Name);
                notificationService.AddInformationNotification(impl.Name, Resources.DataFunctions_AdaptingOutputColumnsToResultTableRowCount, info);
            }

            // Services needed to type-check and build the generated view, taken from this output's
            // context.
            IDataPropertyRegistry propertyRegistry = Context.GetService<DataManager>().Properties;
            GlobalMethodRegistry globalMethodRegistry = Context.GetService<GlobalMethodRegistry>();
            CxxSession cxxSession = Context.GetService<CxxSession>();
            CxxColumnManager columnMan = new CxxColumnManager(cxxSession);

            var context = new QualifiedTypeCheckContext(globalMethodRegistry, propertyRegistry, cxxSession);
            var builder = new Hub.MetadataBuilder(propertyRegistry);

            // Shorter result: for example, 7 result rows against a 10-row table give DiffRowCount
            // 3, so three null rows are appended.
            if (rowCount < tableRowCount)
            {
                int DiffRowCount = tableRowCount - rowCount;

                // need to UNION the result with null columns for the missing rows

                List<IDataPropertiesAccessor> properties = new List<IDataPropertiesAccessor>();
                foreach (var column in original.Columns)
                {
                    properties.Add(column.Properties);
                }

                // The null columns reuse each result column's properties, so both sides of the
                // union have matching column names and types.
                using (CxxViewResult nullViewResult = ColumnFactory.CreateConstantNullColumns(cxxSession, globalMethodRegistry, DiffRowCount, properties))
                {
                    StringBuilder projections = new StringBuilder(); // for the UNION
                    StringBuilder firstProjections = new StringBuilder(); // for the first of the UNION-ed sets (result columns)
                    StringBuilder secondProjections = new StringBuilder(); // for the second of the UNION-ed sets (nullColumn)
                    StringBuilder ternaryProjections = new StringBuilder(); // for the pairs of matching columns of the two sets
                    // Aliases for the two union inputs and the union itself inside the generated
                    // view text.
                    string LeftInput = "[_T1_]";
                    string RightInput = "[_T2_]";
                    string UnionInput = "[_Union_]";


                    var ViewNameA = original.View.ViewName;
                    var ViewNameB = nullViewResult.View.ViewName;

                    // Both source views must be registered with the type-check context and the
                    // metadata builder before the command is parsed and built.
                    context.Add(original.View);
                    context.Add(nullViewResult.View);
                    builder.Add(cxxSession, globalMethodRegistry, original.View, null);
                    builder.Add(cxxSession, globalMethodRegistry, nullViewResult.View, null);

                    var LeftViewEscapedIdentifier = ExpressionUtilities.EscapeIdentifier(ViewNameA);
                    var RightViewEscapedIdentifier = ExpressionUtilities.EscapeIdentifier(ViewNameB);
                    bool IsFirstColumn = true;
                    // Builds four comma-separated lists in step, one entry per result column: the
                    // column from the result view, the column from the null view, the pair of
                    // matching columns from the two inputs, and the column read from the union.
                    foreach (var column in original.Columns)
                    {
                        if (IsFirstColumn)
                            IsFirstColumn = false; // First column doesn't have "," in front of the column definition
                        else
                        {
                            firstProjections.Append(", ");
                            secondProjections.Append(", ");
                            ternaryProjections.Append(", ");
                            projections.Append(", ");
                        }
                        string columnName = ExpressionUtilities.EscapeIdentifier(column.Properties.Name);

                        Computations.Internals.Utilities.AppendEscapedIdentifier(firstProjections, columnName, LeftViewEscapedIdentifier);
                        Computations.Internals.Utilities.AppendEscapedAlias(firstProjections, columnName);
                        Computations.Internals.Utilities.AppendEscapedIdentifier(secondProjections, columnName, RightViewEscapedIdentifier);
                        Computations.Internals.Utilities.AppendEscapedAlias(secondProjections, columnName);
                        ternaryProjections.Append("(");
                        Computations.Internals.Utilities.AppendEscapedIdentifier(ternaryProjections, columnName, LeftInput);
                        ternaryProjections.Append(", ");
                        Computations.Internals.Utilities.AppendEscapedIdentifier(ternaryProjections, columnName, RightInput);
                        ternaryProjections.Append(")");
                        Computations.Internals.Utilities.AppendEscapedAlias(ternaryProjections, columnName);
                        Computations.Internals.Utilities.AppendEscapedIdentifier(projections, columnName, UnionInput);
                        Computations.Internals.Utilities.AppendEscapedAlias(projections, columnName);
                    }


                    // Placeholder 0 takes a new GUID as the view name, 1 the outer projection over
                    // the union, 2 and 4 the selects from the result view and the null view, 3, 5
                    // and 7 the aliases, 6 the matched column pairs, and 8 and 9 the escaped
                    // source view names.
                    string cmd = @"CREATE VIEW [{0}] AS SELECT {1} FROM ((SELECT {2} FROM {8}) AS {3} UNIONALL (SELECT {4} FROM {9}) AS {5} ON {6}) AS {7}";

                    // Formats with the invariant culture, parses and type-checks the command, and
                    // creates the view with the metadata built from both sources.
                    var command = CxxCreateViewResult.Create(CreateViewExpressionParsed.Create(Internal.Utilities.Localization.FormatInvariant(cmd, Guid.NewGuid().ToString(), projections, firstProjections, LeftInput, secondProjections, RightInput, ternaryProjections, UnionInput, LeftViewEscapedIdentifier, RightViewEscapedIdentifier)).CreateTypecheckedExpression(context, LeftInput), builder.Build(), cxxSession, true, null);
                    // The new view keeps the original result properties, so callers see the same
                    // columns as before padding.
                    CxxViewResult result = new CxxViewResult(command, original.ResultProperties, cxxSession, globalMethodRegistry, false, null, null);
                    return result;
                }
            }
            else
            {
                // As the RowCount of ColumnInput > RowCount of the datatable, the extra rows are filtered out
                IndexSet indexSet = new IndexSet(rowCount, false);
                indexSet.AddIndexes(tableRowCount, rowCount - tableRowCount);

                // Longer result: builds SELECT of every column FROM the result view WHERE
                // _InternalRowIndex() < table row count; for example, 12 result rows and a 10-row
                // table keep only rows whose index is below 10.
                StringBuilder cmdIndex = new StringBuilder("CREATE VIEW [");
                cmdIndex.Append(Guid.NewGuid().ToString());
                cmdIndex.Append("] AS SELECT ");

                string viewNameEsc = ExpressionUtilities.EscapeIdentifier(original.View.ViewName);

                // The first column is written without a leading comma, and every later one gets a
                // comma first.
                bool notFirstCol = false;
                foreach (var column in original.Columns)
                {
                    if (notFirstCol)
                    {
                        cmdIndex.Append(", ");
                    }
                    else
                    {
                        notFirstCol = true;
                    }
                    string colNameEsc = ExpressionUtilities.EscapeIdentifier(column.Properties.Name);
                    Computations.Internals.Utilities.AppendEscapedIdentifier(cmdIndex, colNameEsc, viewNameEsc);
                    Computations.Internals.Utilities.AppendEscapedAlias(cmdIndex, colNameEsc);
                }
                cmdIndex.Append(" FROM ");
                cmdIndex.Append(viewNameEsc);
                cmdIndex.Append(" WHERE ");
                cmdIndex.Append("_InternalRowIndex()");
                cmdIndex.Append(" < ");
                cmdIndex.Append(tableRowCount);
                string resultCmdIndex = cmdIndex.ToString();

                // Only the original view is registered here, since this filtered view reads from
                // that one source alone.
                context.Add(original.View);
                builder.Add(cxxSession, globalMethodRegistry, original.View, null);

                // Type-checks the filter command against the original view's name and builds the
                // view.
                var command = CxxCreateViewResult.Create(CreateViewExpressionParsed.Create(resultCmdIndex).CreateTypecheckedExpression(context, original.View.ViewName), builder.Build(), cxxSession, true, null);
                CxxViewResult result2 = new CxxViewResult(command, original.ResultProperties, cxxSession, globalMethodRegistry, false, null, null);

                return result2;
            }
        }

        #endregion
    }
}
