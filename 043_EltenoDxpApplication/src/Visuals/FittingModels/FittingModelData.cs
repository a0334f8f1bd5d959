using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.CurveFit;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{
    /// <summary>
    /// Represents the data to the fitting model.
    /// </summary>
    [ApiVersion("2.1.0")]
    public sealed class FittingModelData : ICurveFitData
    {
        private readonly FittingModel fittingModel;
        private readonly int category;
        private readonly CxxTemporaryStorage storage;
        /// <summary>
        /// Holds the x cursor, x origin, y cursor and y origin, built together on first use.
        /// </summary>
        private readonly Lazy<Tuple<DataValueCursor<double>, ColumnOrigin, DataValueCursor<double>, ColumnOrigin>> xyCursors;

        [DoNotUseOutsideAssembly]
        internal FittingModelData(FittingModel fittingModel, int category, CxxTemporaryStorage storage)
        {
            this.fittingModel = fittingModel;
            this.category = category;
            this.storage = storage;
            // The cursors are fetched lazily, so a model that never reads the data does no row
            // work.
            this.xyCursors = new Lazy<Tuple<DataValueCursor<double>, ColumnOrigin, DataValueCursor<double>, ColumnOrigin>>(CreateCursors);
        }

        /// <summary>
        /// Creates a cursor for row x-values.
        /// </summary>
        [ApiVersion("2.1.0")]
        public DataValueCursor<double> CreateXCursor()
        {
            // Every call returns the same cached cursor, not a new one.
            return xyCursors.Value.Item1;
        }

        /// <summary>
        /// Creates a cursor for row y-values.
        /// </summary>
        [ApiVersion("2.1.0")]
        public DataValueCursor<double> CreateYCursor()
        {
            // Every call returns the same cached cursor, just as CreateXCursor does.
            return xyCursors.Value.Item3;
        }

        internal ColumnOrigin GetXOrigin()
        {
            return xyCursors.Value.Item2;
        }

        internal ColumnOrigin GetYOrigin()
        {
            return xyCursors.Value.Item4;
        }

        /// <summary>
        /// Provides an enumeration of DataRow objects from the rows in the data.
        /// </summary>
        /// <param name="valueCursors">The value cursors that are to be used for the rows.</param>
        /// <returns>A set of rows in the table.</returns>
        /// <remarks>An exception is thrown if rows belong to different tables.</remarks>
        [ApiVersion("2.1.0")]
        public IEnumerable<DataRow> GetRows(params DataValueCursor[] valueCursors)
        {
            // Each call wraps the supplied cursors in a new row cursor.
            return new DataRowCursor(valueCursors);
        }

        [DoNotUseOutsideAssembly]
        internal string Rows3
        {
            get
            {
                return fittingModel.GetCategoryRows3(category);
            }
        }

        [DoNotUseOutsideAssembly]
        internal int Category
        {
            get { return category; }
        }

        private Tuple<DataValueCursor<double>, ColumnOrigin, DataValueCursor<double>, ColumnOrigin> CreateCursors()
        {
            // Reads the x and y values for this data's category, using the temporary storage
            // passed in at construction.
            return fittingModel.GetRowValues(category, storage);
        }
    }
}
