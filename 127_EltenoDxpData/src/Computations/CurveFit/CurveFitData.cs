using System;
using System.Collections.Generic;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CurveFit {

	/// <summary>
	/// Provides encapsulated access to x and y value cursors 
	/// </summary>
	/// <remarks>
	/// This object is flagged as "do not use outside of the assembly", as it might need
	/// reworking (e.g. implementing IDisposable, using a dictionary for several arrays)
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal class CurveFitData: ICurveFitData, IDisposable {
		private readonly ICurveFitData curveFitData;
		private CurveFitArrayData cachedArray;

        /// <summary>
        /// Initializes and returns a new instance of the 
        /// <see cref="CurveFitData"/> class.
        /// </summary>
        /// <param name="curveFitData">
        /// Prepared data to be fitted during multiple iterations.
		/// </param>
		/// <returns>
		/// The constructed <see cref="CurveFitData"/> object.
		/// </returns>
		public CurveFitData(ICurveFitData curveFitData) {
			Robustness.ValidateArgumentNotNull("curveFitData", curveFitData);
			this.curveFitData = curveFitData;
		}

		/// <summary>
		/// Retrieve two <see langword="double"/> arrays of valid (not NaN) values.
		/// </summary>
		/// <param name="xValues">Output, the array of valid x values.</param>
		/// <param name="yValues">Output, the array of valid y values.</param>
		/// <returns><para>The count of valid values.</para>
		/// <para>If count == array.Length, arrays are valid to iterate.</para>
		/// <para>If count &lt; array.Length, an extra element is added on the end of the arrays
		/// to avoid a possible crash in the curve fit calculation code due to iterating over
		/// an empty array. The count of valid values has to be used to determine iteration bounds.</para></returns>
		public int GetValidValues(out double[] xValues, out double[] yValues) {

			// The arrays are built once and reused for later calls; changes to the underlying data
			// after that are not picked up.
			if (cachedArray == null) {
				cachedArray = CurveFitArrayData.CreateValidValues(curveFitData);
			}
			// The caller gets the pooled arrays directly, so they stay valid only until Dispose.
			xValues = cachedArray.XArray;
			yValues = cachedArray.YArray;
			return cachedArray.Count;
		}

		/// <summary>
		/// Each call creates a new cursor from the wrapped data, while the cached arrays are left
		/// unchanged.
		/// </summary>
		public DataValueCursor<double> CreateXCursor() {
			return curveFitData.CreateXCursor();
		}

		public DataValueCursor<double> CreateYCursor() {
			return curveFitData.CreateYCursor();
		}

		public IEnumerable<DataRow> GetRows(params DataValueCursor[] valueCursors) {
			return curveFitData.GetRows(valueCursors);
		}

		/// <summary>
		/// Disposing clears the cache, so a later GetValidValues call builds new arrays.
		/// </summary>
		public void Dispose() {
			if(cachedArray != null) {
				cachedArray.Dispose();
				cachedArray = null;
			}
		}
	}
}
