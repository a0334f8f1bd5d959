/*
 * Holds shared state and dependency binding for the aggregation wrappers that run external
 * aggregation methods over query readers. Dependency readers arrive as one flat array.
 * HandleDependencies splits that array by the per-argument counts and binds each slice to the
 * accumulator. Each reader is bound through a minimal accumulator that replays the reader's values
 * as results.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx {
	[DoNotUseOutsideAssembly]
	internal class CxxExternalAggregationWrapperBase {
		protected CxxExternalAggregationWrapperBase(IAggregationMethod method, IList<int> dependenciesPerArgument) {
			Method = method;
			DependenciesPerArgument = dependenciesPerArgument;
		}

		protected IAggregationMethod Method { get; private set; }
		protected IList<int> DependenciesPerArgument { get; private set; }

		/// <summary>
		/// Readers are consumed in order; for example, with counts [2, 1], argument 0 is bound to
		/// readers 0 and 1 and argument 1 to reader 2. A null accumulator, as when a method does
		/// not take dependencies, binds nothing.
		/// </summary>
		protected void HandleDependencies(IDependentGroupAccumulator accumulator, IList<CxxReader> dependencyReaders, ulong groupCount, bool advanceReaders) {
			if (accumulator == null) {
				return;
			}
			var dependencyReaderIndex = 0;
			for (var argumentIndex = 0; argumentIndex < DependenciesPerArgument.Count; argumentIndex++) {
				var dependencyCount = DependenciesPerArgument[argumentIndex];
				var fakeAccumulators = new IGroupAccumulator[dependencyCount];
				for (var dependencyIndex = 0; dependencyIndex < dependencyCount; dependencyIndex++) {
					fakeAccumulators[dependencyIndex] = new DummyGroupAccumulator(dependencyReaders[dependencyReaderIndex + dependencyIndex], groupCount, advanceReaders);
				}
				accumulator.Bind(argumentIndex, fakeAccumulators);
				dependencyReaderIndex += dependencyCount;
			}
		}

		/// <summary>
		/// Adapts a reader into a group accumulator whose results are simply the reader's next
		/// rowCount values; Initialize and Terminate have nothing to do.
		/// </summary>
		private class DummyGroupAccumulator : IGroupAccumulator {
			private readonly CxxReader reader;
			private readonly ulong rowCount;
			private readonly bool advanceReader;

			public DummyGroupAccumulator(CxxReader reader, ulong rowCount, bool advanceReader) {
				this.reader = reader;
				this.rowCount = rowCount;
				this.advanceReader = advanceReader;
			}

			public void Initialize(int resultCount) {
				//Nothing needed.
			}

			public void Terminate() {
				//Nothing needed.
			}

			public IEnumerable<DataValue> GetResults() {
				var rowsToRead = rowCount;
				// Values are read in chunks limited by reader.Available. The reader is advanced
				// only when advanceReader is set; otherwise the caller advances it.
				while (rowsToRead > 0) {
					var toRead = Math.Min(rowsToRead, reader.Available);
					foreach (var value in CxxReaderUtilities.EnumerateBlock(reader, 0, toRead)) {
						yield return value;
					}
					rowsToRead -= toRead;
					if (advanceReader) {
						reader.Advance(toRead);
					}
				}
			}
		}
	}
}
