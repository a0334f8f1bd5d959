using System;
using Elteno.Dxp.Application.Visuals.Tables;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// Style values set on table cells from the web client are checked by
	/// <see cref="TableStyling.ValidatePropertyNameAndValue"/> before anything is stored.
	/// </summary>
	public class TableStylingTests
	{
		[Fact]
		public void ValidatePropertyNameAndValue_AcceptsTheValuesTheClientSends()
		{
			TableStyling.ValidatePropertyNameAndValue("table-text-align", "Right");
			// The default alignment is sent back as the name of the default member.
			TableStyling.ValidatePropertyNameAndValue("table-text-align", "DataType");
			TableStyling.ValidatePropertyNameAndValue("vertical-text-align", "Middle");
			TableStyling.ValidatePropertyNameAndValue("text-orientation", "Vertical");
			TableStyling.ValidatePropertyNameAndValue("font-weight", "Bold");
			TableStyling.ValidatePropertyNameAndValue("font-style", "Italic");
			TableStyling.ValidatePropertyNameAndValue("color", "rgb(255,0,0)");
			TableStyling.ValidatePropertyNameAndValue("background-color", "#00ff00");
		}

		[Fact]
		public void ValidatePropertyNameAndValue_RejectsUnknownNamesAndValues()
		{
			Assert.Throws<ArgumentException>(() => TableStyling.ValidatePropertyNameAndValue("border", "1px"));
			Assert.Throws<ArgumentException>(() => TableStyling.ValidatePropertyNameAndValue("table-text-align", "Justify"));
			// Names are compared case sensitively.
			Assert.Throws<ArgumentException>(() => TableStyling.ValidatePropertyNameAndValue("text-orientation", "horizontal"));
			Assert.Throws<ArgumentException>(() => TableStyling.ValidatePropertyNameAndValue("font-weight", "Heavy"));
			var colorError = Assert.Throws<ArgumentException>(() => TableStyling.ValidatePropertyNameAndValue("color", "rgb"));
			Assert.NotNull(colorError.InnerException);
		}
	}
}
