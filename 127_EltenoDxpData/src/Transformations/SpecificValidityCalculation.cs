/*
 * Delegate shape for a validity calculation over an expression transformation combination; it
 * receives the load report, the session and both registries.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Transformations
{
	internal delegate void SpecificValidityCalculation(
		ExpressionTransformationCombination combination, PartialDataLoadReport loadReport, CxxSession session,
		IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry);
}
