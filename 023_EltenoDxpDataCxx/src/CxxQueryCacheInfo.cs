/*
 * Takes a snapshot of a session's query cache as five parallel arrays with one entry per cached
 * query: memory use, execution time, last access time as text, access count and execution plan.
 * The native info handle is only used inside the constructor and is disposed before it returns.
 * CreateSortedCopy reorders all five arrays by the same index list, so entries that belong
 * together stay at the same position.
 */
using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	internal sealed class CxxQueryCacheInfo
	{
		private readonly long[] memoryUsage;
		private readonly double[] executionTime;
		private readonly string[] lastAccessed;
		private readonly long[] timesAccessed;
		private readonly string[] plan;

		public CxxQueryCacheInfo(CxxSession session)
		{
			using (QueryCacheInfoHandle handle = NativeMethods.Instance.QueryCacheInfoCreate(session.Handle))
			{
				var memoryReader = new CxxArrayReader(NativeMethods.Instance.QueryCacheGetMemoryUsage(handle));
				// The entry count comes from the memory-usage reader alone and sizes all five
				// arrays.
				ulong count = memoryReader.Available;

				this.memoryUsage = new long[count];
				this.executionTime = new double[count];
				this.lastAccessed = new string[count];
				this.timesAccessed = new long[count];
				this.plan = new string[count];

				memoryReader.ReadLong(this.memoryUsage);
				new CxxArrayReader(NativeMethods.Instance.QueryCacheGetExecutionTime(handle)).ReadDouble(this.executionTime);
				new CxxArrayReader(NativeMethods.Instance.QueryCacheGetLastAccessed(handle)).ReadString(this.lastAccessed);
				new CxxArrayReader(NativeMethods.Instance.QueryCacheGetTimesAccessed(handle)).ReadLong(this.timesAccessed);
				new CxxArrayReader(NativeMethods.Instance.QueryCacheGetExecutionPlan(handle)).ReadString(this.plan);
			}
		}

		private CxxQueryCacheInfo(
			long[] memoryUsage,
			double[] executionTime,
			string[] lastAccessed,
			long[] timesAccessed,
			string[] plan)
		{
			this.memoryUsage = memoryUsage;
			this.executionTime = executionTime;
			this.lastAccessed = lastAccessed;
			this.timesAccessed = timesAccessed;
			this.plan = plan;
		}

		public long[] MemoryUsage
		{
			get { return this.memoryUsage; }
		}

		public double[] ExecutionTime
		{
			get { return this.executionTime; }
		}

		public string[] LastAccessed
		{
			get { return this.lastAccessed; }
		}

		public long[] TimesAccessed
		{
			get { return this.timesAccessed; }
		}

		public string[] Plan
		{
			get { return this.plan; }
		}

		/// <summary>
		/// sortByIndices[i] names the old position whose entry moves to position i. For example,
		/// with indices {2, 0, 1} the copy holds old entries 2, 0 and 1, in that order.
		/// </summary>
		public CxxQueryCacheInfo CreateSortedCopy(int[] sortByIndices)
		{
			return new CxxQueryCacheInfo(
				CopySorted(this.memoryUsage, sortByIndices),
				CopySorted(this.executionTime, sortByIndices),
				CopySorted(this.lastAccessed, sortByIndices),
				CopySorted(this.timesAccessed, sortByIndices),
				CopySorted(this.plan, sortByIndices));
		}

		private static T[] CopySorted<T>(T[] old, int[] indices)
		{
			var tid = new T[old.Length];
			// The result length follows the source array, so an indices array shorter than the
			// data throws IndexOutOfRangeException. A repeated index copies the same entry twice.
			for (int i = 0; i < old.Length; i++)
				tid[i] = old[indices[i]];
			return tid;
		}
	}
}
