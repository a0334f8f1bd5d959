using System.Windows.Forms;

namespace Elteno.Dxp.Forms.Data.Access
{
    /// <summary>
    /// A numeric up-down that shows an empty box instead of 0, so that 0 reads as "no limit".
    /// </summary>
    internal sealed class ZeroAsEmptyStringNumericUpDown : NumericUpDown
    {
        /// <summary>
        /// Shows the value, or nothing when it is 0.
        /// </summary>
        protected override void UpdateEditText()
        {
            if (Value == 0)
            {
                Text = string.Empty;
            }
            else
            {
                base.UpdateEditText();
            }
        }
    }
}
