using System.Collections.Generic;
using Elteno.Dxp.Framework.Styles;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Box shadows kept as keys, as style values are when they are cached.
	/// </summary>
	public class BoxShadowTests
	{
		[Fact]
		public void NoShadowCanBeUsedAsAKey()
		{
			var shadows = new HashSet<BoxShadow> { BoxShadow.None, new BoxShadow(2, 3, 4, 0, ColorInfo.Transparent) };

			Assert.Contains(BoxShadow.None, shadows);
			Assert.Equal(2, shadows.Count);
		}
	}
}
