/*
 * Parses a melbeno: link whose trailing server value is empty and checks that IsValid is false.
 */
using Elteno.Dxp.Framework.Library;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Parsing of melbeno: links.
	/// </summary>
	public class MelbeNoLinkTests
	{
		[Fact]
		public void ALinkEndingInAnEmptyServerValueIsInvalid()
		{
			var link = new MelbeNoLink("melbeno:analysis:/Sales/Report:server:");

			Assert.False(link.IsValid);
		}
	}
}
