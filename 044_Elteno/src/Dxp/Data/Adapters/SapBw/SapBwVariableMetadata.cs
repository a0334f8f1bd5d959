/*
 * Describes one SAP BW variable and round-trips it through an XML element named SapVariable: its
 * identifier, type, selection and entry kinds, dimension, hierarchy, optional default value and
 * hierarchy cardinality. Deserialize reads the attributes and an optional DefaultVariableValue
 * child into a new instance, and WriteToXml emits the same attributes and child. ComposeMdx turns
 * selected values into the variable's MDX fragment. When nothing is selected, it returns null or
 * throws, depending on IsRequired.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Mdolap;
using Elteno.Dxp.Data.Adapters.SapBw.Mdx.Environment;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.SapBw
{
	internal sealed class SapBwVariableMetadata : VariableDefinition
	{
		private const string XmlLocalName = "SapVariable";
		private const string UniqueIdentifierLocalName = "UniqueIdentifier";
		private const string DataTypeLocalName = "DataType";
		private const string OrdinalLocalName = "Ordinal";
		private const string VariableTypeLocalName = "VariableType";
		private const string VariableSelectionTypeLocalName = "VariableSelectionType";
		private const string VariableEntryTypeLocalName = "VariableEntryType";
		private const string DimensionUniqueIdentifierLocalName = "DimensionUniqueIdentifier";
		private const string HierarchyUniqueIdentifierLocalName = "HierarchyUniqueIdentifier";
		private const string CaptionLocalName = "Caption";
		private const string DefaultValueName = "DefaultVariableValue";
		private const string HierarchyCardinalityLocalName = "HierarchyCardinality";

		/// <summary>
		/// A null caption becomes an empty string before reaching the base, so Caption is never
		/// null. Extended properties start as an empty container.
		/// </summary>
		internal SapBwVariableMetadata(
			string uniqueName,
			int ordinal,
			DataValueType dataType,
			VariableType variableType,
			VariableSelectionType selectionType,
			VariableEntryType entryType,
			string caption,
			string dimensionUniqueName,
			string hierarchyUniqueName,
			VariableValue defaultValue,
			int hierarchyCardinality) : base(
				uniqueName,
				caption ?? string.Empty,
				ordinal,
				dataType,
				variableType,
				selectionType,
				entryType,
				dimensionUniqueName,
				hierarchyUniqueName)
		{
			this.ExtendedProperties = new PropertyContainer();
			this.DefaultValue = defaultValue;
			this.HierarchyCardinality = hierarchyCardinality;
		}

		public PropertyContainer ExtendedProperties { get; private set; }

		public VariableValue DefaultValue { get; private set; }

		[Obsolete("Selected value has been moved to the Virtual Join View. This property is only for backward compatibility.")]
		public VariableValueInput SelectedValue { get; private set; }

		public int HierarchyCardinality { get; private set; }

		/// <summary>
		/// Required only when the entry type is Mandatory or MandatoryNullable and no default value
		/// exists. A mandatory variable with a default is not required.
		/// </summary>
		public bool IsRequired
		{
			get
			{
				return (this.VariableEntryType == VariableEntryType.Mandatory || this.VariableEntryType == VariableEntryType.MandatoryNullable) && this.DefaultValue == null;
			}
		}

		/// <summary>
		/// GetAttribute yields empty strings for missing attributes, and a blank data type becomes
		/// null. A missing Ordinal makes XmlConvert.ToInt32 throw, and an unknown enum name throws
		/// through DeserializeEnum.
		/// </summary>
		internal static SapBwVariableMetadata Deserialize(XmlElement element)
		{
			string uniqueIdentifier = element.GetAttribute(UniqueIdentifierLocalName);
			DataValueType dataValueType = DeserializeDataValueType(element, DataTypeLocalName);
			int ordinal = XmlConvert.ToInt32(element.GetAttribute(OrdinalLocalName));
			VariableType variableType = DeserializeEnum<VariableType>(element, VariableTypeLocalName, uniqueIdentifier, "SAP variable type");
			VariableSelectionType selectionType = DeserializeEnum<VariableSelectionType>(element, VariableSelectionTypeLocalName, uniqueIdentifier, "SAP variable selection type");
			VariableEntryType entryType = DeserializeEnum<VariableEntryType>(element, VariableEntryTypeLocalName, uniqueIdentifier, "SAP variable entry type");
			string dimensionUniqueName = element.GetAttribute(DimensionUniqueIdentifierLocalName);
			string hierarchyUniqueName = element.GetAttribute(HierarchyUniqueIdentifierLocalName);
			string caption = element.GetAttribute(CaptionLocalName);
			string hierarchyCardinalityString = element.GetAttribute(HierarchyCardinalityLocalName);
			// XML without HierarchyCardinality reads as 0 rather than failing.
			int hierarchyCardinality = string.IsNullOrEmpty(hierarchyCardinalityString) ? 0 : XmlConvert.ToInt32(hierarchyCardinalityString);

			VariableValue defaultValue = null;
			// GetElementsByTagName searches all descendants. A default is read only when exactly
			// one such element exists, so zero or several leave it null.
			XmlNodeList defaultValueNodeList = element.GetElementsByTagName(DefaultValueName);
			if (defaultValueNodeList.Count == 1)
			{
				defaultValue = VariableValue.Deserialize((XmlElement)defaultValueNodeList[0]);
			}

			// SelectedValue is read from the same element, but WriteToXml has no step that writes
			// it.
			return new SapBwVariableMetadata(uniqueIdentifier, ordinal, dataValueType, variableType, selectionType, entryType, caption, dimensionUniqueName, hierarchyUniqueName, defaultValue, hierarchyCardinality)
				{
					SelectedValue = VariableValueInput.Deserialize(element)
				};
		}

		/// <summary>
		/// Dimension and hierarchy identifiers are omitted when empty, which Deserialize reads back
		/// as empty strings. The cardinality is always written, so XML produced here carries an
		/// explicit value.
		/// </summary>
		internal void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement(XmlLocalName);

			writer.WriteAttributeString(UniqueIdentifierLocalName, this.UniqueIdentifier);
			SerializeDataValueType(writer, DataTypeLocalName, this.DataType);
			writer.WriteAttributeString(OrdinalLocalName, XmlConvert.ToString(this.Ordinal));
			SerializeEnum(writer, VariableTypeLocalName, this.VariableType);
			SerializeEnum(writer, VariableSelectionTypeLocalName, this.VariableSelectionType);
			SerializeEnum(writer, VariableEntryTypeLocalName, this.VariableEntryType);
			writer.WriteAttributeIfNotNullOrEmpty(DimensionUniqueIdentifierLocalName, this.DimensionUniqueIdentifier);
			writer.WriteAttributeIfNotNullOrEmpty(HierarchyUniqueIdentifierLocalName, this.HierarchyUniqueIdentifier);
			writer.WriteAttributeString(CaptionLocalName, this.Caption);
			writer.WriteAttributeString(HierarchyCardinalityLocalName, XmlConvert.ToString(this.HierarchyCardinality));

			// The DefaultVariableValue wrapper is what Deserialize looks for; without it the
			// default reads back as null.
			if (this.DefaultValue != null)
			{
				writer.WriteStartElement(DefaultValueName);
				this.DefaultValue.Serialize(writer);
				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		/// <summary>
		/// Null or empty input returns null for an optional variable and throws
		/// DataAdapterMethodException with MandatoryValueNotSet when IsRequired. Any other list
		/// becomes a VariableValue rendered by ComposeVariableMdx.
		/// </summary>
		internal string ComposeMdx(IList<object> selectedValues)
		{
			if (selectedValues == null || !selectedValues.Any())
			{
				if (!this.IsRequired)
				{
					return null;
				}
				else
				{
					throw new DataAdapterMethodException(new DataAdapterUnknownExternalError(Properties.Resources.MandatoryValueNotSet));
				}
			}
			return VariableValue.FromObjects(this, selectedValues).ComposeVariableMdx(this);
		}

		private static void SerializeDataValueType(XmlWriter writer, String localName, DataValueType dataValueType)
		{
			// A null type is written as an empty attribute, which DeserializeDataValueType maps
			// back to null because it treats blank values as absent.
			writer.WriteAttributeString(localName, Equals(dataValueType, null) ? String.Empty : dataValueType.TypeName);
		}

		private static DataValueType DeserializeDataValueType(XmlElement element, String localName)
		{
			string dataTypeAttribute = element.GetAttribute(localName);
			if (!string.IsNullOrWhiteSpace(dataTypeAttribute))
			{
				return DataValueType.FromTypeName(dataTypeAttribute);
			}
			else
			{
				return null;
			}
		}

		private static void SerializeEnum<T>(XmlWriter writer, String localName, T enumValue) where T : struct
		{
			writer.WriteAttributeString(localName, enumValue.ToString());
		}

		/// <summary>
		/// On parse failure the XmlException names the enum, the bad text and the variable, e.g.
		/// SAPBW: Illegal SAP variable type "Foo" for "X".
		/// </summary>
		private static T DeserializeEnum<T>(XmlElement element, String localName, string uniqueIdentifier, string enumCaption) where T : struct
		{
			string enumString = element.GetAttribute(localName);
			T value;
			if (Enum.TryParse(enumString, out value))
			{
				return value;
			}

			throw new XmlException(string.Format(CultureInfo.InvariantCulture, "SAPBW: Illegal {0} \"{1}\" for \"{2}\"", enumCaption, enumString, uniqueIdentifier));
		}
	}
}
