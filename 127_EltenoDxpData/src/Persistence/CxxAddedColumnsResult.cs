/*
 * Attaches copies of a view's columns to a main table and keeps the resulting table and column ids
 * until disposal. Create copies the Columns of any ProducerResult. CreateAndRemoveView copies from
 * a CxxCreateViewResult's parallel lists of ids, properties, names and origins, and then removes
 * the view's table. Every copy is added through the session's column manager, and the constructor
 * stores a clone of the main table id. Dispose removes each copied column id and then that table
 * id, and CloneWithNewProperties first clones each column id to match the removals the new
 * instance's Dispose will also make.
 */
namespace Elteno.Dxp.Data.Persistence
{
    using Elteno.Dxp.Internal.Diagnostics;
    using System.Collections.Generic;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using log4net;

    [DoNotUseOutsideAssembly]
    internal sealed class CxxAddedColumnsResult : ProducerResult
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(ProducerResult));

        /// <summary>
        /// Holds the id returned by CloneTable in the constructor, not the id that was passed in,
        /// and it is the id that Dispose removes from Tables.
        /// </summary>
        private readonly CxxTableId mainTableId;
        private readonly ResultProperties resultProperties;
        private readonly CxxSession session;
        /// <summary>
        /// Holds the ids of the columns added to the main table, in copy order. Dispose removes
        /// each of them, and CloneWithNewProperties hands them on unchanged.
        /// </summary>
        private readonly ImmutableList<CxxColumnId> columnIds;
        private readonly ImmutableList<CxxDataColumn> columns;

        private CxxAddedColumnsResult(
            CxxTableId mainTableId,
            ResultProperties resultProperties,
            CxxSession session,
            ImmutableList<CxxColumnId> columnIds,
            ImmutableList<CxxDataColumn> columns)
        {
            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.TraceFormat(log, "Cloning table {0}", mainTableId.LowLevelRepresentation);
            }

            this.resultProperties = resultProperties;
            this.session = session;
            this.columnIds = columnIds;
            this.columns = columns;
            // The table id is cloned for every instance, including those built by
            // CloneWithNewProperties. Each instance's Dispose, which removes mainTableId from
            // Tables, is therefore matched by a clone made when that instance was built.
            this.mainTableId = session.ColumnManager.CloneTable(mainTableId);
        }

        public static CxxAddedColumnsResult Create(DataTable mainTable, ProducerResult view, CxxSession session, Data.Computations.GlobalMethodRegistry globalMethodRegistry)
        {
            var columnIds = new ImmutableListBuilder<CxxColumnId>(new CxxColumnId[0]);
            var columns = new ImmutableListBuilder<CxxDataColumn>(new CxxDataColumn[0]);

            CxxColumnManager columnManager = session.ColumnManager;
            CxxTableId newTableId = mainTable.LowLevelId;

            foreach (CxxDataColumn column in view.Columns)
            {
                // AddColumnCopy returns the id of the copy in the main table. That id, not the
                // view column's id, is what the new CxxDataColumn and a later Dispose refer to.
                CxxColumnId newColumnId = columnManager.AddColumnCopy(newTableId, column.Id);
                columnIds.Add(newColumnId);
                // Properties, name and origin are taken from the view column as they are, so only
                // the id and the table differ from the source.
                columns.Add(CxxDataColumn.Create(session, globalMethodRegistry, column.Properties, newColumnId, newTableId, column.Properties.Name, column.ColumnOrigin));
            }

            return new CxxAddedColumnsResult(newTableId, view.ResultProperties, session, columnIds.Build(), columns.Build());
        }

        public static CxxAddedColumnsResult CreateAndRemoveView(DataTable mainTable, CxxCreateViewResult view, ResultProperties resultProperties, CxxSession session, Data.Computations.GlobalMethodRegistry globalMethodRegistry)
        {
            var columnIds = new ImmutableListBuilder<CxxColumnId>(new CxxColumnId[0]);
            var columns = new ImmutableListBuilder<CxxDataColumn>(new CxxDataColumn[0]);

            CxxColumnManager columnManager = session.ColumnManager;
            CxxTableId newTableId = mainTable.LowLevelId;

            // ColumnIds, Properties, ColumnNames and ColumnOrigins of the view are all read at the
            // same index i, so they must be parallel lists of at least ColumnIds.Count entries.
            for (int i = 0; i < view.ColumnIds.Count; i++)
            {
                CxxColumnId oldColumnId = view.ColumnIds[i];
                CxxColumnId newColumnId = columnManager.AddColumnCopy(newTableId, oldColumnId);
                columnIds.Add(newColumnId);
                columns.Add(CxxDataColumn.Create(session, globalMethodRegistry, view.Properties[i], newColumnId, newTableId, view.ColumnNames[i], view.ColumnOrigins[i]));
            }

            var result = new CxxAddedColumnsResult(newTableId, resultProperties, session, columnIds.Build(), columns.Build());
            // The view's table is removed only after AddColumnCopy has read every column from it
            // and the result has been built.
            session.ColumnManager.Tables.Remove(view.ViewId);
            return result;
        }

        public override CxxTableId TableId
        {
            get
            {
                return this.mainTableId;
            }
        }

        public override IList<CxxDataColumn> Columns
        {
            get
            {
                return this.columns;
            }
        }

        public override ResultProperties ResultProperties
        {
            get
            {
                return this.resultProperties;
            }
        }

        public override bool PersistFreeColumns
        {
            get
            {
                // Always false here, whatever the source view's setting was.
                return false;
            }
        }

        /// <summary>
        /// The given columns replace the column objects, but the column ids, table and result
        /// properties are kept. Both this instance and the returned one remove the same column ids
        /// in Dispose, so each id is cloned once here, and the constructor clones the table id.
        /// </summary>
        public CxxAddedColumnsResult CloneWithNewProperties(IList<CxxDataColumn> columns)
        {
            foreach (CxxColumnId columnId in this.columnIds)
            {
                this.session.ColumnManager.CloneColumn(columnId);
            }

            return new CxxAddedColumnsResult(this.mainTableId, this.resultProperties, this.session, this.columnIds, new ImmutableList<CxxDataColumn>(columns));
        }

        /// <summary>
        /// Columns are removed before the table they were added to.
        /// </summary>
        public override void Dispose()
        {
            CxxColumnManager columnManager = this.session.ColumnManager;
            foreach (CxxColumnId colId in this.columnIds)
            {
                columnManager.RemoveColumn(colId);
            }

            if (TraceLogger.IsTraceEnabled(log))
            {
                TraceLogger.TraceFormat(log, "Disposing {0}", this.mainTableId.LowLevelRepresentation);
            }

            columnManager.Tables.Remove(this.mainTableId);
        }
    }
}
