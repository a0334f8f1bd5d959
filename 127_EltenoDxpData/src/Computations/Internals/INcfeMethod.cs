/*
 * A method that produces a column. CalculateColumn takes a calculation context and the argument
 * columns and returns one column. The method also states its name and types, whether it is row
 * based or constant, and which metadata it reads.
 */
using Elteno.Dxp.Framework.ImmutableCollections;

using System.Collections.Generic;

namespace Elteno.Dxp.Data.Computations.Internals
{
	internal interface INcfeMethod : IMetadataUsageProvider
	{
		bool RowBased { get; }
		bool IsConstant { get; }
		CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments);
		CalculationType GetReturnType(IList<CalculationType> arguments);
		DataType ResultType { get; }
		ImmutableList<CalculationType> ArgumentTypes { get; }
		string Name { get; }
	}
}
