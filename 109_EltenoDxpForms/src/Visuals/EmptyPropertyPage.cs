/*
 * Placeholder user control, hidden from the designer toolbox, that shows only the label built by
 * InitializeComponent.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal partial class EmptyPropertyPage : UserControl
    {
        public EmptyPropertyPage()
        {
            this.InitializeComponent();
        }
    }
}
