/*
 * An aggregation method. It creates a group accumulator from the argument column properties and
 * works out its return type from the argument types. It states its name and declared types and
 * reports the metadata it reads. TryCreateCxxWorker returns false when the method provides no
 * worker.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.ImmutableCollections;

using System.Collections.Generic;

namespace Elteno.Dxp.Data.Computations.Internals
{
	internal interface IAggregationMethod : IMetadataUsageProvider
	{
		IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments);
		CalculationType GetReturnType(IList<CalculationType> arguments);
		string Name { get; }
		DataType ResultType { get; }
		ImmutableList<CalculationType> ArgumentTypes { get; }

		bool TryCreateCxxWorker(out CxxIterativeAggregationOpWorker worker);
	}
}
