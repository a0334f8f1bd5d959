/*
 * Translates the ids of commands, panels and visual types between an internal form and the public
 * form under which preferences are persisted, using two hand-maintained lookup tables, one per
 * direction. Strings are wrapped in the immutable InternalId and PublicId types, whose ToPublic
 * and ToInternal methods call private static helpers of this class. Each helper looks the string
 * up in the table for its direction and returns the string unchanged when there is no entry. Both
 * tables are built once, when the type is first used, and are only read after that. Equality and
 * hashing of both wrappers are ordinal and case-sensitive.
 */
using System;
using System.Collections.Generic;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// Maps internal ids for deprecated commands to the corresponding public ids.
	/// Public ids are used when persisting user preferences.
	/// </summary>
	internal static class PreferenceIds
	{
		/// <summary>
		/// Forward table from internal to public id. The keys come from identifier properties that
		/// are read during type initialization. The collection initializer calls Add, so a
		/// duplicate key throws, and the class then fails on first use with a
		/// TypeInitializationException. Each value should also appear as a key in
		/// publicToInternalDict that points back to the same internal id; for example, MapChart2's
		/// name maps to "Elteno.WebMapChart", and that public id has to map back to MapChart2's
		/// name.
		/// </summary>
		private static readonly Dictionary<string, string> internalToPublicDict =
			new Dictionary<string, string>
			{
				// Deprecated internal Ids for commands that are used in the toolbars need to be persisted with public Ids.
				// Internal Id key values in this dict should match those returned as the first argument from
				// GetInternalPreferenceId methods in the following classes:
				// - Core.UI.CommandServices.Docking.DockableFramesCommandService.Prefs
				// - Core.UI.Elteno.EltenoMainWindow
				// - Core.UI.Elteno.Commands.ViewNamespaceCommandService.Preferences

				// FileCommandService.Prefs.CreateFileCommands()
				{MenuItemIdentifiers.EditVisualizationProperties.Identifier, "Elteno.VisualizationProperties"},
				{MenuItemIdentifiers.VisualizationPropertiesPanel.Identifier, "Elteno.VisualizationPropertiesPanel"},
				{MenuItemIdentifiers.EditResetAllFilters.Identifier, "Elteno.ResetAllFilters"},
				{MenuItemIdentifiers.EditResetVisibleFilters.Identifier, "Elteno.ResetVisibleFilters"},
				{MenuItemIdentifiers.ViewArrangeVisualizationsEvenly.Identifier, "Elteno.ArrangeVisualizationsEvenly"},
				{MenuItemIdentifiers.ViewArrangeVisualizationsStacked.Identifier, "Elteno.ArrangeVisualizationsStacked"},
				{MenuItemIdentifiers.ViewArrangeVisualizationsMaximizeActive.Identifier, "Elteno.MaximizeActiveVisualization"},
				{MenuItemIdentifiers.ViewArrangeVisualizationsSideBySide.Identifier, "Elteno.ArrangeVisualizationsSideBySide"},
				{MenuItemIdentifiers.ToggleFixedSplitterEditMode.Identifier, "Elteno.LockVisualizationArea"},
				{MenuItemIdentifiers.ReloadAllData.Identifier, "Elteno.ReloadAllData"},
				{MenuItemIdentifiers.InsertCalculatedColumn.Identifier, "Elteno.AddCalculatedColumn"},
				{MenuItemIdentifiers.EditDataFunctions.Identifier, "Elteno.DataFunctionProperties"},
				{MenuItemIdentifiers.FileScriptTrust.Identifier, "Elteno.ManageTrustAndScripts"},
				{MenuItemIdentifiers.EditDocumentProperties.Identifier, "Elteno.DocumentProperties"},
				{MenuItemIdentifiers.FileLibraryBrowser.Identifier, "Elteno.ViewLibrary"},
				{MenuItemIdentifiers.FileSave.Identifier, "Elteno.Save"},
				{MenuItemIdentifiers.FileSaveAsFile.Identifier, "Elteno.SaveAsFile"},
				{MenuItemIdentifiers.FileSaveAsLibrary.Identifier, "Elteno.SaveAsLibraryItem"},
				{MenuItemIdentifiers.FileSaveCopyLibrary.Identifier, "Elteno.SaveCopyLibraryItem"},
				{MenuItemIdentifiers.ToolsLibraryAdministration.Identifier, "Elteno.LibraryAdministration"},
				{MenuItemIdentifiers.ViewThemeEdit.Identifier, "Elteno.EditCanvasCustomTheme"},
				// ViewNamespaceCommandService.Preferences.CreateEditCommands(commandManager)
				{MenuItemIdentifiers.EditResetAllMarkings.Identifier, "Elteno.ResetAllMarkings"},
				// ViewNamespaceCommandService.Preferences.CreateTogglesCommands(commandManager)
				{MenuItemIdentifiers.ToggleCommentMode.Identifier, "Elteno.Collaboration"},
				// ViewNamespaceCommandService.Preferences.CreateVisualisationPropertiesCommands(commandManager)
				{MenuItemIdentifiers.MaximizeCanvas.Identifier, "Elteno.MaximizeCanvas"},
				// ViewNamespaceCommandService.Preferences.CreateFindCommand(commandManager)
				{MenuItemIdentifiers.ToolsFind.Identifier, "Elteno.Find"},
				// ViewNamespaceCommandService.Preferences.CreateExportCommands(commandManager)
				{"Elteno.ExportToPowerPoint", "Elteno.ExportToPowerPoint"},
				{"Elteno.ExportToPDF", "Elteno.ExportToPDF"},
				// ToolbarItems.Prefs.CreateVerticalLines()
				{"Elteno.VerticalLine", "Elteno.VerticalLine"},
				// ToolbarItems.Prefs.CreateStandardItems()
				{"Elteno.Space", "Elteno.Space"},
				// DockableFramesCommandService.Prefs.CreateToggleCommands()
				{PanelTypeIdentifiers.CollaborationPanel.Name, "Elteno.WebPagePanel"},
				{PanelTypeIdentifiers.BookmarkPanel2.Name, "Elteno.BookmarkPanel"},
				{PanelTypeIdentifiers.DetailsOnDemandPanel.Name, "Elteno.DetailsOnDemandPanel"},
				{PanelTypeIdentifiers.FilterPanel.Name, "Elteno.FilterPanel"},
				{PanelTypeIdentifiers.ListsPanel.Name, "Elteno.ListsPanel"},
				{PanelTypeIdentifiers.TagPanel.Name, "Elteno.TagPanel"},
				// TearOff commands for all PageDocuments. All public ids happen to conform to the pattern: "Elteno." + ControlType-minus-"Elteno.Dxp.Application.Visuals."
				{Visuals.VisualTypeIdentifiers.Table.Name, "Elteno.Table"},
				{Visuals.VisualTypeIdentifiers.CrossTable.Name, "Elteno.CrossTable"},
				{Visuals.VisualTypeIdentifiers.GraphicalTable.Name, "Elteno.GraphicalTable"},
				{Visuals.VisualTypeIdentifiers.HtmlTextArea.Name, "Elteno.HtmlTextArea"},
				{Visuals.VisualTypeIdentifiers.BarChart.Name, "Elteno.BarChart"},
				{Visuals.VisualTypeIdentifiers.WaterfallChart.Name, "Elteno.WaterfallChart"},
				{Visuals.VisualTypeIdentifiers.LineChart.Name, "Elteno.LineChart"},
				{Visuals.VisualTypeIdentifiers.CombinationChart.Name, "Elteno.CombinationChart"},
				{Visuals.VisualTypeIdentifiers.PieChart.Name, "Elteno.PieChart"},
				{Visuals.VisualTypeIdentifiers.ScatterPlot.Name, "Elteno.ScatterPlot"},
				{Visuals.VisualTypeIdentifiers.ScatterPlot3D.Name, "Elteno.ScatterPlot3D"},
				{Visuals.VisualTypeIdentifiers.MapChart2.Name, "Elteno.WebMapChart"},
				{Visuals.VisualTypeIdentifiers.Treemap.Name, "Elteno.Treemap"},
				{Visuals.VisualTypeIdentifiers.HeatMap.Name, "Elteno.HeatMap"},
				{Visuals.VisualTypeIdentifiers.KpiChart.Name, "Elteno.KpiChart"},
				{Visuals.VisualTypeIdentifiers.ParallelCoordinatePlot.Name, "Elteno.ParallelCoordinatePlot"},
				{Visuals.VisualTypeIdentifiers.SummaryTable.Name, "Elteno.SummaryTable"},
				{Visuals.VisualTypeIdentifiers.BoxPlot.Name, "Elteno.BoxPlot"},
			};

		/// <summary>
		/// Reverse table, kept as a mirror of internalToPublicDict. If an entry is added to only
		/// one table, round trips break silently. For example, with no
		/// "Elteno.LockVisualizationArea" key here, ToInternal would return
		/// "Elteno.LockVisualizationArea" itself rather than the ToggleFixedSplitterEditMode
		/// identifier. Keys must be unique for the same initializer reason as in the forward table.
		/// The self-mapping entries such as "Elteno.Space" give the same result as the pass-through
		/// fallback.
		/// </summary>
		private static readonly Dictionary<string, string> publicToInternalDict =
			new Dictionary<string, string>
			{
				// Deprecated internal Ids for commands that are used in the toolbars need to be persisted with public Ids.
				// Public id key values in this dict should match the Ids expected in ApplicationPreferenceCategory.xaml.

				// FileCommandService.Prefs.CreateFileCommands()
				{"Elteno.VisualizationProperties", MenuItemIdentifiers.EditVisualizationProperties.Identifier},
				{"Elteno.VisualizationPropertiesPanel", MenuItemIdentifiers.VisualizationPropertiesPanel.Identifier},
				{"Elteno.ResetAllFilters", MenuItemIdentifiers.EditResetAllFilters.Identifier},
				{"Elteno.ResetVisibleFilters", MenuItemIdentifiers.EditResetVisibleFilters.Identifier},
				{"Elteno.ArrangeVisualizationsEvenly", MenuItemIdentifiers.ViewArrangeVisualizationsEvenly.Identifier},
				{"Elteno.ArrangeVisualizationsStacked", MenuItemIdentifiers.ViewArrangeVisualizationsStacked.Identifier},
				{"Elteno.MaximizeActiveVisualization", MenuItemIdentifiers.ViewArrangeVisualizationsMaximizeActive.Identifier},
				{"Elteno.ArrangeVisualizationsSideBySide", MenuItemIdentifiers.ViewArrangeVisualizationsSideBySide.Identifier},
				{"Elteno.LockVisualizationArea", MenuItemIdentifiers.ToggleFixedSplitterEditMode.Identifier},
				{"Elteno.ReloadAllData", MenuItemIdentifiers.ReloadAllData.Identifier},
				{"Elteno.AddCalculatedColumn", MenuItemIdentifiers.InsertCalculatedColumn.Identifier},
				{"Elteno.DataFunctionProperties", MenuItemIdentifiers.EditDataFunctions.Identifier},
				{"Elteno.ManageTrustAndScripts", MenuItemIdentifiers.FileScriptTrust.Identifier},
				{"Elteno.DocumentProperties", MenuItemIdentifiers.EditDocumentProperties.Identifier},
				{"Elteno.ViewLibrary", MenuItemIdentifiers.FileLibraryBrowser.Identifier},
				{"Elteno.Save", MenuItemIdentifiers.FileSave.Identifier},
				{"Elteno.SaveAsFile", MenuItemIdentifiers.FileSaveAsFile.Identifier},
				{"Elteno.SaveAsLibraryItem", MenuItemIdentifiers.FileSaveAsLibrary.Identifier},
				{"Elteno.SaveCopyLibraryItem", MenuItemIdentifiers.FileSaveCopyLibrary.Identifier},
				{"Elteno.LibraryAdministration", MenuItemIdentifiers.ToolsLibraryAdministration.Identifier},
				{"Elteno.EditCanvasCustomTheme", MenuItemIdentifiers.ViewThemeEdit.Identifier},
				// ViewNamespaceCommandService.Preferences.CreateEditCommands(commandManager)
				{"Elteno.ResetAllMarkings", MenuItemIdentifiers.EditResetAllMarkings.Identifier},
				// ViewNamespaceCommandService.Preferences.CreateTogglesCommands(commandManager)
				{"Elteno.Collaboration", MenuItemIdentifiers.ToggleCommentMode.Identifier},
				// ViewNamespaceCommandService.Preferences.CreateVisualisationPropertiesCommands(commandManager)
				{"Elteno.MaximizeCanvas", MenuItemIdentifiers.MaximizeCanvas.Identifier},
				// ViewNamespaceCommandService.Preferences.CreateFindCommand(commandManager)
				{"Elteno.Find", MenuItemIdentifiers.ToolsFind.Identifier},
				// ViewNamespaceCommandService.Preferences.CreateExportCommands(commandManager)
				{"Elteno.ExportToPowerPoint", "Elteno.ExportToPowerPoint"},
				{"Elteno.ExportToPDF", "Elteno.ExportToPDF"},
				// ToolbarItems.Prefs.CreateVerticalLines()
				{"Elteno.VerticalLine", "Elteno.VerticalLine"},
				// ToolbarItems.Prefs.CreateStandardItems()
				{"Elteno.Space", "Elteno.Space"},
				// DockableFramesCommandService.Prefs.CreateToggleCommands()
				{"Elteno.WebPagePanel", PanelTypeIdentifiers.CollaborationPanel.Name},
				{"Elteno.BookmarkPanel", PanelTypeIdentifiers.BookmarkPanel2.Name},
				{"Elteno.DetailsOnDemandPanel", PanelTypeIdentifiers.DetailsOnDemandPanel.Name},
				{"Elteno.FilterPanel", PanelTypeIdentifiers.FilterPanel.Name},
				{"Elteno.ListsPanel", PanelTypeIdentifiers.ListsPanel.Name},
				{"Elteno.TagPanel", PanelTypeIdentifiers.TagPanel.Name},
				// TearOff commands for all PageDocuments. All public ids happen to conform to the pattern: "Elteno." + ControlType-minus-"Elteno.Dxp.Application.Visuals."
				{"Elteno.Table", Visuals.VisualTypeIdentifiers.Table.Name},
				{"Elteno.CrossTable", Visuals.VisualTypeIdentifiers.CrossTable.Name},
				{"Elteno.GraphicalTable", Visuals.VisualTypeIdentifiers.GraphicalTable.Name},
				{"Elteno.HtmlTextArea", Visuals.VisualTypeIdentifiers.HtmlTextArea.Name},
				{"Elteno.BarChart", Visuals.VisualTypeIdentifiers.BarChart.Name},
				{"Elteno.WaterfallChart", Visuals.VisualTypeIdentifiers.WaterfallChart.Name},
				{"Elteno.LineChart", Visuals.VisualTypeIdentifiers.LineChart.Name},
				{"Elteno.CombinationChart", Visuals.VisualTypeIdentifiers.CombinationChart.Name},
				{"Elteno.PieChart", Visuals.VisualTypeIdentifiers.PieChart.Name},
				{"Elteno.ScatterPlot", Visuals.VisualTypeIdentifiers.ScatterPlot.Name},
				{"Elteno.ScatterPlot3D", Visuals.VisualTypeIdentifiers.ScatterPlot3D.Name},
				{"Elteno.WebMapChart", Visuals.VisualTypeIdentifiers.MapChart2.Name},
				{"Elteno.Treemap", Visuals.VisualTypeIdentifiers.Treemap.Name},
				{"Elteno.HeatMap", Visuals.VisualTypeIdentifiers.HeatMap.Name},
				{"Elteno.KpiChart", Visuals.VisualTypeIdentifiers.KpiChart.Name},
				{"Elteno.ParallelCoordinatePlot", Visuals.VisualTypeIdentifiers.ParallelCoordinatePlot.Name},
				{"Elteno.SummaryTable", Visuals.VisualTypeIdentifiers.SummaryTable.Name},
				{"Elteno.BoxPlot", Visuals.VisualTypeIdentifiers.BoxPlot.Name},
			};

		/// <summary>
		/// Converts an internal id to its public form. An id without an entry passes through
		/// unchanged. For example, "Elteno.Space" has an entry that maps it to itself, and an
		/// unknown id such as "X" comes back as public "X".
		/// </summary>
		private static PublicId InternalToPublicId(InternalId iid)
		{
			// Receives the mapped public string when TryGetValue finds the key; it is only read on
			// that path.
			string pidString;
			// A single TryGetValue call does both the existence check and the fetch. The Id must
			// not be null, because Dictionary throws ArgumentNullException for a null key.
			if (!internalToPublicDict.TryGetValue(iid.Id, out pidString))
			{
				// With no entry, the internal string is reused verbatim as the public id. For
				// example, "Elteno.Find" is in the table, but any id left out of it is persisted
				// exactly as it is used internally.
				return PublicId.FromPublicString(iid.Id);
			}

			// A mapped id is returned, for example MaximizeActive's identifier becomes public
			// "Elteno.MaximizeActiveVisualization".
			return PublicId.FromPublicString(pidString);
		}

		/// <summary>
		/// Converts a public id read from preferences back to its internal form. It is the inverse
		/// of InternalToPublicId, and an id without an entry passes through unchanged in the same
		/// way.
		/// </summary>
		private static InternalId PublicToInternalId(PublicId pid)
		{
			// Receives the mapped internal string when the lookup succeeds.
			string iidString;
			// Lookup is ordinal, because the dictionary uses the default string comparer. So
			// "elteno.save" does not match the "Elteno.Save" entry and falls through to the
			// pass-through branch.
			if (!publicToInternalDict.TryGetValue(pid.Id, out iidString))
			{
				// An unknown public id becomes an internal id with the same text. For example,
				// "Elteno.ExportToPDF" would give the same result whether or not it had an entry.
				return InternalId.FromInternalString(pid.Id);
			}

			// A mapped id is returned, for example "Elteno.WebPagePanel" gives
			// CollaborationPanel's name.
			return InternalId.FromInternalString(iidString);
		}

		/// <summary>
		/// Immutable wrapper for an id in internal form. As a distinct type from PublicId, it stops
		/// code from passing one form where the other is expected. The only conversion between the
		/// two forms is through the lookup tables.
		/// </summary>
		internal sealed class InternalId : IEquatable<InternalId>
		{
			/// <summary>
			/// The constructor is private, so instances are created only through
			/// FromInternalString.
			/// </summary>
			private InternalId(string id)
			{
				Id = id;
			}

			/// <summary>
			/// Get-only and set once in the constructor, so the hash code stays stable while an
			/// instance is stored in a hash-based collection.
			/// </summary>
			public string Id { get; }

			/// <summary>
			/// Wraps the string as it is, with no lookup or validation. Translation happens only in
			/// ToPublic.
			/// </summary>
			public static InternalId FromInternalString(string id)
			{
				return new InternalId(id);
			}

			/// <summary>
			/// Delegates to the ordinal Equals, so == and Equals always agree for a non-null left
			/// operand.
			/// </summary>
			public static bool operator ==(InternalId id1, InternalId id2) => id1?.Equals(id2) ?? false;

			public static bool operator !=(InternalId id1, InternalId id2) => !(id1 == id2);

			/// <summary>
			/// The comparison is ordinal and case-sensitive: "Elteno.Table" and "elteno.table" are
			/// different ids.
			/// </summary>
			public bool Equals(InternalId id)
			{
				return id?.Id.Equals(Id, StringComparison.Ordinal) ?? false;
			}

			/// <summary>
			/// Only another InternalId can be equal. A PublicId holding the same text is not equal,
			/// because the type test fails first.
			/// </summary>
			public override bool Equals(object obj)
			{
				return (obj is InternalId id) && Equals(id);
			}

			/// <summary>
			/// Equal Ids give equal ordinal hashes, so adding a fixed constant keeps the hash
			/// consistent with Equals.
			/// </summary>
			public override int GetHashCode()
			{
				return Id.GetHashCodeOrdinal() + 851;
			}

			/// <summary>
			/// Nested classes can reach the enclosing class's private members, so this call goes
			/// straight to the forward-table lookup.
			/// </summary>
			public PublicId ToPublic()
			{
				return InternalToPublicId(this);
			}
		}

		/// <summary>
		/// Immutable wrapper for an id in the public, persisted form. It mirrors InternalId member
		/// for member, but its equality is separate, so the two types never compare equal to each
		/// other.
		/// </summary>
		internal sealed class PublicId : IEquatable<PublicId>
		{
			/// <summary>
			/// The constructor is private, so instances are created only through FromPublicString.
			/// </summary>
			private PublicId(string id)
			{
				Id = id;
			}

			public string Id { get; }

			/// <summary>
			/// Wraps the string as it is. Mapping back to the internal form happens only in
			/// ToInternal.
			/// </summary>
			public static PublicId FromPublicString(string id)
			{
				return new PublicId(id);
			}

			public static bool operator ==(PublicId id1, PublicId id2) => id1?.Equals(id2) ?? false;

			public static bool operator !=(PublicId id1, PublicId id2) => !(id1 == id2);

			/// <summary>
			/// The comparison is ordinal and case-sensitive, which matches how the reverse table
			/// matches keys.
			/// </summary>
			public bool Equals(PublicId id)
			{
				return id?.Id.Equals(Id, StringComparison.Ordinal) ?? false;
			}

			public override bool Equals(object obj)
			{
				// Only another PublicId can be equal; an InternalId with the same text fails the
				// type test.
				return (obj is PublicId id) && Equals(id);
			}

			public override int GetHashCode()
			{
				// Adding a constant to the ordinal hash keeps equal ids hashing equally, as Equals
				// requires.
				return Id.GetHashCodeOrdinal() + 1073;
			}

			/// <summary>
			/// Runs the reverse-table lookup. For example, "Elteno.Save" gives the FileSave
			/// identifier, and an id with no entry keeps its text.
			/// </summary>
			public InternalId ToInternal()
			{
				return PublicToInternalId(this);
			}
		}
	}
}
