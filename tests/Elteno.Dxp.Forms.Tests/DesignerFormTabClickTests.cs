using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// Mouse clicks in the tab strip of the information designer.
	/// </summary>
	public class DesignerFormTabClickTests
	{
		/// <summary>
		/// With only the start tab open, a right-click in the strip right of it targets the start
		/// tab, not a tab past the last one.
		/// </summary>
		[Fact]
		public void RightClickRightOfStartTab_TargetsStartTab()
		{
			const BindingFlags Any = BindingFlags.Instance | BindingFlags.NonPublic;
			using (var form = new DesignerForm())
			{
				form.Show();
				System.Windows.Forms.Application.DoEvents();
				var tabs = (TabControl)typeof(DesignerForm).GetField("tabs", Any).GetValue(form);
				Assert.Equal(1, tabs.TabCount);
				var tabRect = tabs.GetTabRect(0);

				typeof(DesignerForm).GetMethod("tabs_MouseDown", Any).Invoke(form, new object[] { tabs, new MouseEventArgs(MouseButtons.Right, 1, tabRect.Right + 40, tabRect.Top + 2, 0) });

				Assert.Equal(0, (int)typeof(DesignerForm).GetField("rightClickedTab", Any).GetValue(form));
				form.Close();
			}
		}
	}
}
