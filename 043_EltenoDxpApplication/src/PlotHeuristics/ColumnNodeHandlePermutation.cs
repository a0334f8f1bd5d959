/*
 * Holds the same per-axis column layout as a ColumnPermutation, but with every column wrapped in a
 * DocumentNodeHandle, and turns it back into a ColumnPermutation when asked. The constructor walks
 * the categorical and measure arrays axis by axis. It keeps both the axis index and the column
 * order inside each axis. The ColumnPermutation getter reverses this by reading each handle's
 * Node. New lists are built in both directions, so changing a returned permutation's lists does
 * not touch the stored handles.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.PlotHeuristics
{
    /// <summary>
    /// Keeps a column distribution including a column permutation and keeps per column permutation
    /// a document node handle to the corresponding column.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class ColumnNodeHandlePermutation
    {
        /// <summary>
        /// The array index is the axis, and each list keeps that axis's columns in permutation
        /// order; for example, cPerm[1] = [A, B] becomes handles [hA, hB] at index 1.
        /// </summary>
        private readonly List<DocumentNodeHandle<DataColumn>>[] categoricalPermutation;
        private readonly List<DocumentNodeHandle<DataColumn>>[] measurePermutation;

        /// <summary>
        /// Constructs an instance.
        /// </summary>
        /// <param name="permutation"></param>
        public ColumnNodeHandlePermutation(ColumnPermutation permutation)
        {
            var cPerm = permutation.CategoricalPermutation;
            var mPerm = permutation.MeasurePermutation;
            categoricalPermutation = new List<DocumentNodeHandle<DataColumn>>[cPerm.Length];
            for (int i = 0; i < cPerm.Length; i++)
            {
                // Select keeps the source order, and an axis with no columns becomes an empty list
                // rather than null.
                categoricalPermutation[i] = new List<DocumentNodeHandle<DataColumn>>(cPerm[i].Select(column => new DocumentNodeHandle<DataColumn>(column)));
            }
            measurePermutation = new List<DocumentNodeHandle<DataColumn>>[mPerm.Length];
            for (int i = 0; i < mPerm.Length; i++)
            {
                measurePermutation[i] = new List<DocumentNodeHandle<DataColumn>>(mPerm[i].Select(column => new DocumentNodeHandle<DataColumn>(column)));
            }          
        }

        /// <summary>
        /// Creates a column permutation.
        /// </summary>
        public ColumnPermutation ColumnPermutation
        {
            // New arrays and lists are built on every read, so each call returns a separate
            // ColumnPermutation. The locals shadow the fields, which is why the sources are read
            // through this.
            get
            {
                var categoricalPermutation = new List<DataColumn>[this.categoricalPermutation.Length];
                for (int i = 0; i < this.categoricalPermutation.Length; i++)
                {
                    categoricalPermutation[i] = new List<DataColumn>(this.categoricalPermutation[i].Select(handle => handle.Node));
                }
                var measurePermutation = new List<DataColumn>[this.measurePermutation.Length];
                for (int i = 0; i < this.measurePermutation.Length; i++)
                {
                    measurePermutation[i] = new List<DataColumn>(this.measurePermutation[i].Select(handle => handle.Node));
                }
                return new ColumnPermutation(categoricalPermutation, measurePermutation);
            }
        }
    }
}
