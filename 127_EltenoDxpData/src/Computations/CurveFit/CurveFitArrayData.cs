using System;
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CurveFit {

	/// <summary>
	/// Holds non-NaN x and y values in DoubleArrays
	/// </summary>
	/// <remarks>
	/// This object is flagged as "do not use outside of the assembly", as it might need
	/// reworking (e.g. implementing IDisposable, using a dictionary for several arrays)
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal class CurveFitArrayData : IDisposable {
		/// <summary>
		/// The number of (non-NaN) values within the arrays
		/// </summary>
		private readonly int count;
		private DoubleArrayFromPool xArrayFromPool;
		private DoubleArrayFromPool yArrayFromPool;

		/// <summary>
		/// Initializes and returns a new instance of the <see cref="CurveFitArrayData"/> 
		/// class.
		/// </summary>
		/// <param name="curveFitData">
		/// The data from wich to extract valid double values.
		/// </param>
		/// <returns>
		/// The extracted data.
		/// </returns>
		private CurveFitArrayData(ICurveFitData curveFitData) {
			DataValueCursor<double> xCols = curveFitData.CreateXCursor();
			DataValueCursor<double> yCols = curveFitData.CreateYCursor();

			using(IEnumerator<DataRow> rows = curveFitData.GetRows(xCols, yCols).GetEnumerator()) {
				// first iteration counts relevant values
				while(rows.MoveNext()) {
					if(xCols.CurrentDataValue.HasValidValue && yCols.CurrentDataValue.HasValidValue) {
						// Only rows where both x and y are valid are counted; this count is what
						// Count returns.
						count++;
					}
				}

				// initialize new DoubleArrays based upon the count from the first iteration plus some extra space
				int arraySize = count + 1;
				xArrayFromPool = new DoubleArrayFromPool(arraySize);
				yArrayFromPool = new DoubleArrayFromPool(arraySize);

				int tmp = 0;
				// create a valid value for the first elements since various algorithms fail with an empty arrays
				for(; tmp < 1; tmp++) {
					// Slot 0 is NaN as a placeholder, so real values start at index 1 and run up
					// to Count.
					xArrayFromPool.Array[tmp] = Double.NaN;
					yArrayFromPool.Array[tmp] = Double.NaN;
				}

				// second iteration inserts values at the right place
				rows.Reset();
				while(rows.MoveNext()) {
					if(xCols.CurrentDataValue.HasValidValue && yCols.CurrentDataValue.HasValidValue) {
						xArrayFromPool.Array[tmp] = xCols.CurrentValue;
						yArrayFromPool.Array[tmp] = yCols.CurrentValue;
						tmp++;
					}
				}
			}
		}

		#region [   Properties   ]

		/// <summary>
		/// Count excludes the leading placeholder, so it is always one less than the array length.
		/// </summary>
		public int Count {
			get {
				return count;
			}
		}

		/// <summary>
		/// Retrieves an <see cref="Array"/> of <see cref="double"/> containing 'x' values.
		/// </summary>
		public double[] XArray {
			get {
				return xArrayFromPool.Array;
			}
		}

		/// <summary>
		/// Retrieves an <see cref="Array"/> of <see cref="double"/> containing 'y' values.
		/// </summary>
		public double[] YArray {
			get {
				return yArrayFromPool.Array;
			}
		}

		#endregion

		/// <summary>
		/// Initializes and returns a new instance of the <see cref="CurveFitArrayData"/> 
		/// class.
		/// </summary>
		/// <param name="curveFitData">
		/// The data from wich to extract valid double values.
		/// </param>
		/// <returns>
		/// The extracted data.
		/// </returns>
		public static CurveFitArrayData CreateValidValues(ICurveFitData curveFitData) {
			return new CurveFitArrayData(curveFitData);
		}

		/// <summary>
		/// Pooled arrays are returned only here, so XArray and YArray must not be used after
		/// disposal.
		/// </summary>
		public void Dispose() {
			if(xArrayFromPool != null) {
				xArrayFromPool.Dispose();
				xArrayFromPool = null;
			}
			if(yArrayFromPool != null) {
				yArrayFromPool.Dispose();
				yArrayFromPool = null;
			}
		}
	}
}
