using System.Linq;
using Elteno.Dxp.Data.Collections;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// A block of bool values kept as bits, read after the data block storage has paged it out.
	/// </summary>
	public class BooleanBlockPagingTests
	{
		[Fact]
		public void APagedOutBooleanBlockIsReadAndCopiedWithItsValues()
		{
			// As at the program's start, blocks paged out are paged back in by the storage's thread.
			DataBlockStorage.Instance.InitializeBackgroundThreads();
			bool[] values = { true, false, true, true };
			var block = new DataBlockBooleanAsBitArray(values, 0);

			DataBlockStorage.Instance.PageOutAllBlocks();
			Assert.False(block.BlockIsInMemory);
			Assert.Equal(values, block.ToArray());

			DataBlockStorage.Instance.PageOutAllBlocks();
			Assert.False(block.BlockIsInMemory);
			Assert.Equal(values, new DataBlockBooleanAsBitArray(block).ToArray());
		}
	}
}
