/*
 * Describes a table from declared column names, types and properties without any row data, so
 * expressions can be type-checked against it. Columns are added through AddColumn, which wraps
 * each in a read-only ColumnHandle and records it in both a name lookup and an ordered list. The
 * indexers, Contains, TryGetColumn, ColumnCount and FindAll all read those two collections.
 * Registries and the session are fetched from the service provider on every property read.
 * Anything that needs real data, such as previews, hierarchies and row values, throws instead.
 */
namespace Elteno.Dxp.Data
{
    using System;
    using System.Collections.Generic;
    using Cxx;
    using Columns;
    using Computations;
    using Internal.Utilities;
    using Collections;
    using DataProperties;
    using Framework.Services;
    using Transformations;

    /// <summary>
    /// This class represents a data table that is faked with known column properties
    /// but still without setting the actual values.
    /// 
    /// This is intended to be used with expressions queries that test the expression
    /// expression but do not actually need real values.
    /// </summary>
    internal sealed class FakeDataTable : IDataTable
    {
        /// <summary>
        /// Source of the method registries, property registry and session; each read of those
        /// properties asks it again and nothing is cached.
        /// </summary>
        private readonly IServiceProvider serviceProvider;
        private readonly string tableName;
        /// <summary>
        /// Name lookup behind the string indexer, Contains and TryGetColumn; it uses the default
        /// string comparer, so names are case-sensitive.
        /// </summary>
        private readonly Dictionary<string, ColumnHandle> columnNameToColumn = new Dictionary<string, ColumnHandle>();
        /// <summary>
        /// Keeps columns in the order AddColumn was called, for the integer indexer, ColumnCount
        /// and FindAll; it holds the same handles as the dictionary.
        /// </summary>
        private readonly List<ColumnHandle> columns = new List<ColumnHandle>();

        public FakeDataTable(IServiceProvider serviceProvider, string tableName)
        {
            this.tableName = tableName;
            this.serviceProvider = serviceProvider;
        }

        public string Name => this.tableName;

        public int ColumnCount => this.columns.Count;

        public IMethodRegistry MethodRegistry => (LicensedMethodRegistry)this.serviceProvider.GetService(typeof(LicensedMethodRegistry));

        public bool SupportsUnaggregatedQueries => true;

        public GlobalMethodRegistry GlobalMethodRegistry => this.serviceProvider.GetService<GlobalMethodRegistry>();

        public IDataPropertyRegistry PropertyRegistry => (IDataPropertyRegistry)this.serviceProvider.GetService(typeof(IDataPropertyRegistry));

        public CxxSession CxxSession => (CxxSession)this.serviceProvider.GetService(typeof(CxxSession));

        public IDataColumn this[string name]
        {
            // Throws KeyNotFoundException for an unknown name; call TryGetColumn or Contains when
            // the name may be absent.
            get { return this.columnNameToColumn[name]; }
        }

        public IDataColumn this[int index]
        {
            // Valid indexes run from 0 to ColumnCount - 1 in the order columns were added;
            // anything else makes the list throw ArgumentOutOfRangeException.
            get { return this.columns[index]; }
        }

        public bool Contains(string name)
        {
            return this.columnNameToColumn.ContainsKey(name);
        }

        public IEnumerable<IDataColumn> FindAll(string searchString)
        {
            // Iterator method, so the search runs only when the result is enumerated.
            foreach (ColumnHandle ch in SearchableCollection.FindAll(searchString, this.columns))
            {
                yield return ch;
            }
        }

        PreviewTable IDataTable.CreatePreviewTable(int requestedRowCountHint)
        {
            throw ExceptionHelper.NotSupported("Not supported.");
        }

        public bool TryGetColumn(string name, out IDataColumn column)
        {
            ColumnHandle c;
            if (!this.columnNameToColumn.TryGetValue(name, out c))
            {
                column = null;
                return false;
            }

            column = c;
            return true;
        }

        public bool IsValidColumnName(string name)
        {
            // Every name is accepted here; a repeated name is only rejected when AddColumn tries
            // to store it.
            return true;
        }

        public void AddColumn(string name, DataType dataType, DataColumnProperties properties)
        {
            var columnHandle = new ColumnHandle(name, dataType, properties);
            // Dictionary.Add throws ArgumentException for a repeated name, and because it runs
            // before the list add, a failed call leaves both collections unchanged.
            this.columnNameToColumn.Add(name, columnHandle);
            this.columns.Add(columnHandle);
        }

        private sealed class ColumnHandle : IDataColumn, INamable
        {
            private readonly DataColumnProperties newProperties;

            public ColumnHandle(string name, DataType dataType, DataColumnProperties properties)
            {
                // Name and data type come from the arguments and override whatever the given
                // properties hold.
                DataColumnProperties newProperties = new DataColumnProperties(properties, false)
                {
                    Name = name,
                    DataType = dataType,
                    ColumnType = DataColumnType.Imported
                };
                // Locks the properties so the column's description stays as built.
                newProperties.SetReadOnly(true);

                // Needed to consider a column to be non-computed (hence valid as 
                // argument in methods like Max or Sum that do not accept computed columns).
                this.newProperties = newProperties;
            }

            public DataColumnProperties Properties => this.newProperties;

            /// <summary>
            /// Hierarchy and row values need real data, so both throw if read.
            /// </summary>
            public DataHierarchy Hierarchy => throw ExceptionHelper.NotImplemented("Should not be called.");

            public DataValueCollection RowValues => throw ExceptionHelper.NotImplemented("Should not be called.");

            /// <summary>
            /// Reads the name back from the properties, so it equals the name passed to AddColumn.
            /// </summary>
            public string Name => this.Properties.Name;
        }
    }
}
