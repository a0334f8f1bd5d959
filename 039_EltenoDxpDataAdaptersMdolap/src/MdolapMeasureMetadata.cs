/*
 * Builds the metadata for one measure, either from plain values or from an XML Measure element,
 * and registers it in a MetadataContainer. The measure type comes from the MeasureType attribute,
 * or else from whether an EXPRESSION property exists. Visibility comes from the Visible attribute,
 * or else from MEASURE_IS_VISIBLE, which defaults to true. Unparseable values are logged and
 * thrown as XmlException before any instance exists.
 */
#region Imports

using System;
using System.Globalization;
using System.Xml;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Xml;
using log4net;

#endregion

namespace Elteno.Dxp.Data.Adapters.Mdolap {
	internal class MdolapMeasureMetadata : MeasureDefinition {
		private static readonly ILog Logger = LogManager.GetLogger(typeof (MdolapMeasureMetadata));

		/// <summary>
		/// Unlike a null caption, a null description is kept as null. DataType starts as String.
		/// </summary>
		public MdolapMeasureMetadata(string uniqueName, string caption, string description, MeasureType measureType, bool visible) : base(uniqueName, caption ?? String.Empty, DataValueType.String, measureType) {
			Description = description;
			IsVisible = visible;
			ExtendedProperties = new PropertyContainer();
		}

		/// <summary>
		/// Both helpers run in the initializer, so a bad MeasureType or Visible value throws before
		/// the object is built.
		/// </summary>
		protected MdolapMeasureMetadata(XmlElement element) : this(element.GetAttribute("UniqueIdentifier"),
		                                                           element.GetAttribute("Caption"),
		                                                           element.GetAttribute("Description"),
		                                                           GetMeasureType(element),
		                                                           GetIsVisible(element)) {
			// Replaces the String data type set by the chained constructor.
			DataType = MetadataXml.GetDataType(element);
			ExtendedProperties = new PropertyContainer(element);
		}

		public string Description { get; set; }
		public bool IsVisible { get; private set; }
		public PropertyContainer ExtendedProperties { get; set; }

		public static MdolapMeasureMetadata Create(XmlElement element, MetadataContainer metadata) {
			MdolapMeasureMetadata measure = new MdolapMeasureMetadata(element);
			metadata.AddMeasure(measure);
			return measure;
		}

		/// <summary>
		/// Without a MeasureType attribute, a non-blank EXPRESSION property makes the measure
		/// calculated, and anything else makes it Regular.
		/// </summary>
		protected static MeasureType GetMeasureType(XmlElement element) {
			string measureTypeValue = element.GetAttribute( "MeasureType" );
			if (string.IsNullOrWhiteSpace(measureTypeValue)) {
				var propertyContainer = new PropertyContainer(element);
				if (!string.IsNullOrWhiteSpace(propertyContainer.GetStringValue("EXPRESSION", null))) {
					return MeasureType.CalculatedMeasure;
				}

				return MeasureType.Regular;
			}

			MeasureType measureType;

			// A name that does not parse, such as a misspelled type, falls through to the
			// exception.
			if (Enum.TryParse(measureTypeValue, out measureType))
				return measureType;

			string uniqueIdentification = element.GetAttribute("UniqueIdentifier");
			string message = string.Format(CultureInfo.InvariantCulture, "Illegal measure type \"{0}\" for measure \"{1}\"", measureTypeValue, uniqueIdentification);

			if (Logger.IsErrorEnabled)
				Logger.Error(message);

			throw new XmlException(message);
		}

		/// <summary>
		/// For example, "True" gives true, a blank value gives MEASURE_IS_VISIBLE or true, and "1"
		/// throws.
		/// </summary>
		protected static bool GetIsVisible(XmlElement element) {
			string visibleValue = element.GetAttribute("Visible");
			if (string.IsNullOrWhiteSpace(visibleValue)) {
				var propertyContainer = new PropertyContainer(element);
				return propertyContainer.GetBooleanValue("MEASURE_IS_VISIBLE", true);
			}

			bool visibility;
			if (bool.TryParse(visibleValue, out visibility)) {
				return visibility;
			}

			string uniqueIdentification = element.GetAttribute("UniqueIdentifier");
			string message = string.Format(CultureInfo.InvariantCulture,
			                               "Illegal visibility \"{0}\" for measure \"{1}\"", visibleValue, uniqueIdentification);

			if (Logger.IsErrorEnabled)
				Logger.Error(message);

			throw new XmlException(message);
		}
	}
}
