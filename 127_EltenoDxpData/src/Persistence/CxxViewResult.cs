/*
 * Wraps a view created in the Cxx engine as a producer result, made up of a table id, data
 * columns, result properties and optional join mapping data. The public constructor builds the
 * columns from the view, and the private one is shared by the factories and the With methods. The
 * With methods build new results over the same view id with changed column properties or a changed
 * set of columns. Lookups by name and by column signature use dictionaries built lazily from the
 * column list on first use. Dispose removes the view's table from the session's column manager,
 * and CloneUnderlyingView clones that table id without creating a new result.
 */
namespace Elteno.Dxp.Data.Persistence
{
    using System;
    using System.Collections.Generic;
    using Elteno.Dxp.Data.Collections;

    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.DataProperties;
    using Elteno.Dxp.Data.Formatters;
    using Elteno.Dxp.Data.Import;
    using Elteno.Dxp.Data.Transformations;
    using Elteno.Dxp.Data.Computations;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using System.Runtime.CompilerServices;

    using Elteno.Dxp.Internal;
    using log4net;

    /// <summary>
    /// This class wraps a view in the Cxx engine.
    /// The amount of data that is actually fetched remains the responsibility of the calling code, for example data reader classes.
    /// </summary>
    internal sealed class CxxViewResult : ProducerResult, IColumnSelectionInput
    {
        /// <summary>
        /// Supplies the view id and name and the parallel lists of column ids, names, properties
        /// and origins used by the With methods and by TryGetColumnDataTypeAllowingDifferentTypes.
        /// </summary>
        private readonly CxxCreateViewResult view;
        private readonly ResultProperties resultProperties;
        private readonly CxxSession session;
        /// <summary>
        /// The list given at construction is stored as is, not copied, and Columns returns this
        /// list.
        /// </summary>
        private readonly List<CxxDataColumn> columns;
        /// <summary>
        /// This is the only field that can change after construction, through
        /// SetPersistFreeColumns.
        /// </summary>
        private bool persistFreeColumns;
        /// <summary>
        /// Maps each column signature to its position in Columns, and is built on the first
        /// signature lookup.
        /// </summary>
        private readonly Lazy<Dictionary<DataColumnSignature, int>> signatureToIndex;
        /// <summary>
        /// Maps each column name to its column, and is built on the first use of the indexer.
        /// </summary>
        private readonly Lazy<Dictionary<string, CxxDataColumn>> nameMap;
        private readonly CxxColumnId joinMappingColumnId;
        private readonly ColumnOrigin joinMappingOrigin;
        
        static readonly ILog log = LogManager.GetLogger(typeof(ProducerResult));

        /// <summary>
        /// Columns are created from the view with the given registry. The free-column flag and the
        /// join mapping values default to false and null.
        /// </summary>
        public CxxViewResult(
            CxxCreateViewResult view,
            ResultProperties resultProperties,
            CxxSession session,
            GlobalMethodRegistry globalMethodRegistry,
            bool persistFreeColumns = false,
            CxxColumnId joinMappingColumnId = null,
            ColumnOrigin joinMappingOrigin = null)
            : this(view, resultProperties, session, view.CreateColumns(session, globalMethodRegistry), persistFreeColumns, joinMappingColumnId, joinMappingOrigin)
        {
        }

        private CxxViewResult(
            CxxCreateViewResult view,
            ResultProperties resultProperties,
            CxxSession session,
            List<CxxDataColumn> columns,
            bool persistFreeColumns,
            CxxColumnId joinMappingColumnId,
            ColumnOrigin joinMappingOrigin)
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Adding CxxViewResult {0} with id {1}", view.ViewName, view.ViewId.LowLevelRepresentation);
            }

            this.view = view;
            this.resultProperties = resultProperties;
            this.columns = columns;
            this.persistFreeColumns = persistFreeColumns;
            this.session = session;

            // The delegate captures the columns parameter, which is the same list as this.columns.
            // Dictionary.Add throws when two columns share a name, so such a result fails on its
            // first indexer use, not here.
            this.nameMap = new Lazy<Dictionary<string, CxxDataColumn>>(delegate 
            {
                var result = new Dictionary<string, CxxDataColumn>();
                foreach (var c in columns)
                {
                    result.Add(c.Properties.Name, c);
                }
                return result;
            });

            // SignaturesGenerator walks Columns in order, so each stored index is a position in
            // Columns.
            this.signatureToIndex = new Lazy<Dictionary<DataColumnSignature, int>>(() => DataRowReaderColumnCollection.CreateSignatureToIndex(this.SignaturesGenerator));

