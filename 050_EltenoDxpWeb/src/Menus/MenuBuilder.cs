/*
 * Produces the web client's main menu bar and its context menus as lazy trees of MenuItem values,
 * combining fixed entries with entries drawn from the tool registry. Build yields the top-level
 * menus in display order, and most of them are filled by a private iterator per menu, so nothing
 * is constructed until a caller enumerates. Registry tools reach the menus in three ways: as a
 * flat list per category through BuildMenuItemsForTools, as a grouped tree through
 * BuildToolMenuItems whose output Filter merges by identifier, and as extra top-level menus that
 * CustomMenuNode assembles from custom-category paths. Services such as ToolRegistry, HelpRegistry
 * and PanelRegistry are read from the AnalysisApplication only when the matching iterator runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Predictives;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Export.Tools;
using Keys = System.Windows.Forms.Keys;

namespace Elteno.Dxp.Web.Menus
{
	/// <summary>
	/// Fallback menu builder that creates all menus using the <see cref="ToolRegistry"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MenuBuilder
	{
		/// <summary>
		/// Every builder member is static, so an instance holds no state.
		/// </summary>
		public MenuBuilder()
		{
		}

		/// <summary>
		/// Leaf of the custom menu tree: wraps one registry tool, which Traverse turns into a tool
		/// menu item.
		/// </summary>
		private sealed class ToolNode : CustomMenuNode
		{
			public ToolNode(Tool tool)
			{
				Tool = tool;
			}

			public Tool Tool { get; }
		}

		/// <summary>
		/// Folder of the custom menu tree, one per path segment; its name is both the lookup key
		/// for ContainsFolder and GetNode and the display text of the submenu it becomes.
		/// </summary>
		private sealed class TreeNode : CustomMenuNode
		{
			public TreeNode(string folderName)
			{
				FolderName = folderName;
			}

			public string FolderName { get; }
		}

		/// <summary>
		/// Mutable tree that groups custom-category tools into nested folders before it is
		/// flattened into MenuItems. The root made by Create is a plain CustomMenuNode with no
		/// name, so only its children become top-level menus.
		/// </summary>
		internal class CustomMenuNode
		{
			#region private members

			/// <summary>
			/// Insertion order is kept and Traverse emits children in that order, so folders and
			/// tools appear in the order the registry first supplied them.
			/// </summary>
			private readonly List<CustomMenuNode> children;

			#endregion

			#region public members

			/// <summary>
			/// Protected, so outside this class nodes come only from the two subclasses, while
			/// Create can still make the nameless root.
			/// </summary>
			protected CustomMenuNode()
			{
				children = new List<CustomMenuNode>();
			}

			/// <summary>
			/// Builds the tree in one pass over the tools: for each eligible tool it walks its
			/// category path from the root, reusing folders by name and creating missing ones, then
			/// appends the tool under the last folder. Example: tools with paths Reports/Monthly
			/// and Reports give a root with one Reports folder holding a Monthly folder (with the
			/// first tool) followed by the second tool.
			/// </summary>
			public static CustomMenuNode Create(IEnumerable<Tool> tools)
			{
				var root = new CustomMenuNode();
				foreach (Tool tool in tools)
				{
					CustomMenuNode current = root;
					// Only tools whose context is the application or the document qualify; page
					// and visual-content tools are left to the context menus built further below.
					if ((tool.ContextType == typeof(AnalysisApplication)) ||
						(tool.ContextType == typeof(Document)))
					{
						// A tool in any category other than a custom one is dropped from this tree
						// entirely.
						if (tool.Category is MenuCategory.CustomCategory)
						{
							// Each iteration descends one level, so current ends at the deepest
							// folder of the path.
							foreach (string folderName in MenuCategory.GetPath(tool.Category))
							{
								// Add `current` folder -- if we have to...
								if (current.ContainsFolder(folderName))
								{
									// Reusing the existing folder is what merges tools that share
									// a path prefix into one submenu instead of duplicating it.
									current = current.GetNode(folderName);
								}
								else
								{
									// A new folder is appended after the existing children,
									// keeping first-seen order among siblings.
									var treeNode = new TreeNode(folderName);
									current.Add(treeNode);
									current = treeNode;
								}
							}

							// If GetPath yields no segments, current is still the root, so the
							// tool becomes a top-level item beside the custom menus.
							current.Add(new ToolNode(tool));
						}
					}
				}

				return root;
			}

			/// <summary>
			/// The counter is a local captured by the lambda, so every enumeration of Menus
			/// restarts numbering at 0, and all nested submenus of that enumeration share and
			/// advance the same counter.
			/// </summary>
			public IEnumerable<MenuItem> Menus()
			{
				// we use a counter to get a unique identifier.
				int counter = 0;
				// Nested submenus are lazy, so identifier numbers are handed out in the order the
				// consumer walks the items, not in tree order fixed up front.
				foreach (MenuItem item in Traverse(() => counter++))
				{
					yield return item;
				}
			}

			private IList<CustomMenuNode> Children
			{
				get { return children; }
			}

			/// <summary>
			/// Linear scan of direct children only; ToolNode children are ignored, so a tool never
			/// blocks or matches a folder name, and names are compared with EqualsOrdinal.
			/// </summary>
			private bool ContainsFolder(string folderName)
			{
				foreach (CustomMenuNode child in children)
				{
					if (child is TreeNode node)
					{
						if (node.FolderName.EqualsOrdinal(folderName))
						{
							return true;
						}
					}
				}

				return false;
			}

			/// <summary>
			/// Same scan as ContainsFolder but returns the folder; Create calls it only after
			/// ContainsFolder has found a match, so the null result is not reached from there.
			/// </summary>
			private CustomMenuNode GetNode(string folderName)
			{
				foreach (CustomMenuNode child in children)
				{
					if (child is TreeNode node)
					{
						if (node.FolderName.EqualsOrdinal(folderName))
						{
							return node;
						}
					}
				}

				return null;
			}

			private void Add(CustomMenuNode customMenuNode)
			{
				Children.Add(customMenuNode);
			}

			/// <summary>
			/// Recursively maps children to MenuItems: folders become submenus whose children are
			/// produced lazily by the same method on the folder, and tools become tool items; the
			/// getCounter delegate is passed down so every level draws from one counter.
			/// </summary>
			private IEnumerable<MenuItem> Traverse(Func<int> getCounter)
			{
				if (Children.Count > 0)
				{
					foreach (CustomMenuNode child in Children)
					{
						if (child is TreeNode node)
						{
							// Folder identifiers are custom ids of the form customTopLevel-N; for
							// example the first folder reached yields customTopLevel-0 and the
							// next customTopLevel-1, regardless of folder names.
							yield return MenuItem.CreateSubMenu(
								new MenuItemIdentifier($"customTopLevel-{getCounter()}", true),
								node.FolderName,
								node.Traverse(getCounter));
						}
						// A child is either a TreeNode or a ToolNode, so at most one of the two
						// checks matches.
						if (child is ToolNode toolNode)
						{
							yield return MenuItem.CreateToolMenuItem(toolNode.Tool);
						}
					}
				}
			}

			#endregion
		}

		/// <summary>
		/// Yields the main menu bar in display order: File, Edit, Data, Visualizations, View,
		/// Tools, then any custom tool menus, then Help and the user menu. Each submenu's children
		/// are another lazy iterator, evaluated only when that submenu is enumerated.
		/// </summary>
		public static IEnumerable<MenuItem> Build(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.MainFormFileMenu,
				WebControlResources.MainFormFileMenu,
				BuildFileMenu(analysisApplication));
			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.MainFormEditMenu,
				WebControlResources.MainFormEditMenu,
				BuildEditMenu(analysisApplication));

			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.MainFormDataMenu,
				WebControlResources.MainFormDataMenu,
				BuildDataMenu());
			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.MainFormVisualizeMenu,
				WebControlResources.MainFormVisualizationsMenu,
				BuildVisualizationsMenu());

			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.MainFormViewMenu,
				WebControlResources.MainFormViewMenu,
				BuildViewMenu(analysisApplication));

			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.MainFormToolsMenu,
				WebControlResources.MainFormToolsMenu,
				BuildToolsMenu(analysisApplication));

			// Custom top-level menus sit between Tools and Help; RequireService is used here, so
			// the tool registry must be registered before this point is enumerated.
			foreach (MenuItem item in BuildCustomTopLevelMenus(
				analysisApplication.RequireService<ToolRegistry>()))
			{
				yield return item;
			}

			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.MainFormHelpMenu,
				WebControlResources.MainFormHelpMenu,
				BuildHelpMenu(analysisApplication));

			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.MainFormUserMenu,
				WebControlResources.MainFormUserMenu,
				BuildUserMenu(analysisApplication));
		}

		/// <summary>
		/// Collapses submenus that share an identifier into one submenu at the position of the
		/// first occurrence, recursively at every level. Example: [A{x}, y, A{z}] becomes [A{x, z},
		/// y]; the second A is skipped because its identifier is already in seenIds.
		/// </summary>
		internal static List<MenuItem> Filter(MenuItem[] items)
		{
			var seenIds = new HashSet<MenuItemIdentifier>();
			var filteredItems = new List<MenuItem>();
			foreach (var item in items)
			{
				// Only submenu identifiers are recorded, so this skip applies only to later copies
				// of a submenu already merged.
				if (seenIds.Contains(item.Identifier))
				{
					continue;
				}
				else if (!item.IsSubMenu)
				{
					// Leaf items are added as they come, so two leaves with the same identifier
					// both stay.
					filteredItems.Add(item);
				}
				else
				{
					seenIds.Add(item.Identifier);

					// Gathers the children of every same-identifier entry in the whole array, then
					// filters them again so nested groups with equal identifiers also merge;
					// ToArray forces the lazy children to be built here.
					var children = Filter(items.Where(i => Equals(i.Identifier, item.Identifier)).SelectMany(i => i.Children).ToArray());
					// The merged submenu takes its display name and tooltip from the first
					// occurrence; later copies contribute only children.
					var parent = MenuItem.CreateSubMenu(item.Identifier, item.DisplayName, item.Tooltip, children);
					filteredItems.Add(parent);
				}
			}

			return filteredItems;
		}

		/// <summary>
		/// Supplies the roots and entries that the context menus are built from: page and
		/// visual-content context roots, the open-file entry and its tool submenu, and the
		/// add-comment entry.
		/// </summary>
		public static IEnumerable<MenuItem> BuildContextMenus(AnalysisApplication analysisApplication)
		{
			// The root labels are plain literals, not resources.
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.PageContextMenu, "Root of Page Context menu", BuildPageContextMenu(analysisApplication));
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.VisualContentContextMenu, "Root of Visual Context menu", BuildVisualContentContextMenu(analysisApplication));
			yield return MenuItem.Create(MenuItemIdentifiers.FileOpenFile, WebControlResources.MainFormOpen, LicensedFeatures.OpenFile, Keys.None);
			// File-open tools from both the application and the document registries, merged and
			// filtered under the fileOpen hook.
			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.FileOpenToolsSubMenu, WebControlResources.MainFormOpenFrom,
				BuildToolMenuItems(analysisApplication, MenuCategory.FileOpen, "fileOpen", typeof(AnalysisApplication), typeof(Document)));
			yield return MenuItem.Create(MenuItemIdentifiers.AddNewComment, WebControlResources.AddNewCommentDropDownMenuItemText);
		}

		/// <summary>
		/// Layout commands for the visualizations on a page, each gated by
		/// AnyAuthorLicensedFeature, followed by the fixed-splitter edit toggle.
		/// </summary>
		private static IEnumerable<MenuItem> BuildArrangeVisualizationsMenu()
		{
			yield return MenuItem.Create(MenuItemIdentifiers.ViewArrangeVisualizationsEvenly, WebControlResources.MainFormArrangeEvenly, AnyAuthorLicensedFeature.Instance);
			yield return MenuItem.Create(MenuItemIdentifiers.ViewArrangeVisualizationsSideBySide, WebControlResources.MainFormArrangeSideBySide, AnyAuthorLicensedFeature.Instance);
			yield return MenuItem.Create(MenuItemIdentifiers.ViewArrangeVisualizationsStacked, WebControlResources.MainFormArrangeStacked, AnyAuthorLicensedFeature.Instance);
			yield return MenuItem.Create(MenuItemIdentifiers.ViewArrangeVisualizationsMaximizeActive, WebControlResources.MainFormArrangeMaximizeActive, AnyAuthorLicensedFeature.Instance);

			yield return MenuItem.Create(MenuItemIdentifiers.ToggleFixedSplitterEditMode, WebControlResources.MainFormEditFixedSplitterPositions, null, AnyAuthorLicensedFeature.Instance);
		}

		/// <summary>
		/// Three groups split by separators: copying data, copying rows by scope (all, filtered,
		/// marked), then bookmarks and an image of the active visualization, each under its own
		/// licensed feature.
		/// </summary>
		private static IEnumerable<MenuItem> BuildCopySpecialMenu()
		{
			yield return MenuItem.Create(MenuItemIdentifiers.EditCopySpecialDataForAllItems, WebControlResources.MainFormCopySpecialDataForAllItems, LicensedFeatures.ExportData);
			yield return MenuItem.Create(MenuItemIdentifiers.EditCopySpecialDataForMarkedItems, WebControlResources.MainFormCopySpecialDataForMarkedItems, LicensedFeatures.ExportData);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.EditCopySpecialAllRows, WebControlResources.MainFormCopySpecialAllRows, LicensedFeatures.ExportData);
			yield return MenuItem.Create(MenuItemIdentifiers.EditCopySpecialFilteredRows, WebControlResources.MainFormCopySpecialFilteredRows, LicensedFeatures.ExportData);
			yield return MenuItem.Create(MenuItemIdentifiers.EditCopySpecialMarkedRows, WebControlResources.MainFormCopySpecialMarkedRows, LicensedFeatures.ExportData);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.EditCopySpecialActivePageBookmark, WebControlResources.MainFormCopySpecialActivePage, LicensedFeatures.CreatePage);
			yield return MenuItem.Create(MenuItemIdentifiers.EditCopySpecialActiveVisualizationBookmark, WebControlResources.MainFormCopySpecialActiveVisualization, LicensedFeatures.CreatePage);
			yield return MenuItem.Create(MenuItemIdentifiers.EditCopySpecialActiveVisualization, WebControlResources.MainFormCopySpecialActiveVisualizationImage, LicensedFeatures.ExportImage);
		}

		/// <summary>
		/// Builds the custom-category tree from every registered tool and streams its top-level
		/// items; the tree is rebuilt on each enumeration.
		/// </summary>
		private static IEnumerable<MenuItem> BuildCustomTopLevelMenus(ToolRegistry toolRegistry)
		{
			CustomMenuNode root = CustomMenuNode.Create(toolRegistry.AllTools);
			foreach (MenuItem menu in root.Menus())
			{
				yield return menu;
			}
		}

		/// <summary>
		/// Data menu sections: adding content, derived columns and hierarchies, transformations,
		/// reloading, data table and function properties, and data connections.
		/// </summary>
		private static IEnumerable<MenuItem> BuildDataMenu()
		{
			yield return MenuItem.Create(MenuItemIdentifiers.ShowContentFlyout, UIPath.Data.AddContent.Name, null, AnyAuthorLicensedFeature.Instance, Keys.O | Keys.Control);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.InsertCalculatedColumn, UIPath.Data.AddCalculatedColumn.Name, LicensedFeatures.InsertNewColumn);
			yield return MenuItem.Create(MenuItemIdentifiers.InsertBinnedColumn, UIPath.Data.AddBinnedColumn.Name, LicensedFeatures.InsertNewColumn);
			yield return MenuItem.Create(MenuItemIdentifiers.InsertPredictedColumns, WebControlResources.MainFormPredictedColumns, LicensedFeatures.InsertNewColumn);
			yield return MenuItem.Create(MenuItemIdentifiers.InsertHierarchy, UIPath.Data.AddHierarchy.Name, LicensedFeatures.AdvancedDataProperties);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.InsertTransformations, UIPath.Data.TransformData.Name, LicensedFeatures.MergeData);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ReloadLinkedData, WebControlResources.MainFormReloadLinkedData, LicensedFeatures.OpenLinkedData);
			yield return MenuItem.Create(MenuItemIdentifiers.ReloadAllData, WebControlResources.MainFormReloadAllData, LicensedFeatures.OpenLinkedData);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ShowDataCanvas, WebControlResources.MainFormDataCanvas, null, LicensedFeatures.ManageDataTables);
			yield return MenuItem.Create(MenuItemIdentifiers.EditDataAdapterProperties, WebControlResources.MainFormDataConnectionProperties, LicensedFeatures.ManageDataTables);
			yield return MenuItem.Create(MenuItemIdentifiers.EditDataTableProperties, WebControlResources.MainFormDataTableProperties, LicensedFeatures.ManageDataTables);
			yield return MenuItem.Create(MenuItemIdentifiers.EditDataProperties, WebControlResources.MainFormColumnProperties, LicensedFeatures.SimpleDataProperties);
			yield return MenuItem.Create(MenuItemIdentifiers.EditDataFunctions, WebControlResources.MainFormDataFunctionProperties, LicensedFeatures.RegisterDataFunctions);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsEditDataAccessConnectionsAndDataSources, WebControlResources.MainFormManageDataConnections, LicensedFeatures.ManageDataTables);
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsCreateInformationLink, WebControlResources.MainFormInformationDesigner, LicensedFeatures.CreateInformationLink);
		}

		/// <summary>
		/// Developer entries for the embedded browser, with shortcuts combining several modifier
		/// keys, followed by visualization mod entries gated by the mods development function.
		/// </summary>
		private static IEnumerable<MenuItem> BuildDevelopmentMenu()
		{
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsDeveloperTools, WebControlResources.MainFormDeveloperTools, Keys.F12 | Keys.Alt | Keys.Control | Keys.Shift);
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsBrowserReload, WebControlResources.MainFormBrowserReload, Keys.F5 | Keys.Alt | Keys.Control | Keys.Shift);
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsCopyBrowserUrl, WebControlResources.MainFormCopyBrowserUrl);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsModCreate, WebControlResources.MainFormCreateVisualizationMod, CustomLicense.Functions.ModsDevelopment);
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsModDeveloperMode, null, CustomLicense.Functions.ModsDevelopment);
		}

		/// <summary>
		/// Edit menu: clipboard, markings, filter and marking reset, the marked-rows submenu, and
		/// filter panel organisation.
		/// </summary>
		private static IEnumerable<MenuItem> BuildEditMenu(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.Create(MenuItemIdentifiers.EditCopy, WebControlResources.MainFormCopy, LicensedFeatures.ExportData, Keys.C | Keys.Control);
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.EditCopySpecialSubMenu, WebControlResources.MainFormCopySpecial, BuildCopySpecialMenu());
			yield return MenuItem.Create(MenuItemIdentifiers.EditPaste, WebControlResources.MainFormPaste, LicensedFeatures.OpenFileData, Keys.V | Keys.Control);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.EditMarkings, WebControlResources.EditMarkingsDropDownMenuItem_Title, AnyAuthorLicensedFeature.Instance);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.EditResetAllFilters, WebControlResources.MainFormResetAllFilters, Keys.R | Keys.Control);
			yield return MenuItem.Create(MenuItemIdentifiers.EditResetVisibleFilters, WebControlResources.MainFormResetVisibleFilters);
			yield return MenuItem.Create(MenuItemIdentifiers.EditMarkFilteredRows, WebControlResources.MainFormMarkFilteredRows, Keys.A | Keys.Control);
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.EditMarkedRows, WebControlResources.MainFormMarkedRows, BuildMarkedRowsMenu(analysisApplication));
			yield return MenuItem.Create(MenuItemIdentifiers.EditResetAllMarkings, WebControlResources.MainFormResetAllMarkings);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.EditFilterPanelProperties, WebControlResources.MainFormOrganizeFilters, LicensedFeatures.AdvancedFilterPanelProperties);
			yield return MenuItem.Create(MenuItemIdentifiers.EditApplyFilterOrganization, WebControlResources.MainFormApplyFilterOrganization, LicensedFeatures.AdvancedFilterPanelProperties);
		}

		/// <summary>
		/// Export menu: three items whose identifiers come from export tool types, then fixed
		/// export commands, then registry export tools.
		/// </summary>
		private static IEnumerable<MenuItem> BuildExportMenu(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.Create(new MenuItemIdentifier(typeof(PdfExportPlotTool)), WebControlResources.PdfExportPlotToolMenuText);
			yield return MenuItem.Create(new MenuItemIdentifier(typeof(ExcelExportTool)), WebControlResources.ExcelExportTableToolMenuText, WebControlResources.ExcelExportTableToolMenuTooltip, LicensedFeatures.ExportData);
			yield return MenuItem.Create(new MenuItemIdentifier(typeof(ExportPlotImageTool)), WebControlResources.MainFormExportVisualizationToImage, LicensedFeatures.ExportImage);
			yield return MenuItem.Create(MenuItemIdentifiers.FileExportData, WebControlResources.MainFormExportData, LicensedFeatures.ExportData);
			yield return MenuItem.Create(MenuItemIdentifiers.FileExportDataToLibrary, WebControlResources.MainFormExportDataToLibrary, LicensedFeatures.SaveToLibrary);
			yield return MenuItem.Create(MenuItemIdentifiers.ExportTableWithFormattedValues, WebControlResources.AnalysisMenuExportTable, LicensedFeatures.ExportData);
			yield return MenuItem.Create(MenuItemIdentifiers.ExportTableWithInvariantValues, WebControlResources.AnalysisMenuExportTableNoFormatting, LicensedFeatures.ExportData);

			yield return MenuItem.CreateSeparator();
			// Unlike BuildToolMenuItems, this gives a flat list of document-context Export tools,
			// without group submenus or identifier merging.
			foreach (MenuItem item in BuildMenuItemsForTools<Document>(
				analysisApplication.RequireService<ToolRegistry>(),
				MenuCategory.Export))
			{
				yield return item;
			}
		}

		/// <summary>
		/// File menu: open and save variants, export and share submenus, print tools, library,
		/// analysis properties and exit, split into sections by separators.
		/// </summary>
		private static IEnumerable<MenuItem> BuildFileMenu(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.Create(MenuItemIdentifiers.FileOpen, WebControlResources.MainFormOpen, LicensedFeatures.OpenFile, Keys.O | Keys.Control);
			yield return MenuItem.Create(MenuItemIdentifiers.FileSave, WebControlResources.MainFormSave, null, Keys.S | Keys.Control);
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.FileSaveAsSubMenu, WebControlResources.MainFormSaveAs, BuildSaveAsMenu(analysisApplication));
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.FileSaveCopySubMenu, WebControlResources.MainFormSaveCopyAs, BuildSaveCopyAsMenu());
			yield return MenuItem.Create(MenuItemIdentifiers.FileRevert, WebControlResources.MainFormRevert);
			yield return MenuItem.Create(MenuItemIdentifiers.ViewVersionHistory, WebControlResources.ViewVersionHistory);
			yield return MenuItem.Create(MenuItemIdentifiers.FileClose, WebControlResources.MainFormClose, Keys.W | Keys.Control);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.ExportSubMenu, WebControlResources.MainFormExport, BuildExportMenu(analysisApplication));
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.FileShareToolsSubMenu, WebControlResources.MainFormShare, BuildShareMenu(analysisApplication));
			// Print-category document tools are inlined at this level rather than placed in a
			// submenu; the file hook keeps their group identifiers apart from other menus.
			foreach (MenuItem item in BuildToolMenuItems(
				analysisApplication, MenuCategory.Print, "file",
				typeof(Document)))
			{
				yield return item;
			}

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.FileLibraryBrowser, WebControlResources.MainFormLibraryApp, LicensedFeatures.OpenFromLibrary);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.OpenAnalysisInProfessionalClient, WebControlResources.OpenAnalysisMenuItemTitle, LicensedFeatures.SaveDxpFile);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.EditDocumentProperties, WebControlResources.MainFormAnalysisProperties, LicensedFeatures.AdvancedDocumentProperties);
			yield return MenuItem.Create(MenuItemIdentifiers.FileScriptTrust, WebControlResources.MainFormManageTrust, License.Functions.AlwaysEnabled);
			yield return MenuItem.Create(MenuItemIdentifiers.AnalysisInformation, WebControlResources.AnalysisInformationDialogTitle);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.FileExit, WebControlResources.MainFormExit);
		}

		/// <summary>
		/// Help menu; the additional topics submenu appears only when help items are registered.
		/// </summary>
		private static IEnumerable<MenuItem> BuildHelpMenu(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.Create(MenuItemIdentifiers.HelpIntroduction, WebControlResources.MainFormHelpTopics, shortcutKeys: Keys.F1);

			foreach (MenuItem item in BuildAdditionalHelpMenu(analysisApplication))
			{
				yield return item;
			}

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.HelpDownloads, WebControlResources.MainFormHelpDownloads, LicensedFeatures.WebAuthor);

			yield return MenuItem.CreateSeparator();
			// Support, community and about labels come from the cobranding service rather than
			// resources, so they follow whatever text it supplies.
			var cobrandingService = analysisApplication.RequireService<CobrandingService>();
			yield return MenuItem.Create(MenuItemIdentifiers.HelpEltenoSupport, cobrandingService.SupportText);
			yield return MenuItem.Create(MenuItemIdentifiers.HelpEltenoDiagnostics, WebControlResources.MainFormSupportDiagnostics, LicensedFeatures.Diagnostics);
			yield return MenuItem.Create(MenuItemIdentifiers.HelpTibcoCommunity, cobrandingService.CommunityText);
			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.HelpAbout, cobrandingService.AboutText);
		}

		/// <summary>
		/// Commands acting on marked rows, each with its shortcut, then document-context MarkedRows
		/// tools as a flat list.
		/// </summary>
		private static IEnumerable<MenuItem> BuildMarkedRowsMenu(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.Create(MenuItemIdentifiers.EditMarkedRowsUnmark, WebControlResources.MainFormUnmark, Keys.E | Keys.Control);
			yield return MenuItem.Create(MenuItemIdentifiers.EditMarkedRowsInvert, WebControlResources.MainFormInvert, Keys.I | Keys.Control);
			yield return MenuItem.Create(MenuItemIdentifiers.EditMarkedRowsDelete, WebControlResources.MainFormDelete, LicensedFeatures.MergeData, Keys.Delete);
			yield return MenuItem.Create(MenuItemIdentifiers.EditMarkedRowsFilterTo, WebControlResources.MainFormFilterTo, Keys.M | Keys.Control);
			yield return MenuItem.Create(MenuItemIdentifiers.EditMarkedRowsFilterOut, WebControlResources.MainFormMarkedRowsFilterOut, Keys.M | Keys.Control | Keys.Shift);

			yield return MenuItem.CreateSeparator();
			foreach (MenuItem item in BuildMenuItemsForTools<Document>(
				analysisApplication.RequireService<ToolRegistry>(),
				MenuCategory.MarkedRows))
			{
				yield return item;
			}
		}

		/// <summary>
		/// Gets all <see cref="Tool"/>s for the specified context type en category and converts the tools into
		/// <see cref="MenuItem"/>s.
		/// </summary>
		/// <typeparam name="TToolContext">Type of context passed to the tool when executed.</typeparam>
		/// <param name="toolRegistry">Tool registry to get the tools from.</param>
		/// <param name="menuCategory">Only include tools from the specified category.</param>
		/// <returns>An enumeration of menu items.</returns>
		private static IEnumerable<MenuItem> BuildMenuItemsForTools<TToolContext>(
			ToolRegistry toolRegistry,
			MenuCategory menuCategory)
		{
			// GetTools filters by both category and the context type given as the type argument.
			foreach (Tool tool in toolRegistry.GetTools(menuCategory, typeof(TToolContext)))
			{
				yield return MenuItem.CreateToolMenuItem(tool);
			}
		}

		/// <summary>
		/// Page context menu: export and share submenus of page tools, then default-category page
		/// tools inline.
		/// </summary>
		private static IEnumerable<MenuItem> BuildPageContextMenu(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.PageContextExportSubMenu, WebControlResources.MainFormExport,
				BuildToolMenuItems(
					analysisApplication, MenuCategory.Export, "pageExport", typeof(Page)));
			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.PageContextShareSubMenu, WebControlResources.MainFormShareMenu,
				BuildToolMenuItems(
					analysisApplication, MenuCategory.Share, "pageShare", typeof(Page)));
			foreach (MenuItem item in BuildToolMenuItems(
				analysisApplication, MenuCategory.Default, "page", typeof(Page)))
			{
				yield return item;
			}
		}

		/// <summary>
		/// Save-as targets, followed by FileSave tools from the application and document
		/// registries.
		/// </summary>
		private static IEnumerable<MenuItem> BuildSaveAsMenu(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.Create(MenuItemIdentifiers.FileSaveAsFile, WebControlResources.MainFormSaveAsFile, LicensedFeatures.SaveDxpFile);
			yield return MenuItem.Create(MenuItemIdentifiers.FileSaveAsLibrary, WebControlResources.MainFormSaveAsLibrary, LicensedFeatures.SaveToLibrary);

			foreach (MenuItem item in BuildToolMenuItems(
				analysisApplication, MenuCategory.FileSave, "fileSave",
				typeof(AnalysisApplication), typeof(Document)))
			{
				yield return item;
			}
		}

		/// <summary>
		/// Save-copy offers the same two targets as save-as, without registry tools.
		/// </summary>
		private static IEnumerable<MenuItem> BuildSaveCopyAsMenu()
		{
			yield return MenuItem.Create(MenuItemIdentifiers.FileSaveCopyFile, WebControlResources.MainFormSaveCopyFile, LicensedFeatures.SaveDxpFile);
			yield return MenuItem.Create(MenuItemIdentifiers.FileSaveCopyLibrary, WebControlResources.MainFormSaveCopyLibrary, LicensedFeatures.SaveToLibrary);
		}

		/// <summary>
		/// Share tools from document, page and visual-content registries are merged so groups with
		/// the same text collapse into one submenu; one fixed share entry follows them.
		/// </summary>
		private static IEnumerable<MenuItem> BuildShareMenu(AnalysisApplication analysisApplication)
		{
			foreach (MenuItem item in BuildToolMenuItems(
				analysisApplication, MenuCategory.Share, "fileShare", 
				typeof(Document), typeof(Page), typeof(VisualContent)))
			{
				yield return item;
			}
			yield return MenuItem.Create(MenuItemIdentifiers.ShareToTwitter, WebControlResources.TwitterShareDropDownButton);
		}

		/// <summary>
		/// Theme choices, then import and edit entries; the extra legacy themes appear only on
		/// internal builds.
		/// </summary>
		private static IEnumerable<MenuItem> BuildThemeMenu()
		{
			yield return MenuItem.Create(MenuItemIdentifiers.ViewThemeLight, WebControlResources.MainFormVisualThemeLight, AnyAuthorLicensedFeature.Instance);
			yield return MenuItem.Create(MenuItemIdentifiers.ViewThemeDark, WebControlResources.MainFormVisualThemeDark, AnyAuthorLicensedFeature.Instance);
			yield return MenuItem.Create(MenuItemIdentifiers.ViewThemeCustom, WebControlResources.MainFormVisualThemeCustom, AnyAuthorLicensedFeature.Instance);
			if (FeatureToggles.IsInternalBuild)
			{
				yield return MenuItem.Create(MenuItemIdentifiers.ViewThemeLightLegacy, "Legacy Light (Debug only)", AnyAuthorLicensedFeature.Instance);
				yield return MenuItem.Create(MenuItemIdentifiers.ViewThemeDarkLegacy, "Legacy Dark (Debug only)", AnyAuthorLicensedFeature.Instance);
			}
			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ViewImportThemeFileEdit, WebControlResources.MainFormImportStyleFromFile, AnyAuthorLicensedFeature.Instance);
			yield return MenuItem.Create(MenuItemIdentifiers.ViewImportThemeLibraryEdit, WebControlResources.MainFormImportStyleFromLibrary, AnyAuthorLicensedFeature.Instance);
			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ViewThemeEdit, WebControlResources.MainFormVisualThemeEdit, null, AnyAuthorLicensedFeature.Instance);
		}

		/// <summary>
		/// Returns either nothing or one submenu of registered help items, so an empty help
		/// registry never produces an empty submenu.
		/// </summary>
		private static IEnumerable<MenuItem> BuildAdditionalHelpMenu(AnalysisApplication analysisApplication)
		{
			var helpRegistry = analysisApplication.RequireService<HelpRegistry>();
			if (helpRegistry.Count == 0)
			{
				yield break;
			}

			// Help items are mapped lazily with Select, so they are read from the registry when
			// the submenu is enumerated.
			MenuItem record = MenuItem.CreateSubMenu(
				MenuItemIdentifiers.MainFormAdditionalHelpTopicsSubMenu,
				WebControlResources.MainFormAdditionalHelpTopics,
				null,
				helpRegistry.GetHelpItems().Select(MenuItem.CreateCustomHelpMenuItem));
			yield return record;
		}

		/// <summary>
		/// Builds a grouped tool menu for one category from several context registries: the primary
		/// context's registry absorbs the others through Merge, its group tree is walked, and the
		/// result is materialized and passed to Filter. toolHookContext goes into group identifiers
		/// so the same group text in different menus yields different identifiers.
		/// </summary>
		private static IEnumerable<MenuItem> BuildToolMenuItems(
			AnalysisApplication analysisApplication, MenuCategory toolCategory, 
			string toolHookContext, Type primaryContextType, params Type[] contextTypes)
		{
			var toolRegistry = analysisApplication.GetService<ToolRegistry>();

			GenericToolRegistry<Tool> registry = toolRegistry.GetRegistry(primaryContextType);
			foreach (Type type in contextTypes)
			{
				// Merge is called on the registry returned for the primary context type, so the
				// order of contextTypes sets the order merged tools are added.
				registry.Merge(toolRegistry.GetRegistry(type));
			}

			// ToArray is needed because Filter takes an array and looks across all items to merge
			// same-identifier groups.
			return Filter(BuildToolMenuItems(registry, registry.RootGroup.Children, toolCategory: toolCategory, toolHookContext).ToArray());
		}

		/// <summary>
		/// Recursive walk of a registry's group tree: groups become submenus and tool entries
		/// become items only when their tool's category equals toolCategory. A group is emitted
		/// even when none of its tools match, so it can come out with no children.
		/// </summary>
		private static IEnumerable<MenuItem> BuildToolMenuItems(GenericToolRegistry<Tool> toolRegistry, IEnumerable<Elteno.Dxp.Application.Tools.MenuItem> menuItems, MenuCategory toolCategory, string toolHookContext)
		{
			foreach (Elteno.Dxp.Application.Tools.MenuItem menuItem in menuItems)
			{
				if (menuItem is ToolGroup group)
				{
					// Group identifiers are toolGroup-{hook}-{group text}; two groups with equal
					// text under one hook get the same identifier, which Filter then merges.
					yield return MenuItem.CreateSubMenu(
						new MenuItemIdentifier($"toolGroup-{toolHookContext}-{group.Text}", true),
						group.Text, null, BuildToolMenuItems(toolRegistry, group.Children, toolCategory, toolHookContext));
				}
				else if (menuItem is ToolMenuItem item)
				{
					// The menu entry maps to its Tool through the registry's Entries lookup;
					// category is a property of the Tool, not of the menu entry.
					Tool tool = toolRegistry.Entries[item];
					if (tool.Category.Equals(toolCategory))
					{
						yield return MenuItem.CreateToolMenuItem(tool);
					}
				}
			}
		}

		/// <summary>
		/// Wraps the feature-toggle tree in one submenu; the label is a literal, not a resource.
		/// </summary>
		private static MenuItem BuildFeatureTogglesMenu()
		{
			return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.FeatureTogglesSubMenu,
				"Feature Toggles (AFFECTS ALL USERS OF APPLICATION INSTANCE)",
				BuildMenuItems(FeatureToggles.GetMenuNodes()));
		}

		/// <summary>
		/// Converts feature-toggle nodes into menu items, recursing into each level; every node
		/// identifier is marked custom via the second constructor argument.
		/// </summary>
		internal static IEnumerable<MenuItem> BuildMenuItems(IEnumerable<FeatureToggles.MenuNode> nodes)
		{
			foreach (var node in nodes)
			{
				// A non-null Children collection makes a submenu even if it is empty; only null
				// gives a leaf item.
				if (node.Children != null)
				{
					yield return MenuItem.CreateSubMenu(new MenuItemIdentifier(node.Id, true),
						node.Name, BuildMenuItems(node.Children));
				}
				else
				{
					yield return MenuItem.Create(new MenuItemIdentifier(node.Id, true), node.Name);
				}
			}
		}

		/// <summary>
		/// Tools menu: find, the internal engineering submenu, development tools, default-category
		/// tools, data function registration, administration and options.
		/// </summary>
		private static IEnumerable<MenuItem> BuildToolsMenu(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsFind, WebControlResources.TopBar_Find, LicensedFeatures.Find);

			// Materialized into a List so internal-build entries can be appended after the
			// registry tools.
			var engineeringInternalChildren = new List<MenuItem>(
				BuildToolMenuItems(
					analysisApplication, MenuCategory.EngineeringInternal, "engInternalTools",
					typeof(AnalysisApplication), typeof(Document)));

			if (FeatureToggles.IsInternalBuild)
			{
				engineeringInternalChildren.Add(BuildFeatureTogglesMenu());
				engineeringInternalChildren.Add(MenuItem.Create(MenuItemIdentifiers.ToolsDeveloperShowConsents, "Show consent decisions"));
				engineeringInternalChildren.Add(MenuItem.Create(MenuItemIdentifiers.SwitchGraphicsBackend, "Switch Graphics Backend"));
			}

			// Always yielded, so on builds that are not internal and have no EngineeringInternal
			// tools this submenu has no children.
			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.EngineeringInternalSubMenu, "ENGINEERING INTERNAL", engineeringInternalChildren);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.DevelopmentSubMenu, WebControlResources.MainFormDevelopmentMenu, BuildDevelopmentMenu());

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ShowVisualizationAreaSize, WebControlResources.VisualizationAreaSizeDialogTitle);

			// Default-category tools from application and document registries are inlined here
			// under the tools hook.
			foreach (MenuItem item in BuildToolMenuItems(
				analysisApplication, MenuCategory.Default, "tools", 
				typeof(AnalysisApplication), typeof(Document)))
			{
				yield return item;
			}

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsRegisterDataFunctions, WebControlResources.MainFormRegisterDataFunctions, LicensedFeatures.RegisterDataFunctions);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsAdministration, WebControlResources.MainFormAdministrationManager, Administrator.Functions.Administrate);
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsLibraryAdministration, WebControlResources.MainFormLibraryAdministration, Administrator.Functions.LibraryAdministrator);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ToolsOptions, WebControlResources.MainFormOptions, LicensedFeatures.AdvancedDocumentProperties);
		}

		/// <summary>
		/// Profile and account entries are shown when the web analysis service is absent or not a
		/// mashup; logout is yielded in every case.
		/// </summary>
		private static IEnumerable<MenuItem> BuildUserMenu(AnalysisApplication analysisApplication)
		{
			var webAnalysis = analysisApplication.GetService<IWebAnalysis>();

			if (webAnalysis == null || !webAnalysis.IsWebMashup)
			{
				yield return MenuItem.Create(MenuItemIdentifiers.ProfileTeamMembers, WebControlResources.MainFormTeamMembers);
				yield return MenuItem.Create(MenuItemIdentifiers.ProfileSubscriptions, WebControlResources.MainFormSubscriptions);
				yield return MenuItem.Create(MenuItemIdentifiers.ProfileAccount, WebControlResources.MainFormAccount);
				yield return MenuItem.Create(MenuItemIdentifiers.ProfileChangePassword, WebControlResources.MainFormChangePassword, LicensedFeatures.ChangePassword);
				yield return MenuItem.Create(MenuItemIdentifiers.ProfileServerAdmin, WebControlResources.MainFormServerAdmin, Administrator.Functions.Administrate);
			}
			yield return MenuItem.Create(MenuItemIdentifiers.ProfileLogout, WebControlResources.MainFormLogout);
		}

		/// <summary>
		/// View menu: the data flyout, panels in a fixed priority order, toggles, remaining panels
		/// from the registry, toolbar customisation, then window entries.
		/// </summary>
		private static IEnumerable<MenuItem> BuildViewMenu(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.Create(MenuItemIdentifiers.ShowDataFlyout, WebControlResources.MainFormViewData, null, LicensedFeatures.DataPanel);

			var panelRegistry = analysisApplication.GetService<PanelRegistry>();
			// Tracks panels already placed so the later other-panels section does not list them
			// twice; the data panel is included because ShowDataFlyout already covers it.
			var priorityPanels = new HashSet<TypeIdentifier>();
			priorityPanels.Add(PanelTypeIdentifiers.DataPanel);

			foreach (var itm in new[] { PanelTypeIdentifiers.FilterPanel, PanelTypeIdentifiers.DetailsOnDemandPanel, PanelTypeIdentifiers.TagPanel, PanelTypeIdentifiers.ListsPanel, PanelTypeIdentifiers.BookmarkPanel2, PanelTypeIdentifiers.CollaborationPanel, AnalyticModelsPanelIdentifiers.AnalyticModelsPanel })
			{
				// Each priority panel is recorded before the factory lookup, so it is excluded
				// from the later section even when no factory is found for it.
				priorityPanels.Add(itm);
				var factory = panelRegistry.FindFactory(itm);
				// A priority panel without a registered factory is skipped rather than shown.
				if (factory != null)
					yield return MenuItem.Create(new MenuItemIdentifier(factory), factory.MenuText);
			}

			yield return MenuItem.Create(MenuItemIdentifiers.ToggleCommentMode, WebControlResources.MainFormCommentsModeToggle, LicensedFeatures.ViewCollaborationConversations);
			yield return MenuItem.Create(MenuItemIdentifiers.ToggleMarkingsPanel, WebControlResources.MainFormMarkings);
			yield return MenuItem.Create(MenuItemIdentifiers.ToggleFilteringSchemesPanel, WebControlResources.MainFormFilterings);

			yield return MenuItem.CreateSeparator();
			// Evaluated only after the priority loop above has run, so priorityPanels is complete;
			// panels appear in the registry's factory order.
			var otherPanels = panelRegistry.Factories.Where(f => !priorityPanels.Contains(f.TypeId)).ToArray();
			if (otherPanels.Length > 0)
			{
				foreach (var factory in otherPanels)
					yield return MenuItem.Create(new MenuItemIdentifier(factory), factory.MenuText);
			}

			yield return MenuItem.Create(MenuItemIdentifiers.ViewCustomizeToolbar, WebControlResources.CustomizeToolbar, LicensedFeatures.CustomizeQuickAccessToolbar);

			yield return MenuItem.CreateSeparator();
			// Same mashup check as the user menu: the new-window entry is left out for mashups.
			var webAnalysis = analysisApplication.GetService<IWebAnalysis>();
			if (webAnalysis == null || !webAnalysis.IsWebMashup)
			{
				// The license feature is paired with the view manager's MultipleViewsEnabled flag
				// in a ConstrainedLicensedFeature.
				yield return MenuItem.Create(MenuItemIdentifiers.OpenNewWindow, WebControlResources.MainFormNewWindow, new ConstrainedLicensedFeature(LicensedFeatures.CreateMultipleViews, analysisApplication.DocumentViewManager.MultipleViewsEnabled));
			}
			yield return MenuItem.Create(MenuItemIdentifiers.MaximizeCanvas, WebControlResources.MaximizeCanvas);
		}

		/// <summary>
		/// Visual-content context menu, built the same way as the page context menu but from
		/// visual-content tools and with its own hook names.
		/// </summary>
		private static IEnumerable<MenuItem> BuildVisualContentContextMenu(AnalysisApplication analysisApplication)
		{
			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.VisualContentContextExportSubMenu, WebControlResources.MainFormExport,
				BuildToolMenuItems(
					analysisApplication, MenuCategory.Export, "visualContentExport", 
					typeof(VisualContent)));
			yield return MenuItem.CreateSubMenu(
				MenuItemIdentifiers.VisualContentContextShareSubMenu, WebControlResources.MainFormShareMenu,
				BuildToolMenuItems(
					analysisApplication, MenuCategory.Share, "visualContentShare", 
					typeof(VisualContent)));
			foreach (MenuItem item in BuildToolMenuItems(
				analysisApplication, MenuCategory.Default, "visualContent", 
				typeof(VisualContent)))
			{
				yield return item;
			}
		}

		/// <summary>
		/// Visualizations menu: page commands, adding and duplicating visualizations and
		/// annotations, then the theme and arrange submenus and visualization properties.
		/// </summary>
		private static IEnumerable<MenuItem> BuildVisualizationsMenu()
		{
			yield return MenuItem.Create(MenuItemIdentifiers.InsertNewPage, WebControlResources.MainFormNewPage, LicensedFeatures.CreatePage, Keys.N | Keys.Control);
			yield return MenuItem.Create(MenuItemIdentifiers.InsertDuplicatePage, WebControlResources.MainFormDuplicatePage, LicensedFeatures.CreatePage, Keys.D | Keys.Control);
			yield return MenuItem.Create(MenuItemIdentifiers.EditDeletePage, WebControlResources.MainFormDeleteActivePage, LicensedFeatures.CreatePage, Keys.F4 | Keys.Control | Keys.Shift);
			yield return MenuItem.Create(MenuItemIdentifiers.PageLayoutOptions, WebControlResources.TabControlOpenPageLayoutOptionsDialog);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.ShowVisualizationFlyout, WebControlResources.MainFormAddVisualization);
			yield return MenuItem.Create(MenuItemIdentifiers.InsertDuplicateVisualization, WebControlResources.MainFormDuplicateVisualization, LicensedFeatures.CreatePage, Keys.U | Keys.Control);
			yield return MenuItem.Create(MenuItemIdentifiers.InsertAnnotation, WebControlResources.MainFormNewAnnotation, null, LicensedFeatures.CreateAnnotations);

			yield return MenuItem.CreateSeparator();
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.ThemeSubMenu, WebControlResources.MainFormVisualTheme, BuildThemeMenu());
			yield return MenuItem.CreateSubMenu(MenuItemIdentifiers.ArrangeVisualizationsSubMenu, WebControlResources.MainFormArrangeVisualizations, BuildArrangeVisualizationsMenu());
			yield return MenuItem.CreateSeparator();
			yield return MenuItem.Create(MenuItemIdentifiers.EditVisualizationProperties, WebControlResources.MainFormVisualizationProperties, LicensedFeatures.AdvancedVisualizationProperties);
		}
	}
}
