/*
 * Represents one column classification rule read from XML: a priority, the geocoding hierarchy,
 * type and representation it assigns, and a root AND node built from the rule element's children.
 * FromXml builds the rule. CanBeAppliedTo and MatchValues pass the column to the root node for
 * scoring. ApplyTo writes the three geocoding values into the column's properties. Apart from its
 * read-only fields, the rule keeps no state.
 */
using System.Collections.Generic;
using System.Xml;
using log4net;
using Elteno.Dxp.Application.Visuals.MapComponents.Geocoding;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents.ColumnClassification
{
	/// <summary>
	/// <para>Do not use.</para>
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ColumnClassificationRule
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(ColumnClassificationRule));
		private readonly string geocodingHierarchy;
		private readonly string geocodingRepresentation;
		private readonly string geocodingType;
		private readonly int priority;
		/// <summary>
		/// Combines every child node with AND semantics, so the rule's score is the product of the
		/// child scores.
		/// </summary>
		private readonly ColumnClassificationRuleAndNode root;

		private ColumnClassificationRule(int priority, string geocodingHierarchy, string geocodingType, string geocodingRepresentation, IEnumerable<ColumnClassificationRuleNode> nodes)
		{
			this.priority = priority;
			this.geocodingType = geocodingType;
			this.geocodingRepresentation = geocodingRepresentation;
			this.geocodingHierarchy = geocodingHierarchy;

			// The AND node copies the sequence into a list. The lazy CreateNodesFromXml
			// enumeration therefore runs here, once, and each child is parsed when the rule is
			// built rather than on every evaluation.
			root = new ColumnClassificationRuleAndNode(nodes);
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public string GeocodingHierarchy
		{
			get { return geocodingHierarchy; }
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public string GeocodingRepresentation
		{
			get { return geocodingRepresentation; }
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public string GeocodingType
		{
			get { return geocodingType; }
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public int Priority
		{
			get { return priority; }
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		public ColumnClassificationRuleAndNode Root
		{
			get { return root; }
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal static IEnumerable<ColumnClassificationRuleNode> CreateNodesFromXml(XmlNodeList nodeNodes)
		{
			// This is a lazy iterator, so nothing is parsed until the sequence is enumerated.
			// Every child XmlNode in the list, whatever its kind, is passed to
			// ColumnClassificationRuleNode.FromXml, giving one result per node.
			foreach (XmlNode nodeNode in nodeNodes)
			{
				yield return ColumnClassificationRuleNode.FromXml(nodeNode);
			}
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal static ColumnClassificationRule FromXml(XmlNode ruleNode)
		{
			Robustness.ValidateArgumentNotNull(@"ruleNode", ruleNode);
			// 0 and the empty string are passed as fallback values. An empty type or
			// representation later makes ApplyTo return without changing the column.
			var priority = Geocoder.GetAttributeValueOrDefault(ruleNode, @"priority", 0);
			var hierarchy = Geocoder.GetAttributeValueOrDefault(ruleNode, @"hierarchy", string.Empty);
			var type = Geocoder.GetAttributeValueOrDefault(ruleNode, @"type", string.Empty);
			var representation = Geocoder.GetAttributeValueOrDefault(ruleNode, @"representation", string.Empty);
			var nodes = CreateNodesFromXml(ruleNode.ChildNodes);
			return new ColumnClassificationRule(priority, hierarchy, type, representation, nodes);
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal void ApplyTo(DataColumn column)
		{
			Robustness.ValidateArgumentNotNull(@"column", column);

			// A rule without a type or a representation assigns nothing. The hierarchy alone may
			// be empty and is still written when the other two are present.
			if (string.IsNullOrWhiteSpace(geocodingType) || string.IsNullOrWhiteSpace(geocodingRepresentation))
			{
				return;
			}

			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat(Localization.InvariantCulture, @"Applied properties Hierarchy={0}, Type={1}, Represention={2} to column {3}", geocodingHierarchy, geocodingType, geocodingRepresentation, column.EscapedQualifiedName);
			}

			// GeocodingTableDescriptor.FromDataTable reads the GeocodingType and
			// GeocodingRepresentation properties back, so renaming them here breaks that path.
			column.Properties.SetProperty(@"GeocodingHierarchyName", geocodingHierarchy);
			column.Properties.SetProperty(@"GeocodingType", geocodingType);
			column.Properties.SetProperty(@"GeocodingRepresentation", geocodingRepresentation);
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal bool CanBeAppliedTo(DataColumn column, out double match)
		{
			Robustness.ValidateArgumentNotNull(@"column", column);
			return Root.CanBeAppliedTo(column, out match);
		}

		/// <summary>
		/// <para>Do not use.</para>
		/// </summary>
		internal double MatchValues(DataColumn column)
		{
			Robustness.ValidateArgumentNotNull(@"column", column);
			return Root.MatchValues(column);
		}
	}
}
