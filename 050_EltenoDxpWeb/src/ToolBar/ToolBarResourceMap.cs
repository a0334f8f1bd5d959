/*
 * Maps each toolbar entry's identifier string to the label, category and icon shown for it, and
 * gives lookups that either throw or report a miss. Keys come from menu item identifiers, panel
 * type names and two literal strings, so an id from any of these sources resolves through the same
 * table. Each entry keeps delegates rather than strings, so its label and category text is read
 * from WebControlResources on every access, not once when the table is built.
 */
namespace Elteno.Dxp.Web.ToolBar
{
	using System;
	using System.Collections.Generic;

	using Elteno.Dxp.Application;
	using static Elteno.Dxp.Application.PreferenceIds;

	internal static class ToolBarResourceMap
	{
		/// <summary>
		/// Looks up by the id's Id string through the dictionary indexer, so an id with no entry
		/// throws KeyNotFoundException; callers that may pass ids outside this table should use
		/// TryGetResource instead.
		/// </summary>
		internal static ToolResource GetResource(InternalId id)
		{
			return Resources[id.Id];
		}

		/// <summary>
		/// Returns false for an unmapped id, and resource is then default(ToolResource), whose
		/// delegates are null, so reading Label or Category on it throws NullReferenceException;
		/// only SvgPath (null) is usable after a miss.
		/// </summary>
		internal static bool TryGetResource(InternalId id, out ToolResource resource)
		{
			return Resources.TryGetValue(id.Id, out resource);
		}

