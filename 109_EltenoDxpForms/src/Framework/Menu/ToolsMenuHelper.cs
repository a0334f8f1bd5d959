using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;

namespace Elteno.Dxp.Forms.Framework.Menu
{
	/// <summary>
	/// Fills a context menu with the registered tools of one menu category that apply to a tool context.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class ToolsMenuHelper
	{
		/// <summary>
		/// Adds a menu item for each visible, licensed tool of <paramref name="menuCategory"/> registered
		/// for the type of <paramref name="context"/>, in menu priority order. Clicking an item runs
		/// the tool through the application's tool handler.
		/// </summary>
		/// <param name="serviceProvider">Gives the tool registry, the licences and the tool handler.</param>
		/// <param name="menuCategory">Only tools of this category are added.</param>
		/// <param name="context">The tool context the tools run on.</param>
		/// <param name="items">The collection the items are added to.</param>
		/// <param name="primaryMenu">False for the tools of the product itself, true for the tools that
		/// licensed extensions (custom tools) add; each call adds one of the two groups.</param>
		public static void PopulateToolsMenu(IServiceProvider serviceProvider, MenuCategory menuCategory, object context, ToolStripItemCollection items, bool primaryMenu = false)
		{
			AddTools(serviceProvider, menuCategory, context, items, primaryMenu);
		}

		/// <summary>
		/// As <see cref="PopulateToolsMenu(IServiceProvider, MenuCategory, object, ToolStripItemCollection, bool)"/>,
		/// for callers that name the group flag <paramref name="addLicensedExtensions"/>.
		/// </summary>
		public static void PopulateToolsMenu<TContext>(IServiceProvider serviceProvider, MenuCategory menuCategory, TContext context, ToolStripItemCollection items, bool addLicensedExtensions) where TContext : class
		{
			AddTools(serviceProvider, menuCategory, context, items, addLicensedExtensions);
		}

		private static void AddTools(IServiceProvider serviceProvider, MenuCategory menuCategory, object context, ToolStripItemCollection items, bool extensionTools)
		{
			Robustness.ValidateArgumentNotNull("items", items);
			if (serviceProvider == null || menuCategory == null || context == null || !ToolRegistry.IsToolContext(context.GetType()))
			{
				return;
			}

			ToolRegistry registry = serviceProvider.GetService<ToolRegistry>();
			LicenseManager licenses = serviceProvider.GetService<LicenseManager>();
			if (registry == null)
			{
				return;
			}

			var tools = registry.GetTools(menuCategory, context.GetType())
				.Where(t => IsExtensionTool(t) == extensionTools)
				.Where(t => licenses == null || t.IsLicensed(licenses))
				.Where(t => t.InternalIsVisible(context))
				.OrderBy(t => t.MenuPriority);
			foreach (Tool tool in tools)
			{
				Tool current = tool;
				var item = new ToolStripMenuItem(current.MenuText)
				{
					ToolTipText = current.MenuTooltipText,
					Enabled = current.InternalIsEnabled(context),
					Checked = current.IsCheckboxChecked(context)
				};
				item.Click += delegate
				{
					IToolHandler handler = serviceProvider.GetService<IToolHandler>();
					if (handler != null)
					{
						handler.TryExecute(current, context);
					}
				};
				items.Add(item);
			}
		}

		private static bool IsExtensionTool(Tool tool)
		{
			for (Type type = tool.GetType(); type != null; type = type.BaseType)
			{
				if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(CustomTool<>))
				{
					return true;
				}
			}
			return false;
		}
	}
}
