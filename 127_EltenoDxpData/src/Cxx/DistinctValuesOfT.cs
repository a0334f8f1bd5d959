/*
 * Adds typed enumeration to DistinctValues: untyped enumeration goes through GetEnumeratorCore to
 * the typed GetEnumerator that subclasses supply.
 */
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	internal abstract class DistinctValues<T> : DistinctValues, IEnumerable<T>
	{
		public abstract new IEnumerator<T> GetEnumerator();

		protected override IEnumerator GetEnumeratorCore()
		{
			return GetEnumerator();
		}
	}
}
