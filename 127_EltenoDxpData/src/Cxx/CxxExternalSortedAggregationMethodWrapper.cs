/*
 * Runs an external sorted aggregation over one group whose values are read all at once. The
 * reader's first valueCount values are turned into a list. Dependencies are bound for a single
 * group, and the list is accumulated as group 0. Exactly one result is written, and the writer is
 * advanced by one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Cxx {
	[DoNotUseOutsideAssembly]
	internal class CxxExternalSortedAggregationMethodWrapper : CxxExternalAggregationWrapperBase {
		private static readonly ILog log = LogManager.GetLogger(typeof (CxxQueryExecutor));

		public CxxExternalSortedAggregationMethodWrapper(IAggregationMethod method, IList<int> dependenciesPerArgument) : base(method, dependenciesPerArgument) {
		}

		internal CxxQueryOperatorStatus Worker(CxxSession session, CxxReader reader, ulong valueCount, CxxReader[] dependencies,
			CxxWriter writer, PropertiesWorker propertiesWorker) {
			try {
				var properties = new List<DataColumnProperties> {new DataColumnProperties(CxxSessionUtilities.Convert(propertiesWorker))};
				var accumulator = (ISortedGroupAccumulator)Method.CreateGroupAccumulator(properties);
				// The whole group is loaded into memory, so valueCount must not exceed the values
				// available in the reader.
				var valueList = CxxReaderUtilities.CreateImmutableList(reader, 0, (int)valueCount);
				accumulator.Initialize(1);
				// The group count is 1 and readers are not advanced here.
				HandleDependencies(accumulator as IDependentGroupAccumulator, dependencies, 1, false);
				accumulator.Accumulate(0, (IList)valueList);
				accumulator.Terminate();
				using (var enumerator = accumulator.GetResults().GetEnumerator()) {
					CxxWriterUtilities.WriteBlock(writer, 0, 1, enumerator);
				}
				// Unlike the other wrappers, this one does not end the output stream here.
				writer.Advance(1);
				return CxxQueryOperatorStatus.Ok;
			} catch (CanceledException) {
				return CxxQueryOperatorStatus.Cancelled;
			} catch (Exception error) {
				log.Error(Localization.FormatInvariant("Exception during call to external aggregation {0}", Method.Name), error);
				return CxxQueryOperatorStatus.Failure;
			}
		}
	}
}
