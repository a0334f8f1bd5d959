using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// Adds commands to the system menu (the window menu behind the title bar icon) of a form and
	/// runs the handler of the command the user picks. Where the platform has no system menu
	/// (no user32, as under Mono) the commands are not shown.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SystemContextMenu : NativeWindow, IDisposable
	{
		private const int WM_SYSCOMMAND = 0x0112;
		private const int MF_STRING = 0x0;
		private const int MF_SEPARATOR = 0x800;

		/// <summary>
		/// Command ids below 0xF000 are free for the application; the low four bits must stay clear.
		/// </summary>
		private const int FirstCommandId = 0x1000;

		private readonly Form form;
		private readonly Dictionary<int, Action> handlers = new Dictionary<int, Action>();
		private int nextCommandId = FirstCommandId;

		public SystemContextMenu(Form form)
		{
			this.form = form;
			if (form.IsHandleCreated)
			{
				AssignHandle(form.Handle);
			}
			form.HandleCreated += (sender, e) => AssignHandle(form.Handle);
			form.HandleDestroyed += (sender, e) => ReleaseHandle();
		}

		/// <summary>Adds a separator line below the commands added so far.</summary>
		public void AddSeparator()
		{
			Append(MF_SEPARATOR, 0, null);
		}

		/// <summary>Adds the command <paramref name="text"/>; picking it runs <paramref name="handler"/>.</summary>
		public void AddHandler(string text, Action handler)
		{
			int id = nextCommandId;
			nextCommandId += 0x10;
			handlers[id] = handler;
			Append(MF_STRING, id, text);
		}

		public void Dispose()
		{
			handlers.Clear();
			ReleaseHandle();
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_SYSCOMMAND && handlers.TryGetValue((int)m.WParam & 0xFFF0, out Action handler))
			{
				handler();
				return;
			}
			base.WndProc(ref m);
		}

		private void Append(int flags, int id, string text)
		{
			try
			{
				IntPtr menu = GetSystemMenu(form.Handle, false);
				if (menu != IntPtr.Zero)
				{
					AppendMenu(menu, flags, (IntPtr)id, text);
				}
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
		}

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool AppendMenu(IntPtr hMenu, int uFlags, IntPtr uIDNewItem, string lpNewItem);
	}
}
