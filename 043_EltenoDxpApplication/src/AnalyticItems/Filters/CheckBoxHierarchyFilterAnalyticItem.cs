/*
 * Keeps the settings of a check-box hierarchy filter as a fixed snapshot. The snapshot can be
 * built from a live filter or from XML, written back to XML, and applied to a filter. Each
 * hierarchy level's data type is stored as one semicolon-joined list. Nested values are parsed and
 * formatted with the value type for their depth, so the level index passed down the recursive
 * readers and writers must match the depth in the tree. Check state and expanded nodes are held in
 * private trees of plain values and converted to and from the filter's dictionary-based node
 * types. XML whose Version is missing or below 1 is read through an older layout of unchecked
 * nodes, with different defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	/// <summary>
	/// Holds the data types per level, a check-state tree, an expanded-node tree and the search and
	/// height settings; equality between two items is decided by the private XmlEquals comparison
	/// rather than by comparing fields.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CheckBoxHierarchyFilterAnalyticItem : FilterSettingAnalyticItem<ICheckBoxHierarchyFilter>
	{
		/// <summary>
		/// Initializes a new instance of the CheckBoxHierarchyFilterAnalyticItem class.
		/// </summary>
		public CheckBoxHierarchyFilterAnalyticItem(ICheckBoxHierarchyFilter filter)
			: base(filter.DataColumnReference)
		{
			// The level types are read first because the check-state conversion below uses them to
			// drop child values whose runtime type does not match their level.
			dataTypes = filter.GetDataTypesForAllLevels();
			checkStateNode = CheckStateNode.CreateCheckStateNode(dataTypes, 0, filter.CheckState);
			// CreateExpandedNodes returns null for an empty dictionary, so this field is null when
			// no node is expanded.
			expandedNodes = ExpandedNode.CreateExpandedNodes(filter.ExpandedNodes);
			searchFieldVisible = filter.SearchFieldVisible;
			searchExpression = filter.SearchExpression;
			searchAllLevels = filter.SearchAllLevels;
			searchLevel = filter.SearchLevel;
			hasFixedHeight = filter.HasFixedHeight;
			height = filter.Height;
		}

		/// <summary>
		/// Initializes a new instance of the CheckBoxHierarchyFilterAnalyticItem class.
		/// </summary>
		public CheckBoxHierarchyFilterAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable)
			: base(xmlElement, dataTable)
		{
			// A missing Version attribute reads as 0 and selects the older layout; WriteToXmlCore
			// always writes 1.
			var version = xmlElement.ReadAttribute("Version", 0);
			var l = new List<DataType>();
			// Mirrors GetDataTypesString: a value holding two names joined by one semicolon yields
			// a two-element array, one type per level.
			foreach (string type in XmlStringConvert.Decode(xmlElement.GetAttribute("DataTypes")).Split(';'))
			{
				l.Add(DataType.FromName(type));
			}
			dataTypes = l.ToArray();
			// Expanded nodes are read the same way in both layouts.
			expandedNodes = ExpandedNode.ReadFromXml(xmlElement, dataTypes, 0);
			if (version < 1)
			{
				// The old layout stored only unchecked nodes, so they are wrapped in a root whose
				// check state equals its parent's; ReadFromOldXml returns null when there are
				// none.
				checkStateNode = new CheckStateNode(false, CheckStateNode.ReadFromOldXml(xmlElement, dataTypes, 0));
				// In the old layout SearchFieldVisible and HasFixedHeight default to false, while
				// in version 1 they default to true to match the defaults WriteToXmlCore omits.
				searchFieldVisible = xmlElement.ReadAttribute("SearchFieldVisible", false);
				searchExpression = xmlElement.ReadAttribute("SearchExpression", String.Empty);
				searchAllLevels = xmlElement.ReadAttribute("SearchAllLevels", true);
				searchLevel = xmlElement.ReadAttribute("SearchLevel", 0);
				hasFixedHeight = xmlElement.ReadAttribute("HasFixedHeight", false);
				height = xmlElement.ReadAttribute("Height", 15);
			}
			else
			{
				// Returns null when there is no CheckStateNode element; ApplyToCore then
				// substitutes an empty root.
				checkStateNode = CheckStateNode.ReadFromXml(xmlElement, dataTypes, 0);
				searchFieldVisible = xmlElement.ReadAttribute("SearchFieldVisible", true);
				searchExpression = xmlElement.ReadAttribute("SearchExpression", String.Empty);
				searchAllLevels = xmlElement.ReadAttribute("SearchAllLevels", true);
				searchLevel = xmlElement.ReadAttribute("SearchLevel", 0);
				hasFixedHeight = xmlElement.ReadAttribute("HasFixedHeight", true);
				height = xmlElement.ReadAttribute("Height", 15);
			}
		}

		#region Implementation of FilterSettingAnalyticItem<ICheckBoxHierarchyFilter>

		/// <summary>
		/// The type identifier.
		/// </summary>
		protected override TypeIdentifier TypeId
		{
			get { return FilterTypeIdentifiers.CheckBoxHierarchyFilter; }
		}

		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
			{
				return false;
			}

			if (ReferenceEquals(this, otherAnalyticItem))
			{
				return true;
			}

			// Only another item of this exact type can be equal; the comparison itself goes
			// through the private overload.
			return otherAnalyticItem is CheckBoxHierarchyFilterAnalyticItem &&
				EqualsExcludingUiName((CheckBoxHierarchyFilterAnalyticItem)otherAnalyticItem);
		}

		/// <summary>
		/// Contains the actual implementation of this abstract class's ApplyTo method.
		/// </summary>
		protected override void ApplyToCore(ICheckBoxHierarchyFilter filter)
		{
			// A missing tree becomes a root with IsCheckStateDifferentFromParent false and no
			// children.
			HierarchyFilterCheckStateNode stateNode =
				checkStateNode != null ? checkStateNode.CreateCheckStateNode() : new HierarchyFilterCheckStateNode(false);
			Dictionary<DistinctDataValue, ExpandedHierarchyNode> expanded = new Dictionary<DistinctDataValue, ExpandedHierarchyNode>();
			if (expandedNodes != null)
			{
				foreach (ExpandedNode node in expandedNodes)
				{
					// Dictionary.Add throws if two top-level nodes produce equal DistinctDataValue
					// keys.
					expanded.Add(node.CreateDistinctDataValue(), node.CreateExpandedHierarchyNode());
				}
			}

			filter.CheckState = stateNode;
			filter.ExpandedNodes = expanded;
			filter.SearchFieldVisible = searchFieldVisible;
			filter.SearchExpression = searchExpression;
			filter.SearchAllLevels = searchAllLevels;
			filter.SearchLevel = searchLevel;
			filter.HasFixedHeight = hasFixedHeight;
			filter.Height = height;
		}

		/// <summary>
		/// Contains the actual implementation of this abstract class's WriteToXml
		/// </summary>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("CheckBoxHierarchyFilter");
			// Because 1 differs from the default 0, the attribute is always written, so files
			// saved here reload through the version-1 path.
			writer.WriteAttributeIfNotDefault("Version", 1, 0);

			writer.WriteAttributeString("DataTypes", XmlStringConvert.Encode(GetDataTypesString(dataTypes)));

			// Values equal to their defaults are left out, so the reader's version-1 defaults must
			// stay identical to these.
			writer.WriteAttributeIfNotDefault("SearchFieldVisible", searchFieldVisible, true);
			writer.WriteAttributeIfNotNullOrEmpty("SearchExpression", searchExpression);
			writer.WriteAttributeIfNotDefault("SearchAllLevels", searchAllLevels, true);
			writer.WriteAttributeIfNotDefault("SearchLevel", searchLevel, 0);
			writer.WriteAttributeIfNotDefault("HasFixedHeight", hasFixedHeight, true);
			writer.WriteAttributeIfNotDefault("Height", height, 15);

			WriteContextElement(writer);

			// Each tree is written only when present; a null tree leaves no element, and reading
			// then yields null again.
			if (checkStateNode != null)
			{
				checkStateNode.WriteToXml(writer, dataTypes, 0);
			}
			if (expandedNodes != null)
			{
				ExpandedNode.WriteToXml(writer, expandedNodes, dataTypes, 0);
			}

			writer.WriteEndElement();
		}

		#endregion

		#region Helper methods

		/// <summary>
		/// Joins the type names with ';' and adds no trailing separator, e.g. two types named A and
		/// B give "A;B"; no types give an empty string.
		/// </summary>
		private static string GetDataTypesString(IEnumerable<DataType> dataTypes)
		{
			StringBuilder sb = new StringBuilder();
			bool first = true;
			foreach (DataType t in dataTypes)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					sb.Append(';');
				}
				sb.Append(t.Name);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The formatter, parser and null test are all taken from the value type that matches the
		/// level's representation type.
		/// </summary>
		private static StdfValueType.FormattingDelegate GetFormatter(DataType dataType)
		{
			return StdfValueType.FromRuntimeType(dataType.RepresentationType).FormatValue;
		}

		private static StdfValueType.ParsingDelegate GetParser(DataType dataType)
		{
			return StdfValueType.FromRuntimeType(dataType.RepresentationType).TryParseValue;
		}

		private static bool IsNullValue(DataType dataType, object value)
		{
			return StdfValueType.FromRuntimeType(dataType.RepresentationType).IsNullValue(value);
		}

		private bool EqualsExcludingUiName(CheckBoxHierarchyFilterAnalyticItem other)
		{
			return this.XmlEquals(other);
		}

		#endregion

		#region Fields

		/// <summary>
		/// Indexed by hierarchy depth: entry 0 is the top level, entry 1 its children, and so on.
		/// </summary>
		private readonly DataType[] dataTypes;
		private readonly ExpandedNode[] expandedNodes;
		private readonly CheckStateNode checkStateNode;
		private readonly bool searchFieldVisible;
		private readonly string searchExpression;
		private readonly bool searchAllLevels;
		private readonly int searchLevel;
		private readonly bool hasFixedHeight;
		private readonly int height;

		#endregion

		#region ExpandedNode class

		/// <summary>
		/// One node per expanded value, with the expanded children of that value one level deeper.
		/// </summary>
		private class ExpandedNode
		{
			private readonly object value;
			private readonly ExpandedNode[] children;
			private readonly bool expanded;

			private ExpandedNode(object value, ExpandedNode[] children, bool expanded)
			{
				this.value = value;
				this.children = children;
				this.expanded = expanded;
			}

			/// <summary>
			/// Recursion ends when a child dictionary is empty, which yields null instead of an
			/// empty array.
			/// </summary>
			public static ExpandedNode[] CreateExpandedNodes(IDictionary<DistinctDataValue, ExpandedHierarchyNode> expandedNodes)
			{
				if (expandedNodes.Count == 0)
				{
					return null;
				}
				ExpandedNode[] res = new ExpandedNode[expandedNodes.Count];
				int index = 0;
				foreach (KeyValuePair<DistinctDataValue, ExpandedHierarchyNode> kv in expandedNodes)
				{
					ExpandedNode[] childrenNodes = CreateExpandedNodes(kv.Value.ExpandedChildren);
					res[index++] = new ExpandedNode(kv.Key.Value, childrenNodes, kv.Value.Expanded);
				}
				return res;
			}

			/// <summary>
			/// Reads the ExpandedNodes child of the given element and parses each value with the
			/// type for this level. Values the value type reports as null are stored as null so
			/// they map to a null DistinctDataValue.
			/// </summary>
			public static ExpandedNode[] ReadFromXml(XmlElement xmlElement, DataType[] dataTypes, int level)
			{
				List<ExpandedNode> children = new List<ExpandedNode>();

				XmlElement expandedNodesNode = xmlElement.SelectSingleNode("ExpandedNodes") as XmlElement;
				if (expandedNodesNode != null)
				{
					DataType dataType = dataTypes[level];
					StdfValueType.ParsingDelegate parser = GetParser(dataType);
					XmlNodeList nodes = expandedNodesNode.SelectNodes("ExpandedNode");
					if (nodes != null)
					{
						foreach (XmlElement expandedNode in nodes)
						{
							object v;
							parser(XmlStringConvert.Decode(expandedNode.GetAttribute("Value")), out v);
							if (IsNullValue(dataType, v))
							{
								v = null;
							}
							bool expanded = expandedNode.ReadAttribute("Expanded", false);
							ExpandedNode[] expandedChildren = ReadFromXml(expandedNode, dataTypes, level + 1);

							children.Add(new ExpandedNode(v, expandedChildren, expanded));
						}
					}
				}

				// An empty result is returned as null, the same as CreateExpandedNodes.
				return children.Count == 0 ? null : children.ToArray();
			}

			/// <summary>
			/// Wraps the nodes of one level in an ExpandedNodes element, the container ReadFromXml
			/// looks for.
			/// </summary>
			public static void WriteToXml(XmlWriter writer, IEnumerable<ExpandedNode> nodes, DataType[] dataTypes, int level)
			{
				writer.WriteStartElement("ExpandedNodes");

				foreach (ExpandedNode node in nodes)
				{
					node.WriteToXml(writer, dataTypes, level);
				}

				writer.WriteEndElement();
			}

			public DistinctDataValue CreateDistinctDataValue()
			{
				return new DistinctDataValue(value);
			}

			/// <summary>
			/// Rebuilds the filter's nested dictionary recursively; the children use the same key
			/// conversion as the top level.
			/// </summary>
			public ExpandedHierarchyNode CreateExpandedHierarchyNode()
			{
				ExpandedHierarchyNode res = new ExpandedHierarchyNode(expanded);
				if (children != null)
				{
					foreach (ExpandedNode child in children)
					{
						res.ExpandedChildren.Add(child.CreateDistinctDataValue(), child.CreateExpandedHierarchyNode());
					}
				}

				return res;
			}

			/// <summary>
			/// The value is formatted with this level's type, and Expanded is written only when
			/// true.
			/// </summary>
			private void WriteToXml(XmlWriter writer, DataType[] dataTypes, int level)
			{
				writer.WriteStartElement("ExpandedNode");
				StdfValueType.FormattingDelegate formatter = GetFormatter(dataTypes[level]);

				writer.WriteAttributeString("Value", XmlStringConvert.Encode(formatter(value)));
				writer.WriteAttributeIfNotDefault("Expanded", expanded, false);
				if (children != null)
				{
					WriteToXml(writer, children, dataTypes, level + 1);
				}

				writer.WriteEndElement();
			}

		}

		#endregion

		#region CheckStateNode class

		/// <summary>
		/// Tree that records only the places where the check state flips relative to the parent.
		/// Children are keyed by raw level values, and a null children array means none are
		/// recorded.
		/// </summary>
		private class CheckStateNode
		{
			private readonly bool isCheckStateDifferentFromParent;
			private readonly KeyValuePair<object, CheckStateNode>[] children;

			public CheckStateNode(bool isCheckStateDifferentFromParent, KeyValuePair<object, CheckStateNode>[] children)
			{
				this.isCheckStateDifferentFromParent = isCheckStateDifferentFromParent;
				this.children = children;
			}

			/// <summary>
			/// Converts a filter node, copying its flag and converting its children at the next
			/// level.
			/// </summary>
			public static CheckStateNode CreateCheckStateNode(DataType[] dataTypes, int level, HierarchyFilterCheckStateNode checkStateNode)
			{
				return new CheckStateNode(checkStateNode.IsCheckStateDifferentFromParent, CreateChildren(dataTypes, level, checkStateNode.Children));
			}

			/// <summary>
			/// With no Children element the children are null. With a Children element but no
			/// usable Child elements they are an empty array.
			/// </summary>
			public static CheckStateNode ReadFromXml(XmlElement xmlElement, DataType[] dataTypes, int level)
			{
				XmlElement checkStateNode = xmlElement.SelectSingleNode("CheckStateNode") as XmlElement;
				if (checkStateNode != null)
				{
					bool isCheckStateDifferentFromParent = checkStateNode.ReadAttribute("IsCheckStateDifferentFromParent", false);
					XmlElement children = checkStateNode.SelectSingleNode("Children") as XmlElement;
					if (children != null)
					{
						DataType dataType = dataTypes[level];
						StdfValueType.ParsingDelegate parser = GetParser(dataType);
						List<KeyValuePair<object, CheckStateNode>> childList = new
							List<KeyValuePair<object, CheckStateNode>>();
						XmlNodeList nodes = children.SelectNodes("Child");
						if (nodes != null)
						{
							foreach (XmlElement child in nodes)
							{
								object v;
								// A child is dropped if its value does not parse or if it has no
								// nested CheckStateNode element.
								if (parser(XmlStringConvert.Decode(child.GetAttribute("Value")), out v))
								{
									if (IsNullValue(dataType, v))
									{
										v = null;
									}
									CheckStateNode n = ReadFromXml(child, dataTypes, level + 1);
									if (n != null)
									{
										childList.Add(new KeyValuePair<object, CheckStateNode>(v, n));
									}
								}
							}
						}
						return new CheckStateNode(isCheckStateDifferentFromParent, childList.ToArray());
					}
					return new CheckStateNode(isCheckStateDifferentFromParent, null);
				}
				return null;
			}

			/// <summary>
			/// Each UncheckedNode becomes a node keyed by its value. A node with no nested
			/// unchecked nodes is marked different from its parent, meaning fully unchecked. For
			/// example, A containing B gives A with false holding B with true.
			/// </summary>
			public static KeyValuePair<object, CheckStateNode>[] ReadFromOldXml(XmlElement xmlElement, DataType[] dataTypes, int level)
			{
				List<KeyValuePair<object, CheckStateNode>> nodes = new List<KeyValuePair<object, CheckStateNode>>();

				XmlElement uncheckedNodesNode = xmlElement.SelectSingleNode("UncheckedNodes") as XmlElement;
				if (uncheckedNodesNode != null)
				{
					DataType dataType = dataTypes[level];
					StdfValueType.ParsingDelegate parser = GetParser(dataType);
					XmlNodeList uncheckedNodes = uncheckedNodesNode.SelectNodes("UncheckedNode");
					if (uncheckedNodes != null)
					{
						foreach (XmlElement c in uncheckedNodes)
						{
							object v;
							parser(XmlStringConvert.Decode(c.GetAttribute("Value")), out v);
							if (IsNullValue(dataType, v))
							{
								v = null;
							}
							KeyValuePair<object, CheckStateNode>[] children = ReadFromOldXml(c, dataTypes, level + 1);

							CheckStateNode node = new CheckStateNode(children == null, children);
							nodes.Add(new KeyValuePair<object, CheckStateNode>(v, node));
						}
					}
				}

				// Returns null when there are no unchecked nodes, which marks the level as
				// different one step up.
				return nodes.Count == 0 ? null : nodes.ToArray();
			}

			/// <summary>
			/// Each child is written as a Child element holding its formatted value and a nested
			/// CheckStateNode, which is the shape ReadFromXml requires.
			/// </summary>
			public void WriteToXml(XmlWriter writer, DataType[] dataTypes, int level)
			{
				writer.WriteStartElement("CheckStateNode");
				writer.WriteAttributeIfNotDefault("IsCheckStateDifferentFromParent", isCheckStateDifferentFromParent, false);

				if (children != null)
				{
					writer.WriteStartElement("Children");
					foreach (KeyValuePair<object, CheckStateNode> child in children)
					{
						writer.WriteStartElement("Child");

						StdfValueType.FormattingDelegate formatter = GetFormatter(dataTypes[level]);
						writer.WriteAttributeString("Value", XmlStringConvert.Encode(formatter(child.Key)));

						child.Value.WriteToXml(writer, dataTypes, level + 1);

						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}

				writer.WriteEndElement();
			}

			/// <summary>
			/// Rebuilds the filter's tree recursively, wrapping each raw key in a
			/// DistinctDataValue.
			/// </summary>
			public HierarchyFilterCheckStateNode CreateCheckStateNode()
			{
				HierarchyFilterCheckStateNode res = new HierarchyFilterCheckStateNode(isCheckStateDifferentFromParent);
				if (children != null)
				{
					foreach (KeyValuePair<object, CheckStateNode> child in children)
					{
						res.Children.Add(new DistinctDataValue(child.Key), child.Value.CreateCheckStateNode());
					}
				}
				return res;
			}

			/// <summary>
			/// Returns null for an empty dictionary or for a level past the last data type, so the
			/// tree is never deeper than the number of types.
			/// </summary>
			private static KeyValuePair<object, CheckStateNode>[] CreateChildren(DataType[] dataTypes, int level,
				IDictionary<DistinctDataValue, HierarchyFilterCheckStateNode> checkStateNodes)
			{
				if (checkStateNodes.Count == 0 || level >= dataTypes.Length)
				{
					return null;
				}

				Type representationType = dataTypes[level].RepresentationType;
				List<KeyValuePair<object, CheckStateNode>> children = new List<KeyValuePair<object, CheckStateNode>>();
				foreach (KeyValuePair<DistinctDataValue, HierarchyFilterCheckStateNode> kv in checkStateNodes)
				{
					object value = kv.Key.Value;
					// A value whose runtime type is not exactly the level's representation type is
					// skipped along with its subtree; null values are kept.
					if (value != null && value.GetType() != representationType)
					{
						continue;
					}
					children.Add(new KeyValuePair<object, CheckStateNode>(value, CreateCheckStateNode(dataTypes, level + 1, kv.Value)));
				}
				return children.ToArray();
			}
		}

		#endregion
	}
}