		/// <summary>
		/// The collection initializer calls Add for each pair, so two entries resolving to the same
		/// identifier string throw ArgumentException while the static class initializes, making
		/// every later use of ToolBarResourceMap fail; keep keys unique when adding rows. Several
		/// rows share one icon (EditVisualizationProperties.svg, SaveAs.svg) and several share one
		/// category, which is allowed since only keys must differ. Most icon values end in .svg,
		/// but the marking and filteringSchemes entries are stored without an extension, exactly as
		/// given.
		/// </summary>
		private static readonly Dictionary<string, ToolResource> Resources = new Dictionary<string, ToolResource>()
		{
			{ MenuItemIdentifiers.EditVisualizationProperties.Identifier, new ToolResource(() => WebControlResources.Toolbar_VisualizationProperties, () => WebControlResources.Toolbar_Visualizations, "EditVisualizationProperties.svg") },
			{ MenuItemIdentifiers.VisualizationPropertiesPanel.Identifier, new ToolResource(() => WebControlResources.Toolbar_VisualizationPropertiesPanel, () => WebControlResources.Toolbar_Visualizations, "EditVisualizationProperties.svg") },
			{ MenuItemIdentifiers.ViewArrangeVisualizationsEvenly.Identifier, new ToolResource(() => WebControlResources.Toolbar_ArrangeEvenly, () => WebControlResources.Toolbar_Visualizations, "ArrangeEvenly.svg") },
			{ MenuItemIdentifiers.ViewArrangeVisualizationsSideBySide.Identifier, new ToolResource(() => WebControlResources.Toolbar_ArrangeSideBySide, () => WebControlResources.Toolbar_Visualizations, "ArrangeSideBySide.svg") },
			{ MenuItemIdentifiers.ViewArrangeVisualizationsStacked.Identifier, new ToolResource(() => WebControlResources.Toolbar_ArrangeStacked, () => WebControlResources.Toolbar_Visualizations, "ArrangeStacked.svg") },
			{ MenuItemIdentifiers.ViewArrangeVisualizationsMaximizeActive.Identifier, new ToolResource(() => WebControlResources.Toolbar_MaximizeVisualizationArea, () => WebControlResources.Toolbar_Visualizations, "MaximizeVisualization.svg") },
			{ MenuItemIdentifiers.ToggleFixedSplitterEditMode.Identifier, new ToolResource(() => WebControlResources.ArrangeVisualizationsLockSplitters, () => WebControlResources.Toolbar_Visualizations, "LockVisualization.svg") },
			{ MenuItemIdentifiers.ViewThemeEdit.Identifier, new ToolResource(() => WebControlResources.Toolbar_EditCanvasStyling, () => WebControlResources.Toolbar_Visualizations, "EditTheme.svg") },

			{ MenuItemIdentifiers.EditResetAllFilters.Identifier, new ToolResource(() => WebControlResources.Toolbar_ResetAllFilters, () => WebControlResources.Toolbar_Edit, "ResetAllFilters.svg") },
			{ MenuItemIdentifiers.EditResetVisibleFilters.Identifier, new ToolResource(() => WebControlResources.Toolbar_ResetVisibleFilters, () => WebControlResources.Toolbar_Edit, "ResetVisibleFilters.svg") },
			{ MenuItemIdentifiers.EditResetAllMarkings.Identifier, new ToolResource(() => WebControlResources.MainFormResetAllMarkings, () => WebControlResources.Toolbar_Edit, "ResetAllMarkings.svg") },

			{ MenuItemIdentifiers.InsertCalculatedColumn.Identifier, new ToolResource(() => WebControlResources.Toolbar_InsertCalculatedColumn, () => WebControlResources.Toolbar_Data, "InsertCalculatedColumn.svg") },
			{ MenuItemIdentifiers.EditDataFunctions.Identifier, new ToolResource(() => WebControlResources.MainFormDataFunctionProperties, () => WebControlResources.Toolbar_Data, "EditDataFunctions.svg") },
			{ MenuItemIdentifiers.ReloadAllData.Identifier, new ToolResource(() => WebControlResources.Toolbar_ReloadData, () => WebControlResources.Toolbar_Data, "ReloadData.svg") },

			{ MenuItemIdentifiers.FileScriptTrust.Identifier, new ToolResource(() => WebControlResources.MainFormManageTrust, () => WebControlResources.Toolbar_File, "ScriptTrust.svg") },
			{ MenuItemIdentifiers.EditDocumentProperties.Identifier, new ToolResource(() => WebControlResources.MainFormAnalysisProperties, () => WebControlResources.Toolbar_File, "AnalysisProperties.svg") },
			{ MenuItemIdentifiers.FileLibraryBrowser.Identifier, new ToolResource(() => WebControlResources.MainFormLibraryApp, () => WebControlResources.Toolbar_File, "Library.svg") },
			{ MenuItemIdentifiers.FileSave.Identifier, new ToolResource(() => WebControlResources.MainFormSave, () => WebControlResources.Toolbar_File, "Save.svg") },
			{ MenuItemIdentifiers.FileSaveAsFile.Identifier, new ToolResource(() => WebControlResources.Toolbar_SaveAsFile, () => WebControlResources.Toolbar_File, "SaveAs.svg") },
			{ MenuItemIdentifiers.FileSaveAsLibrary.Identifier, new ToolResource(() => WebControlResources.Toolbar_SaveAsLibraryItem, () => WebControlResources.Toolbar_File, "SaveAs.svg") },
			{ "Elteno.ExportToPDF", new ToolResource(() => WebControlResources.Toolbar_ExportToPdf, () => WebControlResources.Toolbar_File, "PdfExportDocument.svg") },
			{ "Elteno.ExportToPowerPoint", new ToolResource(() => WebControlResources.Toolbar_ExportToPpt, () => WebControlResources.Toolbar_File, "PptExport.svg") },

			{ MenuItemIdentifiers.ToolsLibraryAdministration.Identifier, new ToolResource(() => WebControlResources.Toolbar_LibraryAdministration, () => WebControlResources.Toolbar_Tools, "LibraryAdministration.svg") },
			{ MenuItemIdentifiers.ToolsFind.Identifier, new ToolResource(() => WebControlResources.TopBar_Find, () => WebControlResources.Toolbar_Tools, "Find.svg") },
			{ MenuItemIdentifiers.ToolsModCreate.Identifier, new ToolResource(() => WebControlResources.Toolbar_CreateVisualizationMod, () => WebControlResources.Toolbar_Tools, "ModCreate.svg") },
			{ MenuItemIdentifiers.ToolsModDeveloperMode.Identifier, new ToolResource(() => WebControlResources.Toolbar_ToggleModsDeveloperMode, () => WebControlResources.Toolbar_Tools, "ModDeveloperMode.svg") },

			{ MenuItemIdentifiers.ToggleCommentMode.Identifier, new ToolResource(() => WebControlResources.MainFormCommentsModeToggle, () => WebControlResources.Toolbar_View, "Collaboration.svg") },
			{ MenuItemIdentifiers.ToggleMarkingsPanel.Identifier, new ToolResource(() => WebControlResources.MainFormMarkings, () => WebControlResources.Toolbar_View, "marking") },
			{ MenuItemIdentifiers.ToggleFilteringSchemesPanel.Identifier, new ToolResource(() => WebControlResources.MainFormFilterings, () => WebControlResources.Toolbar_View, "filteringSchemes") },
			{ MenuItemIdentifiers.MaximizeCanvas.Identifier, new ToolResource(() => WebControlResources.MaximizeCanvas, () => WebControlResources.Toolbar_View, "MaximizeCanvas.svg") },
			{ PanelTypeIdentifiers.BookmarkPanel2.Name, new ToolResource(() => WebControlResources.Toolbar_Bookmarks, () => WebControlResources.Toolbar_View, "Bookmarks.svg") },
			{ PanelTypeIdentifiers.FilterPanel.Name, new ToolResource(() => WebControlResources.Toolbar_Filters, () => WebControlResources.Toolbar_View, "Filter.svg") },
			{ PanelTypeIdentifiers.DetailsOnDemandPanel.Name, new ToolResource(() => WebControlResources.Toolbar_DoD, () => WebControlResources.Toolbar_View, "DoD.svg") },
			{ PanelTypeIdentifiers.TagPanel.Name, new ToolResource(() => WebControlResources.TagPanelDisplayName, () => WebControlResources.Toolbar_View, "Tags.svg") },
			{ PanelTypeIdentifiers.ListsPanel.Name, new ToolResource(() => WebControlResources.ListPanelDisplayName, () => WebControlResources.Toolbar_View, "Lists.svg") },
			{ PanelTypeIdentifiers.CollaborationPanel.Name, new ToolResource(() => WebControlResources.Toolbar_WebPage, () => WebControlResources.Toolbar_View, "WebPage.svg") },
		};

		/// <summary>
		/// An immutable value holding two text sources and an icon path; because it is a struct, a
		/// default instance exists with all three members null.
		/// </summary>
		internal readonly struct ToolResource
		{
			/// <summary>
			/// Called by Label each time it is read, so text changes in the resource source show up
			/// without rebuilding the table.
			/// </summary>
			private readonly Func<string> labelFunction;

			/// <summary>
			/// Called by Category on each read, in the same way as labelFunction; entries in one
			/// group pass delegates that return the same category text.
			/// </summary>
			private readonly Func<string> categoryFunction;

			public string Label => this.labelFunction.Invoke();

			public string Category => this.categoryFunction.Invoke();

			/// <summary>
			/// Set once in the constructor and returned as stored; no path joining or extension
			/// handling is done here.
			/// </summary>
			public string SvgPath { get; }

			internal ToolResource(Func<string> labelFunction, Func<string> categoryFunction, string svgPath)
			{
				this.labelFunction = labelFunction;
				this.categoryFunction = categoryFunction;
				this.SvgPath = svgPath;
			}
		}
	}
}
