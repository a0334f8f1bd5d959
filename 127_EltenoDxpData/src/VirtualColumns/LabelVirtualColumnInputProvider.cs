/*
 * Abstract base for virtual column input providers whose inputs are the columns a subclass reports
 * as available. GetSelectedProviders ignores the passed selection: it points every input
 * identifier of the producer at the signatures of the available columns, then yields those
 * columns. GetColumnNames lists their names.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.VirtualColumns {
	internal abstract class LabelVirtualColumnInputProvider : IVirtualColumnInputProvider {
		public abstract Trigger AvailableColumnsTrigger();
		public abstract IEnumerable<IRowValueProvider> GetAvailableColumns(VirtualColumnProducer producer);

		/// <summary>
		/// This is an iterator, so the input rewrite runs only when the caller starts enumerating.
		/// GetAvailableColumns is called twice, once for the signatures and once for the results.
		/// </summary>
		public virtual IEnumerable<IRowValueProvider> GetSelectedProviders(VirtualColumnProducer producer, IImmutableSet<DataColumnSignature> selectedSignatures) {
			var newSignatures = new List<DataColumnSignature>();
			foreach (var row in GetAvailableColumns(producer)) {
				newSignatures.Add(row.DataColumnSignature);
			}

			foreach (var id in producer.InputIdentifiers) {
				producer.ReplaceInputsIds(id, newSignatures);
			}

			foreach (var row in GetAvailableColumns(producer)) {
				yield return row;
			}
		}
		public virtual IEnumerable<string> GetColumnNames(VirtualColumnProducer producer) {
			// TakeWhile stops at the first null provider, so no provider after a null is named.
			return GetAvailableColumns(producer).TakeWhile(irvp => irvp != null).Select(irvp => irvp.DataColumnSignature.Name);
		}
	}
}
