using System;
using System.Drawing;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.HtmlControls;

namespace Elteno.Dxp.Web.Forms.Framework
{
	/// <summary>
	/// A generic button. It can either render a server-side color or be delegated to the client-side.
	/// </summary>
	/// <remarks>Do not create instances of this class, use the derived classes like <see cref="MinimizeButtonWebControl"/> instead.
	/// Client-side versions are defined in the "Client/Controls/panelButton.jsx" script.</remarks>
	internal class ButtonWebControl : WebControlBase
	{
		private readonly string[] buttonClasses;

		/// <summary>
		/// Initializes an instance of the <see cref="ButtonWebControl"/> class with an empty <see cref="WebControlBase.PreferredSize"/>.
		/// The should instead give an explicit <see cref="WebControlBase.PreferredSize"/>.
		/// </summary>
		public ButtonWebControl()
		{
			Tooltip = string.Empty;
			Enabled = true;
			ImageUrl = string.Empty;
			ImageUrlOnMouseOver = string.Empty;
			ButtonSize = Size.Empty;
			BackgroundPosition = "center";
		}

		/// <summary>
		/// Initializes an instance of the <see cref="ButtonWebControl"/> with the specified <see cref="WebControl.PreferredSize"/>.
		/// </summary>
		/// <param name="size">The desired button size.</param>
		public ButtonWebControl(Size size) : this()
		{
			// Rejects zero or negative sizes because an empty ButtonSize would make
			// GetPreferredInnerSize fall back to the box font size.
			if (size.Width < 1 || size.Height < 1)
			{
				throw ExceptionHelper.Argument("Not a valid button size.");
			}

			ButtonSize = size;
		}

		/// <summary>
		/// Initializes an instance of the <see cref="ButtonWebControl"/> class with an empty <see cref="WebControlBase.PreferredSize"/>,
		/// a privately set ButtonSize and rendering carried out on the client-side.
		/// </summary>
		/// <param name="buttonClass">The CSS class of the button, based on which the size is taken from.</param>
		protected ButtonWebControl(string buttonClass) : this()
		{
			// With only a CSS class, ButtonSize stays empty, so the size later comes from the
			// styled box, e.g. a 15.6 font size gives a 16 by 16 button.
			buttonClasses = new[] { buttonClass };
			RenderClientSide = true;
		}

		/// <summary>
		/// Initializes an instance of the <see cref="ButtonWebControl"/> class with an empty <see cref="WebControlBase.PreferredSize"/>,
		/// a privately set ButtonSize with the given size, and rendering carried out on the client-side.
		/// </summary>
		/// <param name="size">The given size.</param>
		/// <param name="buttonClass">The CSS class of the button.</param>
		protected ButtonWebControl(Size size, string buttonClass) : this()
		{
			ButtonSize = size;
			buttonClasses = new[] { buttonClass };
			RenderClientSide = true;
		}

		/// <summary>
		/// Occurs after the user clicks the button.
		/// </summary>
		public event EventHandler<EventArgs<Point>> Click;

		/// <summary>
		/// Occurs after the user right clicks the button. On mobiles the <code>ContextMenu</code> is activated on "long click".
		/// </summary>
		public event EventHandler<EventArgs<Point>> ContextMenu;

		/// <summary>
		/// Gets or sets the background position of the button.
		/// </summary>
		public string BackgroundPosition { get; set; }

		/// <summary>
		/// Gets the <see cref="Size" /> requested for the control, if there is one defined by the CSS style sheet.
		/// </summary>
		public Size ButtonSize { get; protected set; }

		/// <summary>
		///  Gets or sets a custom CSS class that will be added. Only used for server-side rendering.
		/// </summary>
		public string CssClass { get; set; }

		/// <inheritdoc />
		/// <remarks>By default, this is set to <see cref="Forms.DockStyle.Left"/>.</remarks>
		public virtual DockStyle DockStyle
		{
			get { return DockStyle.Left; }
		}

		/// <summary>
		/// Gets or sets whether this button can be clicked on.
		/// Only used for server-side rendering. By default, this is set to <code>True</code>.
		/// </summary>
		public bool Enabled { get; set; }

		/// <summary>
		/// Gets or sets a custom url of the image that will be rendered as child. Only used for server-side rendering.
		/// </summary>
		public string ImageUrl { get; set; }

		/// <summary>
		/// Gets or sets a custom url of an image that will be rendered as child of the image. Only used for server-side rendering.
		/// </summary>
		public string ImageUrlOnMouseOver { get; set; }

		/// <summary>
		/// Gets or sets whether the client-side rendering is used. By default, this is set to <code>False</code>.
		/// </summary>
		public bool RenderClientSide { get; set; }

		/// <summary>
		/// Gets or sets the tooltip attribute.
		/// Only used for server-side rendering. By default, this is an empty string.
		/// </summary>
		public string Tooltip { get; set; }

		/// <summary>
		/// SVG image that might be used for rendering. Only used for client-side rendering.
		/// </summary>
		public string SvgImage { get; set; }

		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			// An explicit ButtonSize always wins over the styled size.
			if (!ButtonSize.IsEmpty)
			{
				return ButtonSize;
			}

			Box box = Box;
			// Without a box there is no font size to derive from, so the button asks for no space.
			if (box == null)
			{
				return Size.Empty;
			}
			// The button is square, sized by the rounded font size.
			int size = (int)Math.Round(box.FontSize);
			return new Size(size, size);
		}

