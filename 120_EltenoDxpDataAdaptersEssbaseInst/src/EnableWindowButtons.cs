using System.Windows.Forms;

namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
    /// <summary>
    /// Helps determine which window buttons should be enabled.
    /// </summary>
    sealed class EnableWindowButtons
    {
        /// <summary>
        /// Instantiates a new <see cref="EnableWindowButtons"/> with the given settings.
        /// </summary>
        /// <param name="enableButton1"><c>True</c> if button 1 should be enabled.</param>
        /// <param name="enableButton2"><c>True</c> if button 2 should be enabled.</param>
        /// <param name="enableCancel"><c>True</c> if button cancel should be enabled.</param>
        internal EnableWindowButtons(bool enableButton1, bool enableButton2, bool enableCancel)
        {
            // The window applies these as-is: Button1 drives the back button, Button2 the next or
            // finish button, and Cancel the cancel button.
            Button1 = enableButton1;
            Button2 = enableButton2;
            Cancel = enableCancel;
        }

        internal bool Button1 { get; private set; }

        internal bool Button2 { get; private set; }

        internal bool Cancel { get; private set; }
    }
}
