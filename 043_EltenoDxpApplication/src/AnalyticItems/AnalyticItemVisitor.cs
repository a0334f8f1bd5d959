/*
 * Declares an abstract visitor with one empty virtual Visit overload for each kind of analytic or
 * context item. A subclass overrides only the overloads it needs, and any kind it leaves alone is
 * passed over without effect. Items reach the visitor through their Accept method:
 * AnnotationAnalyticItem calls Visit(this) once, and BlobAnalyticItem calls Visit(this) and then
 * Visit on its embedded resource. Because Accept passes `this`, the compiler picks the overload
 * that matches the item's concrete type.
 */
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Application.AnalyticItems.Filters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Every method here has an empty body, so a concrete visitor is never forced to handle every
	/// kind of item.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class AnalyticItemVisitor
	{
		/// <summary>
		/// Overloads are chosen at compile time from the static type of the argument, so an item
		/// must call Visit from its own Accept for the matching overload to be picked.
		/// </summary>
		internal virtual void Visit(DataColumnContextItem dataColumn) { }
		internal virtual void Visit(DataTableContextItem dataTable) { }
		internal virtual void Visit(DataPropertyContextItem dataProperty) { }
		/// <summary>
		/// ImmutableEmbeddedResource is not an analytic item. BlobAnalyticItem.Accept calls this
		/// overload after visiting itself, so a visitor can gather the resources that blobs refer
		/// to.
		/// </summary>
		internal virtual void Visit(ImmutableEmbeddedResource embeddedResource) { }

		internal virtual void Visit(ActivePageAnalyticItem activePageAnalyticItem) { }
		internal virtual void Visit(PageContextItem pageContextItem) { }
		internal virtual void Visit(VisualizationAreaSizeItem visualizationAreaSizeItem) { }
		internal virtual void Visit(PageMinimumSizeItem pageMinimumSizeItem) { }

		internal virtual void Visit(ActiveVisualAnalyticItem activeVisualAnalyticItem) { }
		internal virtual void Visit(VisualContextItem visualContextItem) { }

		internal virtual void Visit(PageConfigurationAnalyticItem pageConfigurationAnalyticItem) { }
		internal virtual void Visit(VisualAnalyticItem visual) { }

		internal virtual void Visit(FilterSettingsAnalyticItem filterSettingsAnalyticItem) { }
		internal virtual void Visit(FilterSettingAnalyticItem filter) { }
		internal virtual void Visit(FilterOrganizationAnalyticItem filterOrganizationAnalyticItem) { }
		internal virtual void Visit(FilterTableGroupAnalyticItem tableGroup) { }

		internal virtual void Visit(DataPropertiesAnalyticItem dataPropertiesAnalyticItem) { }

		internal virtual void Visit(DataMarkingSelectionCollectionAnalyticItem dataMarkingSelectionCollectionAnalyticItem) { }
		internal virtual void Visit(BlobAnalyticItem blobAnalyticItem) { }
		internal virtual void Visit(RowSelectionAnalyticItem rowSelectionAnalyticItem) { }

		/// <summary>
		/// This generic overload takes every SerializedDocumentNodeAnalyticItem closed over any
		/// DocumentNode type, so one override covers all node types. An override that needs the
		/// concrete node type must test for it.
		/// </summary>
		internal virtual void Visit<T>(SerializedDocumentNodeAnalyticItem<T> serializedDocumentNodeAnalyticItem) where T : DocumentNode { }

		internal virtual void Visit(BookmarkComponentContextItem bookmarkComponentContextItem) { }
		internal virtual void Visit(BookmarkContextItem bookmarkContextItem) { }
		internal virtual void Visit(ScriptDefinitonContextItem scriptDefinitonContextItem) { }
		internal virtual void Visit(NullReferenceContextItem nullReferenceContextItem) { }

		internal virtual void Visit(SplitterAnalyticItem splitterAnalyticItem) { }

		internal virtual void Visit(CrossAnalyticItem crossAnalyticItem) { }
		internal virtual void Visit(DataFilteringSelectionContextItem dataFilteringSelectionContextItem) { }

		internal virtual void Visit(DataMarkingSelectionAnalyticItem dataMarkingSelectionAnalyticItem) { }
		internal virtual void Visit(DataMarkingSelectionContextItem dataMarkingSelectionContextItem) { }
		internal virtual void Visit(DataPropertyAnalyticItem dataPropertyAnalyticItem) { }

		internal virtual void Visit(DataRelationContextItem dataRelationContextItem) { }
		internal virtual void Visit(ColumnRelationContextItem columnRelationContextItem) { }

		internal virtual void Visit(FilterHandleAnalyticItem filterHandleAnalyticItem) { }
		internal virtual void Visit(FilterGroupAnalyticItem filterGroupAnalyticItem) { }
		internal virtual void Visit(VisualPanelAnalyticItem visualPanelAnalyticItem) { }
		internal virtual void Visit(FilterContextItem filterContextItem) { }
		internal virtual void Visit(FilteringSchemeContextItem filteringSchemeContextItem) { }

		internal virtual void Visit(SelectionAnalyticItem selectionAnalyticItem) { }
		internal virtual void Visit(AnnotationAnalyticItem annotationAnalyticItem) { }

		internal virtual void Visit(DataFunctionExpressionFunctionNodeContextItem dataFunctionExpressionFunctionNodeContextItem) { }
		internal virtual void Visit(ManagedModDefinitionContextItem managedModDefinitionContextItem) { }
	}
}
