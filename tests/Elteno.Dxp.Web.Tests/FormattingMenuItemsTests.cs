using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The format menu that a cross table or parallel coordinate plot offers for the measures a
	/// user has selected.
	/// </summary>
	public class FormattingMenuItemsTests
	{
		private sealed class Host : IFormattingHost
		{
			public Formatting Formatting { get; } = new Formatting();

			public Formatting DefaultFormatting { get; } = new Formatting();

			public string GetName(CategoryKey key)
			{
				return key.ToString();
			}
		}

		[Fact]
		public void ATextMeasureSelectedWithANumberMeasureGetsNoOptions()
		{
			var host = new Host();
			var region = new FormattingWebAdapter(host, DataType.String, new CategoryKey("Region"));
			var sales = new FormattingWebAdapter(host, DataType.Integer, new CategoryKey("Sales"));
			var units = new FormattingWebAdapter(host, DataType.Integer, new CategoryKey("Units"));

			// Two numbers: the reset item and one item per number category.
			var numbers = FormattingWebAdapter.GetFormattingItems(new List<FormattingWebAdapter> { sales, units }, new List<string> { "Sales", "Units" });
			Assert.True(numbers.Count > 1);

			// Mixed types: no menu, whichever type comes first.
			Assert.Empty(FormattingWebAdapter.GetFormattingItems(new List<FormattingWebAdapter> { region, sales }, new List<string> { "Region", "Sales" }));
			Assert.Empty(FormattingWebAdapter.GetFormattingItems(new List<FormattingWebAdapter> { sales, region }, new List<string> { "Sales", "Region" }));
		}
	}
}
