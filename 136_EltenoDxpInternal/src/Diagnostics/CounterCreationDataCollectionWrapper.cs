using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Diagnostics;

/// <summary>
/// Wrapper class for the CounterCreationDataCollection since we cannot add new methods to it
/// </summary>
[DoNotUseOutsideAssembly]
internal class CounterCreationDataCollectionWrapper : IEnumerable
{
	private readonly List<EltenoCounterCreationData> counterCreationDataCollection;

	public CounterCreationDataCollectionWrapper()
	{
		counterCreationDataCollection = new List<EltenoCounterCreationData>();
	}

	public List<EltenoCounterCreationData> CounterCreationDataCollection{ get { return counterCreationDataCollection; } }

	public int Count{ get { return counterCreationDataCollection?.Count ?? 0; }}

	public void Add(EltenoCounterCreationData value)
	{
		counterCreationDataCollection.Add(value);
	}


	/// <summary>
	/// Items are copied one by one. The argument must not be null, because its list is read
	/// directly.
	/// </summary>
	public void AddRange(CounterCreationDataCollectionWrapper value)
	{
		if (counterCreationDataCollection != null)
		{
			foreach (EltenoCounterCreationData scc in value.CounterCreationDataCollection)
			{
				counterCreationDataCollection.Add(scc);
			}
		}
	}


	/// <summary>
	/// The enumeration is non-generic, so items come out typed as object and callers must cast them
	/// to EltenoCounterCreationData.
	/// </summary>
	public IEnumerator GetEnumerator()
	{
		if (counterCreationDataCollection != null)
			foreach (EltenoCounterCreationData scc in counterCreationDataCollection)
				yield return scc;
	}
}
