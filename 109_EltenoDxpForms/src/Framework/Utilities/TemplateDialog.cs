using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Framework.Utilities
{
    [DoNotUseOutsideAssembly]
    internal partial class TemplateDialog : Form
    {
        /// <summary>
        /// Constructs a new TemplateDialog instance.
        /// </summary>
        public TemplateDialog()
        {
            // Derived dialogs inherit OK as the Enter key and Cancel as the Escape key.
            InitializeComponent();
        }
    }
}
