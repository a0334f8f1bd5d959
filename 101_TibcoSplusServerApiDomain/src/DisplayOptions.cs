/*
 * Carries the decimal and scientific number format patterns, which are serialized as XML
 * attributes.
 */
using System;
using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
	public class DisplayOptions
	{
		public static readonly String DEFAULT_DECIMAL_PATTERN = "#,##0.00";
		public static readonly String DEFAULT_SCIENTIFIC_PATTERN = "0.00E0";

		/// <summary>
		/// Both fields start at the default patterns, so the parameterless constructor and XML
		/// deserialization keep the defaults for any attribute that is absent.
		/// </summary>
		private String decimalPattern = DEFAULT_DECIMAL_PATTERN;
		private String scientificPattern = DEFAULT_SCIENTIFIC_PATTERN;

		public DisplayOptions()
		{
		}

		/// <summary>
		/// Both arguments are stored as given, so passing null replaces the default pattern with
		/// null.
		/// </summary>
		public DisplayOptions(String aDecimalPattern, String aScientificPattern)
		{
			DecimalPattern = aDecimalPattern;
			ScientificPattern = aScientificPattern;
		}

		[XmlAttribute("decimalPattern")]
		public string DecimalPattern
		{
			get
			{
				return decimalPattern;
			}
			set
			{
				decimalPattern = value;
			}
		}


		[XmlAttribute("scientificPattern")]
		public string ScientificPattern
		{
			get
			{
				return scientificPattern;
			}
			set
			{
				scientificPattern = value;
			}
		}

	}
}
