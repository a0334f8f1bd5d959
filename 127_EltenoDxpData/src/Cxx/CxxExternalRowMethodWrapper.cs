/*
 * Runs an external row method as a streaming query operator, one block per call. The block size is
 * the smallest of the writer's and every reader's available count. Each reader's block is exposed
 * to the method as an enumerator of values, and the method's result enumerator is written straight
 * to the writer. The writer and readers are then advanced together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using log4net;

namespace Elteno.Dxp.Data.Cxx {
	[DoNotUseOutsideAssembly]
	internal class CxxExternalRowMethodWrapper {
		private static readonly ILog log = LogManager.GetLogger(typeof (CxxQueryExecutor));
		private readonly IRowMethod method;

		internal CxxExternalRowMethodWrapper(IRowMethod method) {
			this.method = method;
		}

		private string MethodName
		{
			get
			{
				var namedMethod = method as INcfeMethod;
				// Only methods that are also INcfeMethod expose a name; any other method is logged
				// under a placeholder.
				return namedMethod == null ? "?Unknown?" : namedMethod.Name;
			}
		}

		internal CxxQueryOperatorStatus Worker(CxxReader[] readers, CxxWriter writer) {
			try {
				var availableCount = writer.Available;
				foreach (var reader in readers) {
					availableCount = Math.Min(availableCount, reader.Available);
				}
				if (availableCount > 0) {
					var enumerators = new List<IEnumerator<DataValue>>();
					try {
						foreach (var reader in readers) {
							// Argument enumerators follow the order of the readers, so the
							// method's arguments match the operator's input order.
							enumerators.Add(CxxReaderUtilities.EnumerateBlock(reader, 0, availableCount).GetEnumerator());
						}
						try {
							using (var resultEnumerator = method.CalculateRowValues(enumerators.ToArray())) {
								CxxWriterUtilities.WriteBlock(writer, 0, availableCount, resultEnumerator);
							}
						} catch (CanceledException) {
							return CxxQueryOperatorStatus.Cancelled;
						}
						writer.Advance(availableCount);
						foreach (var reader in readers) {
							reader.Advance(availableCount);
						}
					} finally {
						// The enumerators are disposed even when the method fails or is cancelled.
						foreach (var enumerator in enumerators) {
							enumerator.Dispose();
						}
					}
				}
				// The output ends once any reader reaches end of stream.
				foreach (var reader in readers) {
					if (reader.IsEndOfStream) {
						writer.SetEndOfStream();
						break;
					}
				}
			} catch (Exception error) {
				log.Error(Localization.FormatInvariant("Exception during call to external row method {0}", MethodName), error);
				return CxxQueryOperatorStatus.Failure;
			}
			return CxxQueryOperatorStatus.Ok;
		}
	}
}
