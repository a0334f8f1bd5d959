using System.Linq;
using Elteno.Dxp.Data.Collections;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// A data buffer sorts its values across its blocks, as a column's values are sorted.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class DataBufferSortTests
	{
		/// <summary>A buffer that holds an empty block among its blocks sorts its values.</summary>
		[Fact]
		public void ABufferWithAnEmptyBlockSortsItsValues()
		{
			DataDocument.Run(document =>
			{
				var blocks = new DataBlock<int>[]
				{
					new FixedSizedDataBlock<int>(new[] { 5, 3, 9 }, 0),
					new FixedSizedDataBlock<int>(new int[0], 3),
					new FixedSizedDataBlock<int>(new[] { 7, 2 }, 3),
				};
				var buffer = new DataBuffer<int>(blocks, true, true, true);

				buffer.Sort();

				Assert.Equal(new[] { 2, 3, 5, 7, 9 }, buffer.ToArray());
			});
		}
	}
}
