using Elteno.Dxp.Framework.Html;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Colour calls in the style attribute of sanitized HTML.
	/// </summary>
	public class HtmlSanitizerColourTests
	{
		[Fact]
		public void AStyleValueWithTwoColourCallsIsKept()
		{
			HtmlSanitationResult result = HtmlSanitizer.SanitizeHtml("<p style=\"border-color: rgb(0, 0, 0) rgb(255, 255, 255)\">Sales</p>");

			Assert.False(result.HasMessages);
			Assert.Contains("rgb(0, 0, 0) rgb(255, 255, 255)", result.SanitizedHtml);
		}
	}
}
