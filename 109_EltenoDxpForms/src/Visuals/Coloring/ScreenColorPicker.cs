using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.WebView;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	/// <summary>
	/// Lets the user pick a color anywhere on the screen: a still image of the screen is shown
	/// over all displays; a click takes the color under the pointer, Escape cancels.
	/// </summary>
	internal static class ScreenColorPicker
	{
		/// <summary>
		/// Shows the picker for a web page: the color clicked is handed to the page as a
		/// "screencolorpicked" event whose detail is the color as #rrggbb.
		/// </summary>
		public static void Show(IWin32Window owner, IWebBrowser browser)
		{
			Show(owner, color => browser.TryEval(
				string.Format(System.Globalization.CultureInfo.InvariantCulture,
					"window.dispatchEvent(new CustomEvent('screencolorpicked', {{ detail: '#{0:x2}{1:x2}{2:x2}' }}))",
					color.R, color.G, color.B),
				out object _));
		}

		/// <summary>
		/// Shows the picker; <paramref name="colorPicked"/> is called with the color clicked.
		/// </summary>
		public static void Show(IWin32Window owner, Action<Color> colorPicked)
		{
			Rectangle bounds = SystemInformation.VirtualScreen;
			var screenImage = new Bitmap(bounds.Width, bounds.Height);
			using (Graphics graphics = Graphics.FromImage(screenImage))
			{
				graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
			}

			var form = new Form
			{
				FormBorderStyle = FormBorderStyle.None,
				StartPosition = FormStartPosition.Manual,
				Bounds = bounds,
				ShowInTaskbar = false,
				TopMost = true,
				KeyPreview = true,
				Cursor = Cursors.Cross,
				BackgroundImage = screenImage,
				BackgroundImageLayout = ImageLayout.None
			};
			form.MouseClick += delegate(object sender, MouseEventArgs e)
			{
				Color color = screenImage.GetPixel(
					Math.Max(0, Math.Min(screenImage.Width - 1, e.X)),
					Math.Max(0, Math.Min(screenImage.Height - 1, e.Y)));
				form.Close();
				colorPicked(color);
			};
			form.KeyDown += delegate(object sender, KeyEventArgs e)
			{
				if (e.KeyCode == Keys.Escape)
				{
					form.Close();
				}
			};
			form.FormClosed += delegate
			{
				screenImage.Dispose();
				form.Dispose();
			};
			form.Show(owner);
		}
	}
}
