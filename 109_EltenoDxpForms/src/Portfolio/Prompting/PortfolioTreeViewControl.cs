using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Portfolio.Prompting
{
  /// <summary>
  /// Subclassed treeview control that handles double clicks itself by only expanding or collapsing the node,
  /// so that double clicking on a checkbox does not change its check state.
  /// <para>DoNotUse</para>
  /// </summary>
  [DoNotUseOutsideAssembly]
  internal class PortfolioTreeViewControl : TreeView
  {
    private static int HiWord(IntPtr ptr)
    {
      // The high 16 bits hold y and the low 16 bits hold x; for example, LParam 0x00140032 gives x
      // 50, y 20.
      return (int)ptr >> 16 & 0xFFFF;
    }

    private static int LowWord(IntPtr ptr)
    {
      return (int)ptr & 0xFFFF;
    }

    protected override void WndProc(ref Message m)
    {
      // detect double click
      if (m.Msg == 0x0203)
      {
        int x = LowWord(m.LParam);
        int y = HiWord(m.LParam);

        TreeViewHitTestInfo hitTest = HitTest(x, y);
        if (hitTest.Node != null)
        {
          if (hitTest.Node.IsExpanded)
          {
            hitTest.Node.Collapse();
          }
          else
          {
            hitTest.Node.Expand();
          }
        }
        // The message is not passed to base, so the default double-click handling never runs and
        // only expand or collapse happens.
        m.Result = IntPtr.Zero;
      }
      else
      {
        base.WndProc(ref m);
      }
    }
  }
}
