/*
 * Pairs a row reader for a recommendation preview with a record of which columns hold original
 * rows and which hold added rows. Disposing the table disposes the reader. Information keeps the
 * two row counts and two lists of column indexes, which are filled through its internal Add
 * methods. Each enumeration maps every stored index to the row range of its part, with original
 * rows first and added rows directly after.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataRecommendations
{
    [DoNotUseOutsideAssembly]
    internal class RecommendationPreviewTable : IDisposable
    {
        private readonly DataRowReader dataRowReader;
        private readonly Information information;

        public RecommendationPreviewTable(DataRowReader reader, Information information)
        {
            this.dataRowReader = reader;
            this.information = information;
        }

        public DataRowReader Reader { get { return this.dataRowReader; } }

        public Information PreviewInformation { get { return this.information; } }

        /// <summary>
        /// The reader's lifetime ends with the table; it must not be read after this call.
        /// </summary>
        public void Dispose()
        {
            this.dataRowReader.Dispose();
        }

        public class Information
        {
            private readonly int originalRowCount;
            private readonly int addedRowCount;
            private readonly List<int> containsOriginalDataForColumn;
            private readonly List<int> containsAddedDataForColumn;

            internal Information(int originalRowCount, int addedRowCount)
            {
                this.originalRowCount = originalRowCount;
                this.addedRowCount = addedRowCount;

                this.containsOriginalDataForColumn = new List<int>();
                this.containsAddedDataForColumn = new List<int>();
            }

            /// <summary>
            /// Lazily yields each recorded column with the same range, 0 to originalRowCount − 1.
            /// With 3 original rows, every pair carries 0..2.
            /// </summary>
            public IEnumerable<Pair<int, Range<int>>> ColumnsWithOriginalData()
            {
                Range<int> range = new Range<int>(0, this.originalRowCount - 1);
                foreach (int index in containsOriginalDataForColumn)
                    yield return new Pair<int, Range<int>>(index, range);
            }

            public IEnumerable<Pair<int, Range<int>>> ColumnsWithAddedData()
            {
                // Added rows follow the original ones. With 3 original rows and 2 added rows, the
                // range is 3..4.
                Range<int> range = new Range<int>(this.originalRowCount, this.originalRowCount + addedRowCount - 1);
                foreach (int index in containsAddedDataForColumn)
                    yield return new Pair<int, Range<int>>(index, range);
            }

            /// <summary>
            /// Duplicates are kept, so a column added twice is yielded twice.
            /// </summary>
            internal void AddContainsOriginalData(int columnIndex)
            {
                this.containsOriginalDataForColumn.Add(columnIndex);
            }

            internal void AddContainsAddedData(int columnIndex)
            {
                this.containsAddedDataForColumn.Add(columnIndex);
            }
        }
    }
}
