using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache {
	[DoNotUseOutsideAssemblyAttribute]
	internal abstract class ReplaceableCollection<T> : IEnumerable<T> {

		/// <summary>Replaces the elements of this collection with newItems, in their order.</summary>
		public abstract void Replace(IEnumerable<T> newItems);

		/// <summary>Moves the items in itemsToMove that are contained in this list one step down.</summary>
		public void MoveDown(Set<T> itemsToMove) {
			// Selected items are held back in pending until the next unselected item is written,
			// which places that item ahead of them. For A,[B],C,D this gives A,C,B,D.
			List<T> newList = new List<T>();
			List<T> pending = new List<T>();
			foreach (T item in this) {
				if (itemsToMove.Contains(item)) {
					pending.Add(item);
				} else {
					newList.Add(item);
					newList.AddRange(pending);
					pending.Clear();
				}
			}
			// Selected items with no unselected item after them are already last and stay in
			// place.
			newList.AddRange(pending);
			Replace(newList);
		}
		
		/// <summary>Moves the items in itemsToMove that are contained in this list one step up.</summary>
		public void MoveUp(Set<T> itemsToMove) {
			// Each unselected item is written only when the next unselected item is seen, so
			// selected items between them move in front of it. For A,B,[C],D this gives A,C,B,D.
			List<T> newList = new List<T>();
			T previous = default(T);
			bool first = true;
			foreach (T item in this) {
				if (itemsToMove.Contains(item)) {
					newList.Add(item);
				} else {
					// The first unselected item has no predecessor to write yet; first marks that
					// state.
					if (!first) newList.Add(previous);
					first = false;
					previous = item;
				}
			}
			// Writes the last pending unselected item, which may be the default value only if no
			// unselected item was seen, so the first flag guards it.
			if (!first) newList.Add(previous);
			Replace(newList);
		}
		
		/// <summary>Gets an enumerator for this collection.</summary>
		protected abstract IEnumerator<T> GetEnumeratorCore();

		/// <summary>Gets an enumerator over all items in this collection.</summary>
		public IEnumerator<T> GetEnumerator() {
			return GetEnumeratorCore();
		}

		/// <summary>Gets an enumerator over all items in this collection.</summary>
		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
	}
}
