/*
 * Caches one values column and one lazily built list comparer for each distinct pair of data type
 * and values array, so heuristics that use the same values share them. GetColumn and GetComparer
 * both go through GetEntry, so a column and a comparer asked for with the same values come from
 * the same cached entry. Dispose removes every cached column's table from the session's column
 * manager and empties the cache, so entries are created again if requested later.
 */
using System;
using Elteno.Dxp.Framework.Services;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.ColumnHeuristics
{
    /// <summary>
    /// Storage for caching columns and data structures that are shared between different heuristics.
    /// </summary>
    [DoNotUseOutsideAssemblyAttribute]
    internal sealed class ColumnHeuristicsStorage : IDisposableService
    {
        private readonly CxxSession session;

        private readonly GlobalMethodRegistry globalMethodRegistry;

        /// <summary>
        /// Keyed by a hash of the data type and the values only; the origin is not part of the key,
        /// so the first caller's origin is the one stored with the column.
        /// </summary>
        private readonly ConcurrentDictionary<HashValue, Tuple<CxxDataColumn, Lazy<DataComparer>>> storage;

        public ColumnHeuristicsStorage(CxxSession session, GlobalMethodRegistry globalMethodRegistry)
        {
            this.session = session;
            this.globalMethodRegistry = globalMethodRegistry;
            storage = new ConcurrentDictionary<HashValue, Tuple<CxxDataColumn, Lazy<DataComparer>>>();
        }

        public CxxDataColumn GetColumn<T>(T[] values, DataType dataType, ColumnOrigin valuesOrigin)
        {
            var entry = GetEntry(values, dataType, valuesOrigin);
            return entry.Item1;
        }

        public Lazy<DataComparer> GetComparer<T>(T[] values, DataType dataType, ColumnOrigin valuesOrigin)
        {
            var entry = GetEntry(values, dataType, valuesOrigin);
            return entry.Item2;
        }

        public void Dispose()
        {
            var manager = session.ColumnManager;
            foreach (var entry in storage)
            {
                // Each cached column lives in its own session table, which is removed here by its
                // table id.
                manager.Tables.Remove(entry.Value.Item1.TableId);
            }

            storage.Clear();
        }

        private Tuple<CxxDataColumn, Lazy<DataComparer>> GetEntry<T>(T[] values, DataType dataType, ColumnOrigin valuesOrigin)
        {
            var builder = HashValueBuilder.CreateHashValueBuilder();
            builder.Add(dataType);
            builder.AddArray(values);
            var key = builder.Build();
            // The factory runs only when the key is absent, so a repeated values array reuses the
            // existing column and comparer.
            return storage.GetOrAdd(key, hv => CreateEntry(values, dataType, valuesOrigin));
        }

        private Tuple<CxxDataColumn, Lazy<DataComparer>> CreateEntry<T>(T[] values, DataType dataType, ColumnOrigin valuesOrigin)
        {
            // A new GUID string names each column, so cached columns never clash by name.
            var column = ColumnFactory.CreateColumn(session, globalMethodRegistry, values, new IndexSet(values.Length, false), dataType, dataType.DefaultProperties, Guid.NewGuid().ToString(), valuesOrigin);

            // The comparer is built on first access to Value; arrays implement IList<T>, so the
            // cast holds.
            var comparer = new Lazy<DataComparer>(() => new ListComparer<T>((IList<T>)values, dataType));

            return Tuple.Create(column, comparer);
        }
    }
}
