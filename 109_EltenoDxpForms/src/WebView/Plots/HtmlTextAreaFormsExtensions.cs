/*
 * Opens configuration dialogs for HTML text area controls and managed scripts, and builds toolbar
 * items for inserting controls from a registry. Configure asks the control's ViewRegistry for a
 * Form view first, then a PropertyDialog view. CreateControlButtons yields standalone buttons for
 * action and filter factories and sorts every other factory into one of two drop-down buttons.
 * Each item's Tag holds its factory, which the click handlers hand to the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport;

namespace Elteno.Dxp.Forms.WebView.Plots
{
	/// <summary>
	/// Defines extension methods on various HTML text area classes defined in core assembly.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class HtmlTextAreaFormsExtensions
	{
		public static DialogResult Configure(this HtmlTextAreaControl control, Form owner)
		{
			// When edit mode is off, no view is created and the result is Cancel.
			if (!control.EnableEditMode)
			{
				return DialogResult.Cancel;
			}

			ViewRegistry controlViewRegistry = control.Context.GetService<ViewRegistry>();

			// A Form view takes precedence; the using block disposes it after the modal dialog
			// closes, and a null view falls through to the PropertyDialog attempt.
			using (Form form = controlViewRegistry.CreateView<Form>(control))
			{
				if (form != null)
				{
					return form.ShowDialog(owner);
				}
			}

			using (PropertyDialog propertyDialog = controlViewRegistry.CreateView<PropertyDialog>(control))
			{
				if (propertyDialog != null)
				{
					return propertyDialog.ShowPageModal(Resources.GeneralPropertyDialogTitle, null, owner, System.Drawing.Point.Empty);
				}
			}

			// With neither view registered, the control is reported as configured without any
			// dialog shown.
			return DialogResult.OK;
		}

		public static DialogResult Configure(this ManagedJavaScript control, Form owner, bool requireSelectedScript = false)
		{
			// The dialog is disposed once ShowDialog returns, so its result is all that leaves
			// this method.
			using (ManagedJavaScriptDialog dialog = new ManagedJavaScriptDialog(control, requireSelectedScript))
			{
				return dialog.ShowDialog(owner);
			}
		}

		/// <summary>
		/// Creates the toolbar buttons for inserting the controls of the given registry.
		/// </summary>
		public static IEnumerable<ToolStripItem> CreateControlButtons(this HtmlTextAreaControlRegistry registry, Action<HtmlTextAreaControlFactory> addCallback)
		{
			// Standalone buttons handle their own Click, while menu items are handled through
			// their parent's DropDownItemClicked, so the menu items need no handler of their own.
			EventHandler buttonOnClick = (sender, args) =>
			{
				HtmlTextAreaControlFactory factory = (HtmlTextAreaControlFactory) ((ToolStripItem) sender).Tag;
				addCallback(factory);
			};

			ToolStripItemClickedEventHandler onMenuClick = (sender, args) =>
			{
				HtmlTextAreaControlFactory factory = (HtmlTextAreaControlFactory) args.ClickedItem.Tag;
				addCallback(factory);
			};

			ToolStripDropDownButton insertPropertyControlButton = new ToolStripDropDownButton
			{
				DisplayStyle = ToolStripItemDisplayStyle.Image,
				Text = Resources.HtmlTextAreaInserPropertyControlTooltip,
				Image = Resources.HtmlTextAreaInsertPropertyControl
			};

			ToolStripDropDownButton insertDynamicItemControlButton = new ToolStripDropDownButton
			{
				DisplayStyle = ToolStripItemDisplayStyle.Image,
				Text = Resources.HtmlTextAreaInsertDynamicItemControlTooltip,
				Image = Resources.HtmlTextAreaInsertDynamicItemControl
			};

			insertPropertyControlButton.DropDownItemClicked += onMenuClick;
			insertDynamicItemControlButton.DropDownItemClicked += onMenuClick;

			// This is an iterator: nothing is built until enumerated, and each enumeration builds
			// new items. For example, factories Action, Sparkline and one other type yield the
			// action button, then the property drop-down with one item, then the dynamic-item
			// drop-down with one item.
			foreach (var factory in registry.GetRegisteredFactories())
			{
				if (factory.TypeId == HtmlTextAreaControlTypeIdentifiers.Action)
				{
					ToolStripButton actionControlButton = new ToolStripButton
					{
						DisplayStyle = ToolStripItemDisplayStyle.Image,
						Text = Resources.HtmlTextAreaInsertActionControlTooltip,
						Image = Resources.HtmlTextAreaInsertActionControl,
						Tag = factory
					};

					actionControlButton.Click += buttonOnClick;

					yield return actionControlButton;
				}
				else if (factory.TypeId == HtmlTextAreaControlTypeIdentifiers.FilterControl)
				{
					var filterControlButton = new ToolStripButton
					{
						DisplayStyle = ToolStripItemDisplayStyle.Image,
						Text = Resources.HtmlTextAreaInsertFilterControlTooltip,
						Image = Resources.HtmlTextAreaInsertFilterControl,
						Tag = factory
					};

					filterControlButton.Click += buttonOnClick;

					yield return filterControlButton;
				}
				else
				{
					var item = new ToolStripMenuItem
					{
						DisplayStyle = ToolStripItemDisplayStyle.Text,
						AutoSize = true,
						Text = factory.TypeId.DisplayName,
						Tag = factory
					};

					// These four type ids go to the dynamic-item menu; any other factory goes to
					// the property menu.
					if (factory.TypeId == HtmlTextAreaControlTypeIdentifiers.SparklineControl ||
						factory.TypeId == HtmlTextAreaControlTypeIdentifiers.IconControl ||
						factory.TypeId == HtmlTextAreaControlTypeIdentifiers.CalculatedValueControl ||
						factory.TypeId == HtmlTextAreaControlTypeIdentifiers.BulletGraphControl)
					{
						insertDynamicItemControlButton.DropDownItems.Add(item);
					}
					else
					{
						insertPropertyControlButton.DropDownItems.Add(item);
					}
				}
			}

			// Drop-downs are yielded after the loop so their menus are complete, and an empty
			// drop-down is left out.
			if (insertPropertyControlButton.DropDownItems.Count > 0)
			{
				yield return insertPropertyControlButton;
			}

			if (insertDynamicItemControlButton.DropDownItems.Count > 0)
			{
				yield return insertDynamicItemControlButton;
			}
		}
	}
}
