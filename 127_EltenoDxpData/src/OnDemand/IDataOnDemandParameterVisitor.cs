/*
 * Visitor with one overload for each on-demand parameter kind: named, procedure and filter.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.OnDemand 
{
	internal interface IDataOnDemandParameterVisitor
	{
		void Visit(DataOnDemandNamedParameter parameter);
		void Visit(DataOnDemandProcedureParameter parameter);
		void Visit(DataOnDemandFilterParameter parameter);
	}

}
