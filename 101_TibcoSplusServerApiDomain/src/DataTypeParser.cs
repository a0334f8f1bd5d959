/*
 * Turns strings into typed values according to their DataType. A static table maps each data type
 * to a Parser delegate. Integer, numeric and single share one numeric parser that returns a
 * double, logical uses a boolean parser, and every other type returns the string unchanged.
 * Callers reach the table through the Table instance's indexer. When parsing fails, the parsers
 * log the error and return a fallback value instead of throwing.
 */
using Common.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Tibco.SplusServer.Api.Domain
{
	/// <summary>
	/// The purpose of this class is to parse Strings into objects.
	/// </summary>
	public sealed class DataTypeParser
	{

		private static readonly ILog log = LogManager.GetLogger(typeof(DataTypeParser));
	        
		internal delegate object Parser(string stringValue);

		private static readonly Dictionary<DataType, Parser> dataTypeParserTable = new Dictionary<DataType, Parser>()
			{
				{DataType.character, stringValue => stringValue },
				{DataType.integer, ParseNumericValue},
				{DataType.numeric, ParseNumericValue},
				{DataType.single, ParseNumericValue},
				{DataType.logical, ParseBooleanValue},
				{DataType.complex, stringValue => stringValue},
				{DataType.factor, stringValue => stringValue },
				{DataType.timeDate, stringValue => stringValue },
				{DataType.ordered, stringValue => stringValue },
				{DataType.CLASS, stringValue => stringValue },
				{DataType.list_or_NULL, stringValue => stringValue }
			};

		public static readonly DataTypeParser Table = new DataTypeParser();

		/// <summary>
		/// "NA" gives null, and text that Boolean.Parse rejects (such as "yes") is logged and also
		/// gives null, so a null result can mean missing or malformed input. A null string raises
		/// ArgumentNullException, which this catch does not handle.
		/// </summary>
		private static object ParseBooleanValue(string stringValue)
		{
			try
			{
				if (stringValue == "NA")
				{
					return null;
				}
				return Boolean.Parse(stringValue);
			}
			catch (FormatException e)
			{
				log.Error("Failed to parse boolean value from string " + stringValue, e);
				return null;
			}
		}

		/// <summary>
		/// Integer values also come here, so "3" becomes the double 3.0 and not an int. "NaN" and
		/// "NA" both give NaN, as does any text that fails to parse. Parsing uses the invariant
		/// culture, so the decimal separator is a period whatever the machine's locale.
		/// </summary>
		private static object ParseNumericValue(string stringValue)
		{
			try
			{
				if (stringValue == "NaN")
				{
					return Double.NaN;
				}
				if (stringValue == "NA")
				{
					return Double.NaN;
				}
				if (stringValue == "Inf")
				{
					return Double.PositiveInfinity;
				}
				if (stringValue == "-Inf")
				{
					return Double.NegativeInfinity;
				}
				return Double.Parse(stringValue, CultureInfo.InvariantCulture);
			}
			catch (FormatException e)
			{
				log.Error("Failed to parse numeric value from string " + stringValue, e);
				return Double.NaN;
			}
		}

		/// <summary>
		/// A DataType that has no table entry makes the dictionary lookup throw
		/// KeyNotFoundException.
		/// </summary>
		internal Parser this[DataType dataType]
		{
			get { return dataTypeParserTable[dataType]; }
		}
	}
}
