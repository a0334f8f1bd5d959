/*
 * Shows a VirtualListBox with 100 items in a real form under Application.Run. A timer that starts
 * on Shown reads the row figures of the inner VirtualListBoxCore and then closes the form. After
 * the loop ends, it checks that no thread exception occurred and that the visible row count
 * follows from the core's height and item height.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Visuals;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The virtual list box that the axis expression popout, the views in connection dialogs and the
	/// virtual tree and combo boxes hold, shown in a form under Mono.
	/// </summary>
	public class VirtualListBoxTests
	{
		[Fact]
		public void ShownListReportsItsVisibleRowsAndTheLoopGoesOn()
		{
			Exception error = null;
			// Exceptions on the UI thread go to Application.ThreadException and do not fail the
			// run directly, so the handler keeps the last one for the assert after the loop.
			ThreadExceptionEventHandler handler = (sender, e) => error = e.Exception;
			System.Windows.Forms.Application.ThreadException += handler;
			try
			{
				int ticksAfterShown = 0, visibleRows = -1, itemHeight = 0, height = 0;
				using (var form = new Form { ClientSize = new System.Drawing.Size(200, 202) })
				using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
				{
					var list = new VirtualListBox { Dock = DockStyle.Fill };
					list.ProvideVirtualItem += (sender, e) => e.Text = "Item " + e.Index;
					form.Controls.Add(list);
					list.VirtualListSize = 100;
					form.Shown += delegate { timer.Start(); };
					timer.Tick += delegate
					{
						// Ticks 1 and 2 return early, so values are read about 150 ms after Shown,
						// once layout has run.
						if (++ticksAfterShown < 3)
							return;
						var core = list.Controls.OfType<VirtualListBoxCore>().Single();
						visibleRows = core.VisibleRows;
						itemHeight = core.ItemHeight;
						height = core.Height;
						form.Close();
					};
					System.Windows.Forms.Application.Run(form);
				}

				Assert.Null(error);
				Assert.Equal(3, ticksAfterShown);
				Assert.True(itemHeight > 0);
				Assert.True(visibleRows > 5, "visible rows " + visibleRows);
				// Integer division: with a core height of 202 and an item height of 13, (202 - 2)
				// / 13 gives 15 rows.
				Assert.Equal((height - 2) / itemHeight, visibleRows);
			}
			finally
			{
				System.Windows.Forms.Application.ThreadException -= handler;
			}
		}
	}
}
