/*
 * Feeds a curve fit with double cursors over the Y and X values and an enumeration of rows that
 * takes the cursors used to read them.
 */
using System.Collections.Generic;

using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CurveFit
{
	internal interface ICurveFitData
	{
		DataValueCursor<double> CreateYCursor();
		DataValueCursor<double> CreateXCursor();
		IEnumerable<DataRow> GetRows(params DataValueCursor[] valueCursors);
	}
}
