using System;
using System.Collections.Generic;
using System.Collections;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A collection of <see cref="DataRowReaderColumn">DataRowReaderColumn</see> objects. Columns with the same name are allowed but
    /// some search operations will not find later columns with the same name as an earlier. Read-only.
    /// </summary>
    [ApiVersion("2.1.0")]
    public sealed class DataRowReaderColumnCollection : IEnumerable<DataRowReaderColumn>
    {
        private Dictionary<string, int> columnNameToIndex;
        private List<SearchableColumnProperties> searchableColumnProperties;
        private Dictionary<DataColumnSignature, int> signatureToIndex;

        private readonly List<DataRowReaderColumn> columns;

        internal DataRowReaderColumnCollection(IEnumerable<DataRowReaderColumn> columns, PartialDataLoadReport loadReport)
        {
            // Duplicate names are made unique here, so the columns end up with distinct names
            // after construction. With a load report, each rename is also reported as a warning.
            UniqueNameGenerator nameGenerator = new UniqueNameGenerator(null);
            // The list is a copy, but the column objects are shared. SetName renames the caller's
            // columns in place.
            this.columns = new List<DataRowReaderColumn>(columns);
            foreach (DataRowReaderColumn column in this.columns)
            {
                //this looks strange as we both check for a warning message and create a unique name. But if loadReport is not null we
                //want to do both.
                if (loadReport != null)
                {                    
                    column.SetName(nameGenerator.CreateUniqueNameWithRenamedColumnwarning(column.Name, loadReport));
                }
                else
                {
                    column.SetName(nameGenerator.CreateUniqueName(column.Name));
                }
            }

        }

        /// <summary>
        /// Gets the number of columns in the collection.
        /// </summary>
        [ApiVersion("2.1.0")]
        public int Count
        {
            [ApiVersion("2.1.0")]
            get { return columns.Count; }
        }

        /// <summary>
        /// Get a column at a certain zero-based index.
        /// </summary>
        public DataRowReaderColumn this[int index]
        {
            [ApiVersion("2.1.0")]
            get
            {
                Robustness.ValidateArgumentIndex("index", Count, index);
                return columns[index];
            }
        }

        /// <summary>
        /// Get a column by name. If multiple columns exists with the same name, the first one added will
        /// be returned. All columns will later have unique names.
        /// </summary>
        public DataRowReaderColumn this[string name]
        {
            [ApiVersion("2.1.0")]
            get
            {
                Robustness.ValidateArgumentNotNullOrEmptyString("name", name);

                int index = GetIndex(name);
                if (index == -1)
                {
                    throw new ArgumentException(Localization.FormatInvariant("The column '{0}' could not be found.", name));
                }
                return columns[index];
            }
        }

        [DoNotUseOutsideAssembly]
        internal int GetIndex(string columnName)
        {
            Robustness.ValidateArgumentNotNull("columnName", columnName);

            // The name index is built on the first lookup and then cached for the life of the
            // collection.
            if (columnNameToIndex == null)
            {
                columnNameToIndex = new Dictionary<string, int>();
                int index = 0;
                foreach (DataRowReaderColumn column in this)
                {
                    string name = column.Name;
                    // Only the first column with a given name is entered.
                    if (!columnNameToIndex.ContainsKey(name))
                    {
                        columnNameToIndex.Add(name, index++);
                    }
                }
            }

            int value;
            if (!columnNameToIndex.TryGetValue(columnName, out value))
            {
                return -1;
            }
            return value;
        }


        /// <summary>
        /// Finds all columns whose column properties meet the search expression. More about column search
        /// expressions can be found in <see cref="SearchableColumnProperties">SearchableColumnProperties</see>.
        /// </summary>
        /// <param name="searchExpression">The column search expression to search with.</param>
        /// <returns>The found columns in order of appearance.</returns>
        [ApiVersion("2.1.0")]
        public ICollection<DataRowReaderColumn> FindAll(string searchExpression)
        {
            Robustness.ValidateArgumentNotNull("searchExpression", searchExpression);

            // The searchable snapshot is built once, on first use, and reused by later searches.
            if (searchableColumnProperties == null)
            {
                searchableColumnProperties = new List<SearchableColumnProperties>();
                int index = 0;
                foreach (DataRowReaderColumn column in this)
                {
                    searchableColumnProperties.Add(new SearchableColumnProperties(index, column.Name, column.DataType, column.Properties));
                    index++;
                }
            }

            List<DataRowReaderColumn> columns = new List<DataRowReaderColumn>();
            foreach (SearchableColumnProperties property in SearchableCollection.FindAll(searchExpression, searchableColumnProperties))
            {
                // Found entries are mapped back through the bounds-checked indexer, in the order
                // the search returns them.
                columns.Add(this[property.Index]);
            }
            return columns;
        }

        private bool TryGetColumn(DataColumnSignature dataColumnSignature, DataColumnSignature.MatchBehavior matchBehavior, out DataRowReaderColumn column)
        {
            int index;
            if (!TryGetColumn(dataColumnSignature, matchBehavior, ref signatureToIndex, () => GetDataColumnSignatures(), out index))
            {
                column = null;
                return false;
            }

            column = this[index];
            return true;
        }


        /// <summary>
        /// When signatures repeat, the first one wins. The index still advances on every signature,
        /// so stored values match list positions.
        /// </summary>
        internal static Dictionary<DataColumnSignature, int> CreateSignatureToIndex(Func<IEnumerable<DataColumnSignature>> sigsGenerator)
        {
            Dictionary<DataColumnSignature, int> dictionary = new Dictionary<DataColumnSignature, int>();
            int index = 0;
            
            foreach (DataColumnSignature sig in sigsGenerator())
            {
                if(!dictionary.ContainsKey(sig))
                {
                    dictionary.Add(sig, index);
                }
                index++;
            }
            return dictionary;
        }

        /// <summary>
        /// Passing the cache by ref lets each caller keep its own lazily built dictionary between
        /// calls. The generator runs only when that cache is still null.
        /// </summary>
        internal static bool TryGetColumn(DataColumnSignature dataColumnSignature, DataColumnSignature.MatchBehavior matchBehavior, ref Dictionary<DataColumnSignature, int> signatureToIndex, Func<IEnumerable<DataColumnSignature>> sigsGenerator, out int columnIndex)
        {
            if (signatureToIndex == null )
            {
                signatureToIndex = CreateSignatureToIndex(sigsGenerator);
            }

            // First just try to find an exact match
            if (signatureToIndex.TryGetValue(dataColumnSignature, out columnIndex))
            {
                return true;
            }

            //Then try to match according to the match behavior
            Dictionary<DataColumnSignature, DataColumnSignature> matches;
            // The fallback matches one requested signature against all known signatures, using the
            // given behavior.
            DataColumnSignature.Match(new DataColumnSignature[] { dataColumnSignature }, signatureToIndex.Keys, matchBehavior, out matches);
            DataColumnSignature matchedSignature;
            if (matches.TryGetValue(dataColumnSignature, out matchedSignature) && signatureToIndex.TryGetValue(matchedSignature, out columnIndex))
            {
                return true;
            }

            // On failure the index is set to Int32.MinValue, which is not a valid position.
            columnIndex = Int32.MinValue;
            return false;
        }

        private IEnumerable<DataColumnSignature> GetDataColumnSignatures()
        {
            foreach (DataRowReaderColumn column in columns)
            {
                yield return new DataColumnSignature(column);
            }
        }

        /// <summary>
        /// Returns a column that fulfills the requirements provided by the <see cref="DataColumnSignature">DataColumnSignature</see>.
        /// </summary>
        /// <param name="dataColumnSignature">The signature specifying what the returned column should be.</param>
        /// <param name="column">The column, if was one found.</param>
        /// <returns>If the column was found</returns>
        [ApiVersion("2.1.0")]
        public bool TryGetColumn(DataColumnSignature dataColumnSignature, out DataRowReaderColumn column)
        {
            // The data types must match, so a same-named column of another type is not returned.
            return TryGetColumn(dataColumnSignature, DataColumnSignature.MatchBehavior.DataTypeMustMatch, out column);

        }

        /// <summary>
        /// Returns a column that fulfills the requirements provided by the <see cref="DataColumnSignature">DataColumnSignature</see>.
        /// This variant of the method allows the search to match columns that have the same external ID (if they have one),
        /// and if not the same name, to also match the requested column even if the values data type differs.
        /// </summary>
        /// <param name="dataColumnSignature">The signature specifying what the returned column should be.</param>
        /// <param name="column">The column, if was one found.</param>
        /// <returns>If the column was found.</returns>
        [ApiVersion("3.2.0")]
        public bool TryGetColumnAllowingDifferentTypes(DataColumnSignature dataColumnSignature, out DataRowReaderColumn column)
        {
            // The default behavior can match by external id or name even when the data type
            // differs.
            return TryGetColumn(dataColumnSignature, DataColumnSignature.MatchBehavior.Default, out column);
        }

        /// <summary>
        /// Returns a column with the requested name.
        /// </summary>
        /// <param name="columnName">The name of the column.</param>
        /// <param name="column">The column, if was one found.</param>
        /// <returns>If the column was found.</returns>
        [ApiVersion("3.1.0")]
        public bool TryGetColumn(string columnName, out DataRowReaderColumn column)
        {
            // Null or empty input returns false here, where the string indexer would throw.
            if (string.IsNullOrEmpty(columnName))
            {
                column = null;
                return false;
            }

            int index = GetIndex(columnName);

            if (index < 0)
            {
                column = null;
                return false;
            }

            column = this[index];
            return true;
        }

        /// <summary>
        /// Gets an <see cref="IEnumerator{T}">IEnumerator</see> that enumerates the columns in this collection in order of appearance.
        /// </summary>
        /// <returns>An <see cref="IEnumerator{T}">IEnumerator</see> object.</returns>
        [ApiVersion("2.1.0")]
        public IEnumerator<DataRowReaderColumn> GetEnumerator()
        {
            // Columns are yielded by position, in order of appearance.
            for (int i = 0; i < Count; i++)
            {
                yield return columns[i];
            }
        }

        [ApiVersion("2.1.0")]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
