/*
 * Builds the metadata for one hierarchy, either from plain values or from an XML Hierarchy
 * element, and registers it in a MetadataContainer. On the XML path, visibility comes from the
 * Visible attribute, or else from the HIERARCHY_IS_VISIBLE extended property, which defaults to
 * true. HierarchyOrigin is parsed into AdomdHierarchyOrigin, and each Levels/Level child is built
 * through MdolapLevelMetadata.Create, which registers the level in the same container. A malformed
 * visibility or origin value is logged and raised as an XmlException.
 */
#region Imports

using System;
using System.Globalization;
using System.Xml;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Xml;
using log4net;

#endregion

namespace Elteno.Dxp.Data.Adapters.Mdolap {
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	internal class MdolapHierarchyMetadata : HierarchyDefinition {
		private static readonly ILog Logger = LogManager.GetLogger(typeof (MdolapHierarchyMetadata));
		private bool hideInUserInterface;

		/// <summary>
		/// Null caption and description become empty strings. Hierarchies built this way are always
		/// attribute hierarchies.
		/// </summary>
		public MdolapHierarchyMetadata(string uniqueName, string caption, string description, bool visible)
			: base(uniqueName, caption ?? string.Empty) {
			HierarchyType = AdomdHierarchyOrigin.AttributeHierarchy;
			Description = description ?? string.Empty;
			IsVisible = visible;
			ExtendedProperties = new PropertyContainer();
		}

		protected MdolapHierarchyMetadata(XmlElement element, MetadataContainer metadata)
			: this(element.GetAttribute("UniqueIdentifier"), element.GetAttribute("Caption"),
			       element.GetAttribute("Description"), GetIsVisible(element)) {
			// The flag is set only for the exact text "True", matched ordinally. "true" or "1"
			// leave it false.
			HideInUserInterface = true.ToString().Equals(element.GetAttribute("HideInUI"), StringComparison.Ordinal);
			DefaultMember = element.GetAttribute("DefaultMember");
			AllMember = element.GetAttribute("AllMember");
			ExtendedProperties = new PropertyContainer(element);

			string hierarchyOriginName = element.GetAttribute("HierarchyOrigin");
			AdomdHierarchyOrigin hierarchyOrigin;
			// A missing HierarchyOrigin attribute reads as an empty string, which fails to parse
			// and throws.
			if (!Enum.TryParse(hierarchyOriginName, out hierarchyOrigin)) {
				string message = string.Format(CultureInfo.InvariantCulture,
				                               "ADOMD: Illegal hierarchy origin \"{0}\" for hierarchy \"{1}\"", hierarchyOriginName,
				                               element.GetAttribute("UniqueIdentifier"));
				if (Logger.IsErrorEnabled)
					Logger.Error(message);

				throw new XmlException(message);
			}

			HierarchyType = hierarchyOrigin;

			// Because each level registers itself while the constructor runs, the levels reach the
			// container before Create adds the hierarchy.
			foreach (XmlElement levelElement in element.SelectElements("Levels/Level")) {
				MdolapLevelMetadata level = MdolapLevelMetadata.Create(levelElement, metadata);
				Add(level);
			}
		}

		public AdomdHierarchyOrigin HierarchyType { get; set; }
		public string Description { get; private set; }
		public bool IsVisible { get; private set; }

		public bool HideInUserInterface {
			// An invisible hierarchy always reports hidden; setting false cannot unhide it.
			get { return hideInUserInterface || !IsVisible; }
			set { hideInUserInterface = value; }
		}

		public PropertyContainer ExtendedProperties { get; set; }

		public static MdolapHierarchyMetadata Create(XmlElement element, MetadataContainer metadata) {
			var hierarchy = new MdolapHierarchyMetadata(element, metadata);
			metadata.AddHierarchy(hierarchy);
			return hierarchy;
		}

		/// <summary>
		/// This is static because it runs in the constructor initializer, before the instance
		/// exists. For example, "False" gives false, a blank value falls back to the property, and
		/// "no" throws.
		/// </summary>
		protected static bool GetIsVisible(XmlElement element) {
			string visibleValue = element.GetAttribute("Visible");
			if (string.IsNullOrWhiteSpace(visibleValue)) {
				var propertyContainer = new PropertyContainer(element);
				return propertyContainer.GetBooleanValue("HIERARCHY_IS_VISIBLE", true);
			}

			bool visibility;
			if (bool.TryParse(visibleValue, out visibility)) {
				return visibility;
			}

			string message = string.Format(CultureInfo.InvariantCulture,
			                               "Illegal visibility \"{0}\" for hierarchy \"{1}\"", visibleValue,
			                               element.GetAttribute("UniqueIdentifier"));
			if (Logger.IsErrorEnabled)
				Logger.Error(message);

			throw new XmlException(message);
		}
	}
}
