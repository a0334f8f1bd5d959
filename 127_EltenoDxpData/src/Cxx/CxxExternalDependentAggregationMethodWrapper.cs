/*
 * Runs an external dependent aggregation as a streaming query operator, producing one output value
 * per input row. Each call processes one block, sized by the smallest of the writer's and every
 * reader's available count. For each block it creates a new accumulator, binds the readers as
 * dependencies and writes the accumulator's results. It then advances the writer and all readers
 * by that size.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Cxx {
	[DoNotUseOutsideAssembly]
	internal class CxxExternalDependentAggregationMethodWrapper : CxxExternalAggregationWrapperBase {
		private static readonly ILog log = LogManager.GetLogger(typeof (CxxQueryExecutor));
		private readonly ImmutableList<DataColumnProperties> columnProperties;

		public CxxExternalDependentAggregationMethodWrapper(IAggregationMethod method, IList<int> dependenciesPerArgument, IList<DataColumnProperties> columnProperties)
			: base(method, dependenciesPerArgument) {
			this.columnProperties = new ImmutableList<DataColumnProperties>(columnProperties);
		}

		internal CxxQueryOperatorStatus Worker(CxxReader[] readers, CxxWriter writer) {
			try {
				// The block size is the minimum over the writer and all readers, so no reader is
				// read past its data and the writer is not overfilled.
				var availableCount = writer.Available;
				foreach (var reader in readers) {
					availableCount = Math.Min(availableCount, reader.Available);
				}
				if (availableCount > 0) {
					try {
						var dependentAccumulator = (IDependentGroupAccumulator)Method.CreateGroupAccumulator(columnProperties);
						dependentAccumulator.Initialize((int)availableCount);
						// Readers are not advanced while they are bound here, because Worker
						// advances them after the results are written.
						HandleDependencies(dependentAccumulator, readers, availableCount, false);
						using (var enumerator = dependentAccumulator.GetResults().GetEnumerator()) {
							CxxWriterUtilities.WriteBlock(writer, 0, availableCount, enumerator);
						}
					} catch (CanceledException) {
						// A cancellation leaves the writer and readers unadvanced.
						return CxxQueryOperatorStatus.Cancelled;
					}
					writer.Advance(availableCount);
					foreach (var reader in readers) {
						reader.Advance(availableCount);
					}
				}
				// The output ends as soon as any one reader has reached its end of stream.
				foreach (var reader in readers) {
					if (reader.IsEndOfStream) {
						writer.SetEndOfStream();
						break;
					}
				}
			} catch (Exception error) {
				log.Error(Localization.FormatInvariant("Exception during call to external aggregation {0}", Method.Name), error);
				return CxxQueryOperatorStatus.Failure;
			}
			return CxxQueryOperatorStatus.Ok;
		}
	}
}
