/*
 * Immutable pair of performance flags, both false by default, written as a PerformanceSettings XML
 * element. Binary serialization reuses that XML: GetObjectData stores the XML text under the "XML"
 * key, and the private serialization constructor parses it back. It does so with the same
 * PopulateFromXml the element constructor uses, so both paths read the attributes identically.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
	[Serializable]
	[ImmutableObject(true)]
	internal sealed class PerformanceSettings : XmlSerializableObject, ISerializable
	{
		/// <summary>
		/// Element name written by WriteToXmlCore and required when reading back serialized XML.
		/// </summary>
		public const string XmlLocalName = "PerformanceSettings";
		
		private readonly bool isFilteredByOthersEnabled;
		private readonly bool manuallyAddTablePlotColumns;

		public PerformanceSettings()
		{
			this.isFilteredByOthersEnabled = false;
			this.manuallyAddTablePlotColumns = false;
		}

		public PerformanceSettings(bool isFilteredByOthersEnabled, bool manuallyAddTablePlotColumns)
		{
			this.isFilteredByOthersEnabled = isFilteredByOthersEnabled;
			this.manuallyAddTablePlotColumns = manuallyAddTablePlotColumns;
		}

		public PerformanceSettings(XmlElement element)
		{
			// Readonly fields can only be assigned in a constructor, so they are handed to the
			// shared reader as out arguments.
			PopulateFromXml(element, out this.isFilteredByOthersEnabled, out this.manuallyAddTablePlotColumns);
		}

		/// <summary>
		/// Rebuilds from the XML string stored by GetObjectData, selecting the element named
		/// XmlLocalName inside it.
		/// </summary>
		private PerformanceSettings(SerializationInfo info, StreamingContext context)
		{
			PopulateFromXml(ReadXmlFromString(info.GetString("XML")).SelectRequiredElement(XmlLocalName), out this.isFilteredByOthersEnabled, out this.manuallyAddTablePlotColumns);
		}

		public bool IsFilteredByOthersEnabled
		{
			get { return this.isFilteredByOthersEnabled; }
		}

		public bool ManuallyAddTablePlotColumns
		{
			get { return this.manuallyAddTablePlotColumns; }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("XML", WriteToXmlString());
		}

		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement(XmlLocalName);
			// The false given as the default here matches the fallback used in PopulateFromXml, so
			// write and read agree on what an unset flag means.
			writer.WriteAttributeIfNotDefault("FilteredByOthersEnabled", IsFilteredByOthersEnabled, false);
			writer.WriteAttributeIfNotDefault("ManuallyAddTablePlotColumns", ManuallyAddTablePlotColumns, false);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Attribute names must match those written in WriteToXmlCore; a missing attribute falls
		/// back to false.
		/// </summary>
		private static void PopulateFromXml(XmlElement element, out bool isFilteredByOthersEnabled, out bool manuallyAddTablePlotColumns)
		{
			isFilteredByOthersEnabled = element.ReadAttribute("FilteredByOthersEnabled", false);
			manuallyAddTablePlotColumns = element.ReadAttribute("ManuallyAddTablePlotColumns", false);
		}
	}
}
