using Elteno.Dxp.Application.Visuals.Components;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A button tray or a treemap's header labels that don't fit are shrunk by
	/// <see cref="ButtonShrinkAlgorithm"/>, each by at most what it has above its minimum.
	/// </summary>
	public class ButtonShrinkTests
	{
		[Fact]
		public void ButtonsBelowTheirMinimumAreNotEnlarged()
		{
			// The second button is 5 pixels below its minimum. Asking for more than the first can
			// give shrinks the first by all it has and leaves the second as it is.
			int[] shrinkage = ButtonShrinkAlgorithm.ShrinkLayout(new[] { 30, -5 }, 40);
			Assert.Equal(new[] { 30, 0 }, shrinkage);
		}
	}
}
