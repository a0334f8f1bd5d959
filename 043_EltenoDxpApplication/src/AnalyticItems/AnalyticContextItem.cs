using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.AnalyticItems {
	/// <summary>
	/// Base class for all analytic contexts.
	/// </summary>
	/// <remarks>If you create your own context item you must also create an <see cref="AnalyticContextItemCreator"/>
	/// for it and register it with the <see cref="AnalyticContextItemCreatorManager"/>.</remarks>
	[DoNotUseOutsideAssembly]
	internal abstract class AnalyticContextItem : IAnalyticItemElement {
		/// <summary>
		/// Returns the object that is bound to the fragment hole in the issue correction effect.
		/// </summary>
		public abstract object GetUntypedObjectToBind(Document document, BookmarkApplyContext applyContext);

		public abstract void WriteToXml(XmlWriter writer);
		public abstract void Accept(AnalyticItemVisitor visitor);

		public static AnalyticContextItem Create(FragmentHoleInfo info) {
			return Create(info.ReplacedObject);
		}

		public static AnalyticContextItem ReadFromXml(XmlElement xmlElement) {
			// Each element name here matches an item type that Create can produce; an unrecognised
			// name throws instead of being skipped.
			switch (xmlElement.LocalName) {
				case "DataColumn":
					// The second argument is passed as null when a column item is read from XML.
					return new DataColumnContextItem(xmlElement, null);
				case "DataTable":
					return new DataTableContextItem(xmlElement);
				case "DataMarkingSelection":
					return new DataMarkingSelectionContextItem(xmlElement);
				case "DataFilteringSelection":
					return new DataFilteringSelectionContextItem(xmlElement);
				case "DataProperty":
					return new DataPropertyContextItem(xmlElement);
				case "ScriptDefinition":
					return new ScriptDefinitonContextItem(xmlElement);
				case "Page":
					return new PageContextItem(xmlElement);
				case "Bookmark":
					return new BookmarkContextItem(xmlElement);
				case "Visual":
					return new VisualContextItem(xmlElement, null);
				case "DataRelation":
					return new DataRelationContextItem(xmlElement);
				case "ColumnRelation":
					return new ColumnRelationContextItem(xmlElement);
				case "BookmarkComponent":
					return new BookmarkComponentContextItem(xmlElement);
				case "ZombieReference":
					return new NullReferenceContextItem();
				case "Filter":
					return new FilterContextItem(xmlElement);
				case "FilteringScheme":
					return new FilteringSchemeContextItem(xmlElement);
				case "DataFunctionExpressionFunctionNode":
					return new DataFunctionExpressionFunctionNodeContextItem(xmlElement);
				case "ManagedModDefinition":
					return new ManagedModDefinitionContextItem(xmlElement);
				default:
					throw new SerializationException("Unknown AnalyticContextItem '" + xmlElement.LocalName + "'.");
			}
		}

		/// <summary>
		/// By default an item is valid when it still resolves to an object in the document.
		/// </summary>
		public virtual bool IsValid(Document document, BookmarkApplyContext applyContext) {
			return GetUntypedObjectToBind(document, applyContext) != null;
		}

		/// <summary>
		/// Determines whether another context item equals this one, excluding differences in UI
		/// name. By default this is plain equality.
		/// </summary>
		public virtual bool EqualsExcludingUiName(AnalyticContextItem otherAnalyticContextItem) {
			return Equals(otherAnalyticContextItem);
		}

		public void AddToHash(HashValueBuilder hash) {
			BuildHashCore(hash);
		}

		/// <summary>
		/// Builds up virtual path of issue context for the hash value of this context.
		/// </summary>
		/// <param name="builder"></param>
		protected abstract void BuildHashCore(HashValueBuilder builder);

		/// <summary>
		/// The checks run in order and the first type that fits wins, so a subtype must be tested
		/// before any base type it shares with a later branch.
		/// </summary>
		private static AnalyticContextItem Create(object prunedObject) {
			DataColumn column = prunedObject as DataColumn;
			if (column != null) {
				return new DataColumnContextItem(column);
			}

			DataTable dataTable = prunedObject as DataTable;
			if (dataTable != null) {
				return new DataTableContextItem(dataTable);
			}

			DataMarkingSelection dataSelection = prunedObject as DataMarkingSelection;
			if (dataSelection != null) {
				return new DataMarkingSelectionContextItem(dataSelection);
			}

			DataFilteringSelection filteringSelection = prunedObject as DataFilteringSelection;
			if (filteringSelection != null) {
				return new DataFilteringSelectionContextItem(filteringSelection);
			}

			ManagedDataProperty propertyString = prunedObject as ManagedDataProperty;
			if (propertyString != null) {
				return new DataPropertyContextItem(propertyString);
			}

			ManagedScriptDefinition scriptDef = prunedObject as ManagedScriptDefinition;
			if (scriptDef != null) {
				return new ScriptDefinitonContextItem(scriptDef);
			}

			Page page = prunedObject as Page;
			if (page != null) {
				return new PageContextItem(page);
			}

			Visual visual = prunedObject as Visual;
			if (visual != null) {
				return new VisualContextItem(visual);
			}

			Application.Bookmark bookmark = prunedObject as Application.Bookmark;
			if (bookmark != null) {
				return new BookmarkContextItem(bookmark);
			}

			DataRelation dataRelation = prunedObject as DataRelation;
			if (dataRelation != null) {
				return new DataRelationContextItem(dataRelation);
			}

			ColumnRelationNode columnRelationNode = prunedObject as ColumnRelationNode;
			if (columnRelationNode != null) {
				return new ColumnRelationContextItem(columnRelationNode);
			}

			BookmarkComponent bookmarkComponent = prunedObject as BookmarkComponent;
			if (bookmarkComponent != null) {
				return new BookmarkComponentContextItem(bookmarkComponent);
			}

			// Zombie holders and external column producers are stored as null-reference items
			// rather than left out, so the item count and hole ids keep the same positions.
			if (prunedObject is IZombieHolder) {
				return new NullReferenceContextItem();
			}

			if (prunedObject is ExternalColumnProducer) {
				return new NullReferenceContextItem();
			}

			Filter filter = prunedObject as Filter;
			if (filter != null) {
				return new FilterContextItem(filter);
			}

			FilteringScheme filteringScheme = prunedObject as FilteringScheme;
			if (filteringScheme != null) {
				return new FilteringSchemeContextItem(filteringScheme);
			}

			DataFunctionExpressionFunctionNode dataFunctionExpressionFunctionNode = prunedObject as DataFunctionExpressionFunctionNode;
			if (dataFunctionExpressionFunctionNode != null) {
				return new DataFunctionExpressionFunctionNodeContextItem(dataFunctionExpressionFunctionNode);
			}

			ManagedModDefinition managedModDefinition = prunedObject as ManagedModDefinition;
			if (managedModDefinition != null) {
				return new ManagedModDefinitionContextItem(managedModDefinition);
			}

			// Null tells the AnalyticContext constructor to record the object's type as missing.
			return null;
		}
	}

	/// <summary>
	/// Base class for all analytic contexts.
	/// </summary>
	/// <typeparam name="T">The type of the object replacing the fragment hole.</typeparam>
	/// <remarks>Use this class as a base class for simple analytic issue context items. Otherwise use <see cref="AnalyticContextItem"/>.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	internal abstract class AnalyticContextItem<T> : AnalyticContextItem where T : class {
		/// <summary>
		/// Returns the object that is bound to the fragment hole in the issue correction effect.
		/// </summary>
		public abstract T GetObjectToBind(Document document, BookmarkApplyContext applyContext);

		/// <summary>
		/// Sealed so that derived items resolve their object only through the typed
		/// GetObjectToBind.
		/// </summary>
		public sealed override object GetUntypedObjectToBind(Document document, BookmarkApplyContext applyContext) {
			return GetObjectToBind(document, applyContext);
		}
	}
}
