using Elteno.Dxp.Framework.Styles;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Style sheet selectors for the add data dialog, matched against the containment model.
	/// </summary>
	public class ContainmentModelTests
	{
		[Fact]
		public void TheAddDataDialogAndItsHeaderAreEachMatchedOnce()
		{
			Assert.Same(ContainmentModel.AddDataDialog, Assert.Single(ContainmentModel.EnumerateStyleableNodes(new[] { "add-data-dialog" })));
			Assert.Same(ContainmentModel.AddDataDialogHeader, Assert.Single(ContainmentModel.EnumerateStyleableNodes(new[] { "add-data-dialog-header" })));
		}
	}
}
