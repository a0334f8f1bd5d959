using System.Linq;
using Elteno.Dxp.Internal.Utilities;
using Xunit;

namespace Elteno.Dxp.Internal.Tests
{
	public class SorterTests
	{
		[Fact]
		public void StableSortOfARangeOfUShortKeysCarriesTheValues()
		{
			// 200 keys from offset 300, varying in both bytes, so the radix sort makes two passes.
			var keys = new ushort[600];
			var values = new int[600];
			for (int i = 0; i < 200; i++)
			{
				keys[300 + i] = (ushort)((199 - i) * 300);
				values[300 + i] = 199 - i;
			}

			Sorter.Sort(keys, values, 300, 200, null, SorterPolicy.Stable);

			Assert.Equal(Enumerable.Range(0, 200).Select(i => (ushort)(i * 300)), keys.Skip(300).Take(200));
			Assert.Equal(Enumerable.Range(0, 200), values.Skip(300).Take(200));
		}
	}
}
