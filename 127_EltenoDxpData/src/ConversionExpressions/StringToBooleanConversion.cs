/*
 * Converts strings to booleans by building a CASE expression. Strings in one list map to TRUE,
 * strings in the other map to FALSE, and everything else becomes a typed null. The two lists are
 * held as immutable string lists. UI settings carry them as semicolon-joined strings built by
 * Combine, and AssignSettings turns them back into lists with Split. Case-insensitive matching
 * upper-cases both the column value and every listed string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Data.ConversionExpressions
{
	[Serializable]
	[PersistenceVersion(21, 0)]
    [PersistenceCompatibilityTypeAdded(21, 0)]
	internal sealed class StringToBooleanConversion : ChangeDataTypeConversion
	{
		private readonly bool ignoreCase;
		private readonly ImmutableList<string> trueValues;
		private readonly ImmutableList<string> falseValues;

		public StringToBooleanConversion(IEnumerable<string> trueValues, IEnumerable<string> falseValues, bool ignoreCase)
			: base(DataType.Boolean)
		{
			this.ignoreCase = ignoreCase;
			this.trueValues = new ImmutableList<string>(trueValues);
			this.falseValues = new ImmutableList<string>(falseValues);
		}

		private StringToBooleanConversion(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.trueValues = info.GetValue<ImmutableList<string>>("TrueValues");
			this.falseValues = info.GetValue<ImmutableList<string>>("FalseValues");
			this.ignoreCase = info.GetBoolean("IgnoreCase");
		}


		public override string ConversionIdentifier
		{
			get
			{
				return "StringToBoolean";
			}
		}

		public override string GetExpression(DataType inputType)
		{
			// Each flag is true when its list is empty, so a WHEN branch below is emitted only for
			// a non-empty list.
			bool hasTrueValues = trueValues.Count == 0;
			bool hasFalseValues = falseValues.Count == 0;
			if (hasTrueValues && hasFalseValues)
			{
				// With both lists empty no value can match, so the whole expression is a null cast
				// to the result type.
				return "cast (null as " + ResultType.Name + ")";
			}
			var builder = new StringBuilder();
			builder.Append("CASE ");
			if (!hasTrueValues)
			{
				if (this.ignoreCase)
				{
					// Upper([Value]) pairs with the ToUpperInvariant call on each listed string,
					// so with ignoreCase set a value "Yes" matches a listed "yes".
					builder.Append(" WHEN Upper([Value]) IN (");
				}
				else
				{
					builder.Append(" WHEN [Value] IN (");
				}

				string delim = string.Empty;
				// Writes the list as comma-separated string constants; delim starts empty so no
				// comma precedes the first entry.
				foreach (string str in this.trueValues)
				{
					builder.Append(delim);
					delim = ", ";
					FormatConstantVisitor visitor =
						new FormatConstantVisitor(this.ignoreCase ? str.ToUpperInvariant() : str);
					builder.Append(DataType.String.Accept<string>(visitor));
				}
				builder.Append(") THEN TRUE ");
			}
			// A string listed in both lists reaches the TRUE branch first, since CASE takes the
			// first WHEN that matches.
			if (!hasFalseValues)
			{
				if (this.ignoreCase)
				{
					builder.Append(" WHEN Upper([Value]) IN (");
				}
				else
				{
					builder.Append(" WHEN [Value] IN (");
				}

				string delim = string.Empty;
				foreach (string str in this.falseValues)
				{
					builder.Append(delim);
					delim = ", ";
					FormatConstantVisitor visitor =
						new FormatConstantVisitor(this.ignoreCase ? str.ToUpperInvariant() : str);
					builder.Append(DataType.String.Accept<string>(visitor));
				}
				builder.Append(") THEN FALSE ");
			}
			// Example: trueValues {"yes"} and falseValues {"no"} without ignoreCase give one WHEN
			// per list followed by this ELSE, so "maybe" becomes a null boolean.
			builder.Append(" ELSE cast (null as " + ResultType.Name + ") END ");
			return builder.ToString();
		}

		public override JsonBundle GetUiData(DataColumn column)
		{
			return null;
		}

		public override JsonBundle GetSettings(DataColumn column)
		{
			JsonBundle settings = base.GetSettings(column);
			// hasSettings is true here, unlike the plain cast and method conversions.
			settings["hasSettings"] = true;
			settings["ignoreCase"] = this.ignoreCase;
			settings["trueValues"] = Combine(this.trueValues);
			settings["falseValues"] = Combine(this.falseValues);
			return settings;
		}

		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("TrueValues", this.trueValues);
			info.AddValue("FalseValues", this.falseValues);
			info.AddValue("IgnoreCase", this.ignoreCase);
		}

		public override ConversionExpression AssignSettings(JsonBundle settings)
		{
			// A missing ignoreCase defaults to false. Both list strings are read with a null
			// default and passed straight to Split.
			return new StringToBooleanConversion(
				Split(settings.GetString("trueValues", null)),
				Split(settings.GetString("falseValues", null)),
				settings.GetBool("ignoreCase", false));
		}

		protected override void AddHistoryDetails(DataHistoryBuilder builder)
		{
			builder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_StringsConvertedToTrue, trueValues);
			builder.AddDetail(Elteno.Dxp.Data.Properties.Resources.DataTableHistory_StringsConvertedToFalse, falseValues);
		}

		private static ImmutableList<string> Split(string value)
		{
			var immutableList = new ImmutableListBuilder<string>();
			// StringSplitOptions.None keeps empty entries: "a;;b" gives three items with an empty
			// middle one, and an empty string gives one empty item.
			foreach (var s in value.Split(new[] { ";" }, StringSplitOptions.None))
			{
				immutableList.Add(s);
			}
			return immutableList.Build();
		}

		private static string Combine(ImmutableList<string> immutableList)
		{
			// Acts as the inverse of Split by joining entries with ";", so ["a", "b"] becomes
			// "a;b" and an empty list becomes an empty string.
			string delim = string.Empty;
			var builder = new StringBuilder();
			foreach (string s in immutableList)
			{
				builder.Append(delim);
				delim = ";";
				builder.Append(s);
			}
			return builder.ToString();
		}
	}
}
