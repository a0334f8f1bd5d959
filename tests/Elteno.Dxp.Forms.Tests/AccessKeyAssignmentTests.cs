using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// Access keys handed out to the items of a menu that has none of its own.
	/// </summary>
	public class AccessKeyAssignmentTests
	{
		[Fact]
		public void ItemWithoutLettersDoesNotStopTheItemsAfterItFromGettingKeys()
		{
			using (var menu = new ContextMenuStrip())
			{
				var number = new ToolStripMenuItem("2024");
				var open = new ToolStripMenuItem("Open");
				menu.Items.Add(number);
				menu.Items.Add(open);

				AccessKeyHelper.HandleDuplicateAndMissingAccessKeys(menu.Items);

				Assert.Equal("2024", number.Text);
				Assert.Equal("&Open", open.Text);
			}
		}
	}
}