		/// <inheritdoc />
		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			//In browsers "onclick" events lead to events on mouse down, and mouse up events, where they are interpreted as clicks only when close enough. Mobiles only have onclick events.
			if ("click".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				// The click arguments are JSON carrying an "offset" bundle that is read as the
				// click point.
				Point offset = JsonBundle.Deserialize(arguments).GetBundle("offset").ToPoint();
				EventHandler<EventArgs<Point>> eh = Click;
				// When nobody handles the event, the call falls through to the base class instead
				// of reporting it as handled.
				if (eh != null)
				{
					eh(this, new EventArgs<Point>(offset));
					return true;
				}
			}
			// Not an else branch: an unhandled "click" also reaches this check, which cannot match
			// it, before going to the base.
			if ("contextMenu".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				Point offset = JsonBundle.Deserialize(arguments).GetBundle("offset").ToPoint();
				EventHandler<EventArgs<Point>> eh = ContextMenu;
				if (eh != null)
				{
					eh(this, new EventArgs<Point>(offset));
					return true;
				}
			}
			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		/// <inheritdoc/>
		protected override Box CreateBoxCore(Box parentBox)
		{
			// Only a parent whose style node allows a Button child gets a button box with the CSS
			// classes; otherwise the base box is used and the classes are dropped.
			if (parentBox != null && ContainmentModel.Button.CanHaveParent(parentBox.StyleNode))
			{
				return new WebControlBox(ContainmentModel.Button[parentBox.StyleNode], this, parentBox, buttonClasses);
			}
			return base.CreateBoxCore(parentBox);
		}

		/// <inheritdoc/>
		protected override HtmlDiv GetContent()
		{
			HtmlDiv contents = base.GetContent();

			// With neither an image nor a CSS class the div is returned bare: no tooltip, cursor,
			// click handler or disabled class, even when enabled.
			if (!string.IsNullOrEmpty(ImageUrl) || !string.IsNullOrEmpty(CssClass))
			{
				if (!string.IsNullOrEmpty(CssClass))
				{
					contents.AddClass(CssClass);
				}

				// On the client side the image comes from the SVG in the initialization script, so
				// no background image is set here.
				if (!RenderClientSide && !string.IsNullOrEmpty(ImageUrl))
				{
					contents.Style["background-image"] = "url(" + ImageUrl + ")";
					// The horizontal position is always centered; BackgroundPosition only sets the
					// vertical part, e.g. "center top".
					contents.Style["background-position"] = "center " + BackgroundPosition;
					contents.Style["background-repeat"] = "no-repeat";
				}

				if (Enabled)
				{
					// Client-side buttons get tooltip and click handling from the initialize
					// script instead of these attributes.
					if (!RenderClientSide)
					{
						if (!string.IsNullOrEmpty(Tooltip))
						{
							contents.ToolTip = Tooltip;
						}
						contents.Style["cursor"] = "pointer";

						if (!string.IsNullOrEmpty(ImageUrlOnMouseOver))
						{
							contents.Attributes["onmouseover"] = Localization.FormatInvariant("$(this).css('background-image','url({0})');", ImageUrlOnMouseOver);
							// Mouse out restores ImageUrl, so the hover image swap is only
							// reversible when ImageUrl is the image set above.
							contents.Attributes["onmouseout"] = Localization.FormatInvariant("$(this).css('background-image','url({0})');", ImageUrl);
						}

						contents.Attributes["onclick"] = GenerateClickScript();
					}
				}
				else
				{
					// The disabled classes are added in both rendering modes, unlike the
					// enabled-only handlers.
					contents.AddClass("disabled sfpc-disabled");
				}
			}

			return contents;
		}

		/// <summary>
		/// Gets the URL to the SVG image that will be rendered. Only used for client-side rendering.
		/// </summary>
		/// <returns>The SVG image URL.</returns>
		protected virtual string GetSvgUrl()
		{
			return SvgImage;
		}

		/// <inheritdoc/>
		protected override void GetContentInitializationScripts(ScriptChanges scripts)
		{
			base.GetContentInitializationScripts(scripts);
			if (RenderClientSide)
			{
				string svgImage = GetSvgUrl();
				// An empty or null SVG URL becomes the literal JavaScript null; otherwise it is
				// quoted as a string.
				string svgImageString = string.IsNullOrEmpty(svgImage) ? "null" : "'" + svgImage + "'";
				// The tooltip is JSON-serialized so quotes in it stay valid script; the
				// right-click script is placed inside an object literal, which is empty when no
				// ContextMenu handler exists.
				ScriptChange scriptStart = new ScriptChange("Elteno.Controls.PanelButton.initialize('#{0}', {1}, {2}, function(){{ {3} }}, {{ {4} }});", Id, JsonSerializer.Serialize(Tooltip), svgImageString, GenerateClickScript(), GenerateRightClickScript());
				scripts.Add(scriptStart);
			}
		}

		private string GenerateClickScript()
		{
			return Localization.FormatInvariant("Elteno.Controls.PanelButton.onClick('{0}');", Id);
		}

		private string GenerateRightClickScript()
		{
			// No handler means no context menu hook, so the browser default menu remains.
			if (ContextMenu == null)
			{
				return string.Empty;
			}

			// Returning false from the handler suppresses the browser's own context menu.
			return Localization.FormatInvariant("onContextmenu: function(){{ Elteno.Controls.PanelButton.onContextMenu('{0}'); return false;}}", Id);
		}
	}
}
