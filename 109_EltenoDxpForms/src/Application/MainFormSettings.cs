/*
 * Saves and restores the main window's bounds and maximized state as local user preferences. Size
 * and position are stored in ten-thousandths of the working area of the screen the window was on,
 * together with that working area, so ApplyTo can rescale them, and falls back to a centered
 * default size when no screen matches.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application
{
	[PersistenceVersion(2, 0)]
	[DoNotUseOutsideAssembly]
	internal sealed class MainFormSettings : PreferenceBase
	{
		public override string Category
		{
			get
			{
				return "AnalysisApplication";
			}
		}

		public override string SubCategory
		{
			get
			{
				return "MainFormSettings";
			}
		}

		private Point MainFormLocation
		{
			get
			{
				return this.mainFormLocation.Value;
			}
			set
			{
				this.mainFormLocation.Value = value;
			}
		}

		private bool MainFormMaximized
		{
			get
			{
				return this.mainFormMaximized.Value;
			}
			set
			{
				this.mainFormMaximized.Value = value;
			}
		}

		private Size MainFormSize
		{
			get
			{
				return this.mainFormSize.Value;
			}
			set
			{
				this.mainFormSize.Value = value;
			}
		}

		private Rectangle ScreenArea
		{
			get
			{
				return this.screenArea.Value;
			}
			set
			{
				this.screenArea.Value = value;
			}
		}

		public MainFormSettings()
		{
			// Each value starts empty or false, which ApplyTo reads as nothing saved.
			this.screenArea = base.AddPreference<Rectangle>(new PreferenceProperty<Rectangle>("ScreenArea", "1.0", PreferencePersistenceScope.Local, PreferenceUsage.UserLocal, Rectangle.Empty));
			this.mainFormSize = base.AddPreference<Size>(new PreferenceProperty<Size>("MainFormSize", "1.0", PreferencePersistenceScope.Local, PreferenceUsage.UserLocal, Size.Empty));
			this.mainFormMaximized = base.AddPreference<bool>(new PreferenceProperty<bool>("MainFormMaximized", "1.0", PreferencePersistenceScope.Local, PreferenceUsage.UserLocal, false));
			this.mainFormLocation = base.AddPreference<Point>(new PreferenceProperty<Point>("MainFormLocation", "1.0", PreferencePersistenceScope.Local, PreferenceUsage.UserLocal, Point.Empty));
		}

		public void ApplyTo(Form form)
		{
			// Saved bounds are used only when some screen's working area equals the saved one
			// exactly; otherwise the primary screen's area is used with the default size.
			Rectangle rectangle = Screen.PrimaryScreen.WorkingArea;
			Rectangle screenArea = this.ScreenArea;
			bool savedScreenFound = false;
			Screen[] allScreens = Screen.AllScreens;
			for (int i = 0; i < allScreens.Length; i++)
			{
				Rectangle workingArea = allScreens[i].WorkingArea;
				if (workingArea == screenArea)
				{
					rectangle = workingArea;
					savedScreenFound = true;
					break;
				}
			}
			Size mainFormSize = this.MainFormSize;
			if (mainFormSize.IsEmpty || !savedScreenFound)
			{
				// Default is 85% of the working area, but at least 1024 by 768, or the whole area
				// when it is smaller. On a 1920 by 1040 area: width max(1024, 1632) = 1632, height
				// max(768, 884) = 884, centered at offset 144, 78. This path leaves the maximized
				// state unset.
				mainFormSize.Width = Math.Max(Math.Min(1024, rectangle.Width), (int)((double)rectangle.Width * 0.85));
				mainFormSize.Height = Math.Max(Math.Min(768, rectangle.Height), (int)((double)rectangle.Height * 0.85));
				int x = (rectangle.Width - mainFormSize.Width) / 2;
				int y = (rectangle.Height - mainFormSize.Height) / 2;
				form.SetDesktopBounds(x, y, mainFormSize.Width, mainFormSize.Height);
				return;
			}
			// The state is set to Normal before the bounds and to maximized last, so the restore
			// bounds become the saved normal ones.
			form.WindowState = FormWindowState.Normal;
			// Rescales from ten-thousandths: a stored width of 6666 on a 1920-wide area gives 6666
			// * 1920 / 10000 = 1279.
			mainFormSize.Width = mainFormSize.Width * rectangle.Width / 10000;
			mainFormSize.Height = mainFormSize.Height * rectangle.Height / 10000;
			form.Size = mainFormSize;
			Point mainFormLocation = this.MainFormLocation;
			mainFormLocation.X = mainFormLocation.X * rectangle.Width / 10000;
			mainFormLocation.Y = mainFormLocation.Y * rectangle.Height / 10000;
			form.Left = mainFormLocation.X;
			form.Top = mainFormLocation.Y;
			form.WindowState = (this.MainFormMaximized ? FormWindowState.Maximized : FormWindowState.Normal);
		}

		public void SaveFrom(Form form)
		{
			bool val = form.WindowState == FormWindowState.Maximized;
			Size val2 = form.Size;
			Point val3 = form.Location;
			// A maximized or minimized window saves its restore bounds instead of its current
			// ones.
			if (form.WindowState != FormWindowState.Normal)
			{
				val2 = form.RestoreBounds.Size;
				val3 = form.RestoreBounds.Location;
			}
			Rectangle empty = Rectangle.Empty;
			Screen[] allScreens = Screen.AllScreens;
			// The screen is the first whose working area contains the window's top-left corner; if
			// none does, nothing is changed or saved.
			for (int i = 0; i < allScreens.Length; i++)
			{
				Rectangle workingArea = allScreens[i].WorkingArea;
				if (workingArea.Contains(val3))
				{
					empty = workingArea;
					break;
				}
			}
			if (empty.IsEmpty)
			{
				return;
			}
			this.ScreenArea = empty;
			Rectangle rectangle = empty;
			// Scales to ten-thousandths with integer division: a 1280-wide window on a 1920-wide
			// area stores 10000 * 1280 / 1920 = 6666.
			val2.Width = 10000 * val2.Width / rectangle.Width;
			val2.Height = 10000 * val2.Height / rectangle.Height;
			this.MainFormSize = val2;
			val3.X = 10000 * val3.X / rectangle.Width;
			val3.Y = 10000 * val3.Y / rectangle.Height;
			this.MainFormLocation = val3;
			this.MainFormMaximized = val;
			base.Save();
		}

		private const int ScaleFactor = 10000;

		private readonly PreferenceProperty<Point> mainFormLocation;

		private readonly PreferenceProperty<bool> mainFormMaximized;

		private readonly PreferenceProperty<Size> mainFormSize;

		private readonly PreferenceProperty<Rectangle> screenArea;
	}
}
