/*
 * Records the range of generations over which a snapshot read stays valid. It also holds a flag,
 * captured at construction, saying whether all properties were valid in live (ignoring streaming)
 * when the computing thread read them. A span counts as valid in live when its last generation is
 * int.MaxValue; for example, (4, int.MaxValue) is valid in live and (4, 9) is not.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class SnapshotReadValiditySpan
	{
		private readonly int firstGeneration;
		private readonly int lastGeneration;
		private readonly bool allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread;

		public SnapshotReadValiditySpan(int firstGeneration, int lastGeneration, bool allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread)
		{
			this.firstGeneration = firstGeneration;
			this.lastGeneration = lastGeneration;
			this.allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread = allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread;
		}

		internal int LastGeneration
		{
			get
			{
				return lastGeneration;
			}
		}

		public int FirstGeneration
		{
			get
			{
				return firstGeneration;
			}
		}

		public bool IsValidInLiveIgnoringStreaming
		{
			get
			{
				return allPropertiesWereValidInLiveIgnoringStreamingWhenReadByComputingThread;
			}
		}

		public bool IsValidInLive
		{
			get
			{
				return LastGeneration == int.MaxValue;
			}
		}
	}
}
