using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Some helper functions/classes used to create context menus.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class MenuHelper
	{
		/// <summary>
		/// Creates a menu iten fron a data string.
		/// </summary>
		/// <param name="dataString">The data string.</param>
		public static ToolStripMenuItem CreateMenuItemFromDataString(string dataString)
		{
			// Shortened and escaped.			
			ToolStripMenuItem item = new ToolStripMenuItem(TextHelper.EscapeAmpersands(TextHelper.LimitLength(TextHelper.EscapeNewlines(dataString), 50)));

			// Escaping newlines, cutting to 50 characters or doubling ampersands changes the text;
			// any change adds the full string as a tooltip, so "A&B" shown as "A&&B" gets one.
			if(!item.Text.Equals(dataString))
			{
				item.ToolTipText = dataString;
			}

			return item;
		}

		/// <summary>
		/// Adds a seperator.
		/// </summary>
		public static void AddSeparator(this ToolStripItemCollection items)
		{
			// ToolStripItemCollection.Add turns the text "-" into a separator.
			items.Add("-");
		}
	}
}
