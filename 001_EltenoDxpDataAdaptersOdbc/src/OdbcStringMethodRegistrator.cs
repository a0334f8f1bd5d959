/*
 * Registers the ODBC scalar string functions that a data source reports as supported, turning a
 * StringFunctions flag set into named methods with typed overloads in the adapter's text-function
 * section. The flags are fixed at construction. RegisterMethods opens one section with the ODBC
 * function-call formatter and hands it to RegisterStringFunctions, which tests the flags one by
 * one and adds a method only when its flag is set. Every method gets a description built from one
 * shared resource template with its name filled in.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	using DataTypes = Access.DataValueType;

	internal class OdbcStringMethodRegistrator : IOdbcMethodRegistrator
	{
		/// <summary>
		/// Supported-function flags; nothing is registered for a function whose bit is clear, so an
		/// empty flag set yields an empty section.
		/// </summary>
		private readonly StringFunctions stringFunctions;

		public OdbcStringMethodRegistrator(StringFunctions stringFunctions)
		{
			this.stringFunctions = stringFunctions;
		}

		/// <summary>
		/// Every method added here lands in the TextFunctions section under the Column category and
		/// is formatted by the ODBC function-call formatter, unless a method supplies its own
		/// formatter as POSITION does.
		/// </summary>
		public void RegisterMethods(OdbcDataAdapterMethodRegistrar registrar)
		{
			RegisterStringFunctions(stringFunctions,
				registrar.Section(DataAdapterMethodSections.TextFunctions, DataAdapterMethodCategory.Column, new FunctionCallFormatter.OdbcFunctionCallFormatter()));
		}

		/// <summary>
		/// Uses the invariant culture so the composed descriptions do not vary with the thread's
		/// current culture.
		/// </summary>
		private static string FormatInvariant(string format, params object[] args)
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>
		/// Methods are added in the order of the if-chain, so reordering the blocks changes the
		/// order they reach the section. In each Overload call the result type comes first and the
		/// argument types follow, as ASCII's Int from String and CHAR's String from Int show. Two
		/// separate flags drive the similar length names: CharacterLength registers CHAR_LENGTH and
		/// CharacterLength2 registers CHARACTER_LENGTH, and either can be set without the other.
		/// </summary>
		internal static void RegisterStringFunctions(StringFunctions functions, OdbcDataAdapterMethodRegistrar.FunctionSectionRegistrar section)
		{
			if (functions.HasFlag(StringFunctions.Ascii))
			{
				section
					.Method("ASCII", "ASCII", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "ASCII"))
					.Overload(DataTypes.Int, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.BitLength))
			{
				section
					.Method("BIT_LENGTH", "BIT_LENGTH", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "BIT_LENGTH"))
					.Overload(DataTypes.Int, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.Char))
			{
				section
					.Method("CHAR", "CHAR", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "CHAR"))
					.Overload(DataTypes.String, DataTypes.Int);
			}
			if (functions.HasFlag(StringFunctions.CharacterLength))
			{
				section
					.Method("CHAR_LENGTH", "CHAR_LENGTH", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "CHAR_LENGTH"))
					.Overload(DataTypes.Int, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.CharacterLength2))
			{
				section
					.Method("CHARACTER_LENGTH", "CHARACTER_LENGTH", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "CHARACTER_LENGTH"))
					.Overload(DataTypes.Int, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.Concat))
			{
				section
					.Method("CONCAT", "CONCAT", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "CONCAT"))
					.Overload(DataTypes.String, DataTypes.String, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.Difference))
			{
				section
					.Method("DIFFERENCE", "DIFFERENCE", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "DIFFERENCE"))
					.Overload(DataTypes.Int, DataTypes.String, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.Insert))
			{
				section
					.Method("INSERT", "INSERT", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "INSERT"))
					.Overload(DataTypes.String, DataTypes.String, DataTypes.Int, DataTypes.Int, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.LCase))
			{
				section
					.Method("LCASE", "LCASE", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "LCASE"))
					.Overload(DataTypes.String, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.Left))
			{
				section
					.Method("LEFT", "LEFT", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "LEFT"))
					.Overload(DataTypes.String, DataTypes.String, DataTypes.Int);
			}
			if (functions.HasFlag(StringFunctions.Length))
			{
				section
					.Method("LENGTH", "LENGTH", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "LENGTH"))
					.Overload(DataTypes.Int, DataTypes.String);
			}
			// LOCATE is a single method whose overloads depend on two flags, so the method is
			// created once when either flag is set and is not registered twice.
			if (functions.HasFlag(StringFunctions.Locate) || functions.HasFlag(StringFunctions.LocateIn))
			{
				OdbcDataAdapterMethodRegistrar.MethodOverloadRegistrar<IFunctionCallFormatter> locate = section
					.Method("LOCATE", "LOCATE", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "LOCATE"));
				// Locate adds the form with a trailing Int argument and LocateIn adds the
				// two-string form. With only LocateIn set, LOCATE has the single overload (String,
				// String) returning Int.
				if (functions.HasFlag(StringFunctions.Locate))
				{
					locate.Overload(DataTypes.Int, DataTypes.String, DataTypes.String, DataTypes.Int);
				}
				if (functions.HasFlag(StringFunctions.LocateIn))
				{
					locate.Overload(DataTypes.Int, DataTypes.String, DataTypes.String);
				}
			}
			if (functions.HasFlag(StringFunctions.LTrim))
			{
				section
					.Method("LTRIM", "LTRIM", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "LTRIM"))
					.Overload(DataTypes.String, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.OctetLength))
			{
				section
					.Method("OCTET_LENGTH", "OCTET_LENGTH", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "OCTET_LENGTH"))
					.Overload(DataTypes.Int, DataTypes.String);
			}
			// POSITION gets CustomInFormatter instead of the section's formatter because its two
			// operands are written joined by IN.
			if (functions.HasFlag(StringFunctions.Position))
			{
				section
					.Method("POSITION", "POSITION", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "POSITION"), new CustomInFormatter())
					.Overload(DataTypes.Int, DataTypes.String, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.Repeat))
			{
				section
					.Method("REPEAT", "REPEAT", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "REPEAT"))
					.Overload(DataTypes.String, DataTypes.String, DataTypes.Int);
			}
			if (functions.HasFlag(StringFunctions.Replace))
			{
				section
					.Method("REPLACE", "REPLACE", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "REPLACE"))
					.Overload(DataTypes.String, DataTypes.String, DataTypes.String, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.Right))
			{
				section
					.Method("RIGHT", "RIGHT", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "RIGHT"))
					.Overload(DataTypes.String, DataTypes.String, DataTypes.Int);
			}
			if (functions.HasFlag(StringFunctions.RTrim))
			{
				section
					.Method("RTRIM", "RTRIM", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "RTRIM"))
					.Overload(DataTypes.String, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.Soundex))
			{
				section
					.Method("SOUNDEX", "SOUNDEX", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "SOUNDEX"))
					.Overload(DataTypes.String, DataTypes.String);
			}
			if (functions.HasFlag(StringFunctions.Space))
			{
				section
					.Method("SPACE", "SPACE", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "SPACE"))
					.Overload(DataTypes.String, DataTypes.Int);
			}
			if (functions.HasFlag(StringFunctions.Substring))
			{
				section
					.Method("SUBSTRING", "SUBSTRING", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "SUBSTRING"))
					.Overload(DataTypes.String, DataTypes.String, DataTypes.Int, DataTypes.Int);
			}
			if (functions.HasFlag(StringFunctions.UCase))
			{
				section
					.Method("UCASE", "UCASE", FormatInvariant(Properties.Resources.OdbcSqlFunctionDescription, "UCASE"))
					.Overload(DataTypes.String, DataTypes.String);
			}
		}

		/// <summary>
		/// Overrides only argument formatting; the rest of the call comes from the base ODBC
		/// formatter.
		/// </summary>
		internal class CustomInFormatter : FunctionCallFormatter.OdbcFunctionCallFormatter
		{
			protected override void FormatArguments(IList<Access.Query.SqlExpression> valueParameters, IQueryFormatAppender appender)
			{
				// Reads just the first two arguments, matching POSITION's two-string overload. For
				// arguments a and b the output is a IN b, and any further arguments would not be
				// written.
				appender.Append(valueParameters[0]);
				appender.Append(" IN ");
				appender.Append(valueParameters[1]);
			}
		}
	}
}
