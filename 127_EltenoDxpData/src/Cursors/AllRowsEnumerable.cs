/*
 * Yields the row indexes 0, 1, 2 and so on without end, so every caller must stop enumerating on
 * its own.
 */
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Cursors {
    internal sealed class AllRowsEnumerable : IEnumerable<int>{
			public IEnumerator<int> GetEnumerator(){
				var index = 0;
				while(true){
					yield return index;
					index = index + 1;
				}
			}

			IEnumerator IEnumerable.GetEnumerator(){
				return GetEnumerator();
			}
		}
    }
