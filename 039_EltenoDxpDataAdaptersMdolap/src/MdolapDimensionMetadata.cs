/*
 * Builds a dimension definition, either from plain values or from an XML element whose hierarchies
 * are resolved by unique identifier in the given metadata container. Create runs the XML path and
 * registers the result through AddDimension. The hierarchies must already be in the container; a
 * missing one is debug-logged and raises XmlException.
 */
using System;
using System.Globalization;
using log4net;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Mdolap
{
	using HierarchyDefinition = Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment.HierarchyDefinition;
	internal class MdolapDimensionMetadata : DimensionDefinition
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(MdolapDimensionMetadata));

		public MdolapDimensionMetadata(string uniqueName, string caption, string description)
			: base(uniqueName, caption)
		{
			this.Description = description ?? string.Empty;

			this.ExtendedProperties = new PropertyContainer();
		}

		/// <summary>
		/// Chains to the public constructor first, then replaces its empty property container with
		/// one read from the element. Missing attributes come back as empty strings.
		/// </summary>
		protected MdolapDimensionMetadata(System.Xml.XmlElement element, MetadataContainer metadata)
			: this(element.GetAttribute("UniqueIdentifier"), element.GetAttribute("Caption"), element.GetAttribute("Description"))
		{
			this.ExtendedProperties = new PropertyContainer(element);

			// DIMENSION_TYPE is filled in only when the element's properties lack it. The
			// attribute is upper-cased, so matching ignores case, and UNKNOWN or an unrecognized
			// or missing value all give "0".
			if (!this.ExtendedProperties.ContainsProperty("DIMENSION_TYPE"))
			{
				switch (element.GetAttribute("DimensionType").ToUpperInvariant())
				{
					case "OTHER":
						this.ExtendedProperties.Add("DIMENSION_TYPE", "3");
						break;
					case "TIME":
						this.ExtendedProperties.Add("DIMENSION_TYPE", "1");
						break;
					case "UNKNOWN":
						this.ExtendedProperties.Add("DIMENSION_TYPE", "0");
						break;
					default:
						this.ExtendedProperties.Add("DIMENSION_TYPE", "0");
						break;
				}
			}

			// Hierarchies are added in document order, and the first unknown identifier aborts
			// construction.
			foreach (System.Xml.XmlElement hierarchyElement in element.SelectElements("Hierarchies/Hierarchy"))
			{
				string uniqueIdentifier = hierarchyElement.GetAttribute("UniqueIdentifier");
				Mdx.Environment.HierarchyDefinition hierarchyMetadata = metadata.LookUpHierarchy(uniqueIdentifier);
				if (hierarchyMetadata == null)
				{
					string message = string.Format(
						CultureInfo.InvariantCulture,
						"ADOMD: Unable to find the hierarchy \"{0}\" for dimension \"{1}\"",
						uniqueIdentifier,
						element.GetAttribute("UniqueIdentifier"));

					if (Logger.IsDebugEnabled)
					{
						Logger.Debug(message);
					}

					throw new System.Xml.XmlException(message);
				}

				this.Add(hierarchyMetadata);
			}
		}

		public string Description { get; private set; }

		public PropertyContainer ExtendedProperties { get; set; }

		public static MdolapDimensionMetadata Create(System.Xml.XmlElement element, MetadataContainer metadata)
		{
			var definition = new MdolapDimensionMetadata(element, metadata);
			metadata.AddDimension(definition);
			return definition;
		}
	}
}
