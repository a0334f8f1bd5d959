/*
 * Visitor with one overload for each parameter value kind: expression, property and value range.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.OnDemand 
{
	internal interface IDataOnDemandParameterValueVisitor
	{
		void Visit(DataOnDemandParameterExpressionValue value);
		void Visit(DataOnDemandParameterPropertyValue value);
		void Visit(DataOnDemandParameterValueRange value);
	}
}