            this.joinMappingColumnId = joinMappingColumnId;
            this.joinMappingOrigin = joinMappingOrigin;
        }

        public int RowCount
        {
            get
            {
                // With no columns there is no column to ask, so the count is 0. Otherwise the
                // first column's row count stands for the whole view.
                if (this.Columns.Count == 0)
                {
                    return 0;
                }

                return this.Columns[0].RowCount;
            }
        }

        public override CxxTableId TableId
        {
            get
            {
                // The view id serves as the table id, and it is the same id that Dispose removes
                // and CloneUnderlyingView clones.
                return view.ViewId;
            }
        }

        public override IList<CxxDataColumn> Columns
        {
            get
            {
                return columns;
            }
        }

        public override ResultProperties ResultProperties
        {
            get
            {
                return resultProperties;
            }
        }

        public override bool PersistFreeColumns
        {
            get
            {
                return this.persistFreeColumns;
            }
        }

        public CxxCreateViewResult View
        {
            get { return this.view; }
        }

        public CxxSession Session
        {
            get { return this.session; }
        }

        public CxxColumnId JoinMappingColumnId
        {
            get { return this.joinMappingColumnId; }
        }

        public ColumnOrigin JoinMappingOrigin
        {
            get { return this.joinMappingOrigin; }
        }

        public static CxxViewResult CreateEmpty(CxxSession session, GlobalMethodRegistry globalMethodRegistry)
        {
            // Backed by a new empty table. The result properties, free-column flag and join
            // mapping all take their empty defaults.
            return new CxxViewResult(CxxCreateViewResult.CreateEmptyTable(session), new ResultProperties(), session, globalMethodRegistry, false, null, null);
        }

        public static CxxViewResult CreateEmpty(CxxSession session, GlobalMethodRegistry globalMethodRegistry, ResultProperties resultProperties)
        {
            return new CxxViewResult(CxxCreateViewResult.CreateEmptyTable(session), resultProperties, session, globalMethodRegistry, false, null, null);
        }

        public static CxxViewResult CreateExistingEmpty(CxxSession session, GlobalMethodRegistry globalMethodRegistry, CxxTableId id, ResultProperties resultProperties)
        {
            // Wraps the table that already has the given id instead of creating a new table.
            return new CxxViewResult(CxxCreateViewResult.CreateExistingEmptyTable(id), resultProperties, session, globalMethodRegistry, false, null, null);
        }

        public static CxxViewResult CreateSingleTableFromUnownedColumns(CxxSession session, GlobalMethodRegistry globalMethodRegistry, IList<CxxDataColumn> dataColumns, ResultProperties resultProperties)
        {
            // A new GUID string is passed along with the columns, so each call passes a different
            // value.
            return new CxxViewResult(CxxCreateViewResult.CreateSingleTableFromUnownedColumns(session, Guid.NewGuid().ToString(), dataColumns), resultProperties, session, globalMethodRegistry, false, null, null);
        }

        /// <summary>
        /// Properties are matched to columns by position, so newColumnProperties[i] goes to the
        /// i-th column, and the list needs at least as many entries as there are columns. The
        /// returned result keeps the same view id, session, free-column flag and join mapping.
        /// </summary>
        public CxxViewResult WithNewProperties(ImmutableList<ImmutableDataColumnProperties> newColumnProperties, ResultProperties newResultProperties)
        {
            var newColumns = new List<CxxDataColumn>();
            int i = 0;
            foreach (var column in this.columns)
            {
                newColumns.Add(column.WithNewProperties(newColumnProperties[i]));
                i++;
            }
            CxxCreateViewResult newView = this.view.WithNewProperties(newColumnProperties);
            return new CxxViewResult(newView, newResultProperties, session, newColumns, this.persistFreeColumns, joinMappingColumnId, joinMappingOrigin);
        }

        public CxxViewResult CreateLimitedCopy(uint numberOfRows, GlobalMethodRegistry globalMethodRegistry)
        {
            // The limit and the current columns go to the view's CreateLimitedCopy. This result's
            // free-column flag and join mapping are not carried over and become false and null.
            var newView = view.CreateLimitedCopy(numberOfRows, globalMethodRegistry, session, columns);
            return new CxxViewResult(newView, resultProperties, session, globalMethodRegistry, false, null, null);
        }

        /// <summary>
        /// Keeps newColumns as the column list in their given order. The view metadata is rebuilt
        /// from those of the view's ids that appear in newColumns, in view order.
        /// </summary>
        public CxxViewResult WithUpdatedColumns(IList<CxxDataColumn> newColumns)
        {
            Dictionary<CxxColumnId, CxxDataColumn> dictionary = new Dictionary<CxxColumnId, CxxDataColumn>();
            foreach (var newColumn in newColumns)
            {
                // Dictionary.Add throws if two of the new columns share an id.
                dictionary.Add(newColumn.Id, newColumn);
            }
            ImmutableListBuilder<string> names = new ImmutableListBuilder<string>(new string[0]);
            var newIds = new ImmutableListBuilder<CxxColumnId>(new CxxColumnId[0]);
            var newProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>(new ImmutableDataColumnProperties[0]);
            var newOrigins = new ImmutableListBuilder<ColumnOrigin>(new ColumnOrigin[0]);

            // For example, view ids [A, B, C] with newColumns [C, A] give view metadata for A and
            // then C, and Columns [C, A]. B is dropped, and a new column whose id is not in the
            // view appears only in Columns.
            for (int i = 0; i < view.ColumnIds.Count; i++)
            {
                CxxColumnId viewColId = view.ColumnIds[i];
                CxxDataColumn newColumn;
                if (dictionary.TryGetValue(viewColId, out newColumn))
                {
                    names.Add(newColumn.Properties.Name);
                    newIds.Add(viewColId);
                    newProperties.Add(newColumn.Properties);
                    newOrigins.Add(newColumn.ColumnOrigin);
                }
            }

            // The view name, view id, info codes and error codes are kept, so the result still
            // refers to the same view table.
            var newCxxView = new CxxCreateViewResult(view.ViewName, view.ViewId, names.Build(), newIds.Build(), newProperties.Build(), newOrigins.Build(), view.InfoCodes, view.ErrorCodes);
            return new CxxViewResult(newCxxView, resultProperties, session, new List<CxxDataColumn>(newColumns), persistFreeColumns, joinMappingColumnId, joinMappingOrigin);
        }

        public CxxViewResult CloneUnderlyingView()
        {
            // The id returned by CloneTable is not kept, and the method returns this same instance
            // with its TableId unchanged.
            CxxColumnManager cm = this.Session.ColumnManager;
            cm.CloneTable(this.View.ViewId);
            return this;
        }

        public override void Dispose()
        {
            if (log.IsDebugEnabled)
            {
                log.DebugFormat("Disposing view {0} with id {1}", view.ViewName, view.ViewId.LowLevelRepresentation);
            }

            // Only the view's table is removed here, and the columns are not disposed.
            this.Session.ColumnManager.Tables.Remove(this.View.ViewId);
        }

        internal void SetPersistFreeColumns(bool p)
        { 
            persistFreeColumns = p;
        }

        public bool TryGetColumn(DataColumnSignature dcs, out CxxDataColumn column)
        {
            // Uses MatchBehavior.DataTypeMustMatch, unlike
            // TryGetColumnDataTypeAllowingDifferentTypes, which uses MatchBehavior.Default.
            var indexMap = this.signatureToIndex.Value;

            int index;
            if (DataRowReaderColumnCollection.TryGetColumn(dcs, DataColumnSignature.MatchBehavior.DataTypeMustMatch, ref indexMap, this.SignaturesGenerator, out index))
            {
                // The index is a position in Columns because the map was built from
                // SignaturesGenerator.
                column = this.Columns[index];
                return true;
            }

            column = null;
            return false;
        }

        bool IColumnSelectionInput.TryGetColumn<T>(DataColumnSignature dcs, out T column)
        {
            CxxDataColumn dc;
            if (TryGetColumn(dcs, out dc))
            {
                // The cast through object throws InvalidCastException when T is not a type that a
                // CxxDataColumn can be cast to.
                column = (T)(object)dc;
                return true;
            }

            column = default(T);
            return false;
        }

        /// <summary>
        /// Yields one signature per column in Columns order. The order matters because the indexes
        /// in the signature map are read back as positions.
        /// </summary>
        IEnumerable<DataColumnSignature> SignaturesGenerator()
        {
            foreach (var column in this.Columns)
            {
                yield return new DataColumnSignature(column);
            }
        }

        List<T> IColumnSelectionInput.FindAll<T>(string expression)
        {
            var result = new List<T>();
            foreach (var dc in SearchableCollection.FindAll(expression, this.Columns))
            {
                // Each match is cast to T through object, so a T that a column cannot be cast to
                // throws InvalidCastException.
                result.Add((T)(object)dc);
            }

            return result;
        }

        public bool TryGetColumnDataTypeAllowingDifferentTypes(DataColumnSignature dataColumnSignature, out DataType columnDataType, out IDataFormatter formatter)
        {
            var dictionary = this.signatureToIndex.Value;

            int dictionaryIndex;
            if (!DataRowReaderColumnCollection.TryGetColumn(
                dataColumnSignature, 
                DataColumnSignature.MatchBehavior.Default,
                ref dictionary,
                this.SignaturesGenerator,
                out dictionaryIndex))
            {
                columnDataType = null;
                formatter = null;
                return false;
            }

            // The index is taken from the signatures of Columns but is used to read
            // view.Properties, so it relies on both lists being in the same order.
            var columnProp = this.view.Properties[dictionaryIndex];
            columnDataType = columnProp.DataType;
            formatter = columnProp.Formatter;

            return true;
        }

        public CxxDataColumn this[string name]
        {
            get 
            { 
                // Throws KeyNotFoundException when no column has this name, as the Dictionary
                // indexer does.
                return nameMap.Value[name];
            }
        }
    }
}
