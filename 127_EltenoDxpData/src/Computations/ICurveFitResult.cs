/*
 * Result of a curve fit: warning and error flags, the R-squared goodness of fit, the fitted
 * expression as text and its variables.
 */
using Elteno.Dxp.Data.Computations.CurveFit;
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations
{
	internal interface ICurveFitResult
	{
		bool HasWarnings { get; }
		bool HasErrors { get; }
		double RSquare { get; }
		string Expression { get; }

		CurveFitVariable[] CurveFitVariables { get; }
	}
}
