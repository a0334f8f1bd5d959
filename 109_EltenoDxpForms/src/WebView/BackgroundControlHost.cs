using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// Hosts the Windows Forms controls of visualizations (ControlHostWebControl) behind the
	/// transparent web page of a main window. The hosted panels are children of the window and
	/// follow the web page's origin and scrolling.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class BackgroundControlHost
	{
		private static readonly List<BackgroundControlHost> Hosts = new List<BackgroundControlHost>();
		private static readonly List<TitleBarExtension> TitleBarExtensions = new List<TitleBarExtension>();

		private readonly List<ControlHostWebControl> webControls = new List<ControlHostWebControl>();

		/// <summary>
		/// Creates the host of a window; it lives as long as the window.
		/// </summary>
		public BackgroundControlHost(Control parentControl)
		{
			Robustness.ValidateArgumentNotNull("parentControl", parentControl);
			ParentControl = parentControl;
			Hosts.Add(this);
			parentControl.Disposed += (sender, e) => Hosts.Remove(this);
		}

		/// <summary>
		/// Raised each time a control is added.
		/// </summary>
		public event EventHandler ControlAdded;

		/// <summary>
		/// The window control the hosted panels are children of.
		/// </summary>
		public Control ParentControl { get; }

		/// <summary>
		/// Where the web page's origin lies in ParentControl's coordinates.
		/// </summary>
		public Point WebControlOrigin { get; private set; }

		/// <summary>
		/// Adds the panel of the web control behind the web page. It is removed when the panel
		/// is disposed.
		/// </summary>
		public void AddControl(ControlHostWebControl webControl)
		{
			Robustness.ValidateArgumentNotNull("webControl", webControl);
			if (webControls.Contains(webControl))
			{
				return;
			}
			webControls.Add(webControl);
			Control container = webControl.ContainerControl;
			container.Disposed += (sender, e) => webControls.Remove(webControl);
			ParentControl.Controls.Add(container);
			ControlAdded?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Moves the web page's origin and lines the hosted panels up with it.
		/// </summary>
		public void SetWebControlOrigin(Point origin)
		{
			if (WebControlOrigin != origin)
			{
				WebControlOrigin = origin;
				foreach (ControlHostWebControl webControl in webControls.ToArray())
				{
					webControl.UpdateBounds();
				}
			}
		}

		/// <summary>
		/// Passes the web page's scroll offset to every hosted control.
		/// </summary>
		public void SetScrollOffset(Point offset)
		{
			foreach (ControlHostWebControl webControl in webControls.ToArray())
			{
				webControl.SetScrollOffset(offset);
			}
		}

		/// <summary>
		/// Finds the hosted web control whose panel is or holds the control.
		/// </summary>
		public bool TryGetControlHostWebControlFromDescendant(Control control, out ControlHostWebControl webControl)
		{
			if (control != null)
			{
				foreach (ControlHostWebControl candidate in webControls)
				{
					if (candidate.Hosts(control))
					{
						webControl = candidate;
						return true;
					}
				}
			}
			webControl = null;
			return false;
		}

		/// <summary>
		/// Registers the title bar extension of a hosted control, so that it can be found from its
		/// visualization. It is forgotten when disposed.
		/// </summary>
		public static void RegisterTitleBarExtension(TitleBarExtension titleBarExtension)
		{
			Robustness.ValidateArgumentNotNull("titleBarExtension", titleBarExtension);
			if (!TitleBarExtensions.Contains(titleBarExtension))
			{
				TitleBarExtensions.Add(titleBarExtension);
				titleBarExtension.Disposed += (sender, e) => TitleBarExtensions.Remove(titleBarExtension);
			}
		}

		/// <summary>
		/// Finds the registered title bar extension whose owner is hosted for the visualization.
		/// </summary>
		public static bool TryGetTitleBarExtension(VisualContent visual, out TitleBarExtension titleBarExtension)
		{
			foreach (BackgroundControlHost host in Hosts)
			{
				foreach (ControlHostWebControl webControl in host.webControls)
				{
					if (!ReferenceEquals(webControl.Model, visual))
					{
						continue;
					}
					foreach (TitleBarExtension candidate in TitleBarExtensions)
					{
						if (candidate.Owner != null && webControl.Hosts(candidate.Owner))
						{
							titleBarExtension = candidate;
							return true;
						}
					}
				}
			}
			titleBarExtension = null;
			return false;
		}
	}
}
