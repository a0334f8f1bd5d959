using System.Drawing;

using Elteno.Dxp.Framework.Login;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// Represents an item in the combo box with known users.  Each item is used to attempt
	/// to login to a server.
	/// </summary>
	internal class ServerComboBoxItem
	{
	    /// <summary>
		/// Creates a new instance of the ServerComboBoxItem class.
		/// </summary>
		/// <param name="image">The image to display for this item.</param>
		/// <param name="loginInfo">The login information associated with this item.</param>
		/// <param name="imageTooltip">Tooltip text shown when hovering over the image.</param>
		/// <param name="displayNameTooltip">Tooltip text shown when hovering over the display name.</param>
		public ServerComboBoxItem(Bitmap image, LoginInfo loginInfo, string imageTooltip, string displayNameTooltip)
        {
            // Stored as given; the constructor does not check any argument for null.
            Image = image;
            LoginInfo = loginInfo;
            ImageTooltip = imageTooltip;
            DisplayNameTooltip = displayNameTooltip;
        }

        /// <summary>
		/// Gets the login information associated with this item.
		/// </summary>
		public LoginInfo LoginInfo { get; }

        /// <summary>
        /// Gets the icon associated with this item.
        /// </summary>
        public Bitmap Image { get; }

        /// <summary>
        /// Gets the text that is shown when the user hovers their mouse over the item image.
        /// </summary>
        public string ImageTooltip { get; }

        /// <summary>
        /// Gets the text that is shown when the user hovers their mouse over the item's display name.
        /// </summary>
        public string DisplayNameTooltip { get; }

        /// <summary>
		/// Gets the string representation of this ServerComboBoxItem - LoginInfo.ToString().
		/// </summary>
		/// <returns>The string representation of this ServerComboBoxItem.</returns>
		public override string ToString() => LoginInfo.ToString();
    }
}
