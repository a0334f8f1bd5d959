using System;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Odbc.Properties;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// A class that can register sql92 based string functions supported by the database.
    /// </summary>
	internal class Sql92StringFunctionRegistrator : IOdbcMethodRegistrator
	{
		private readonly Sql92StringFunctions functions;

		/// <summary>
		/// Initializes a new instance of the <see cref="Sql92StringFunctionRegistrator"/> class.
		/// </summary>
		/// <param name="functions">The flags of functions supported.</param>
		public Sql92StringFunctionRegistrator(Sql92StringFunctions functions)
		{
			this.functions = functions;
		}
		
		/// <summary>
		/// Registers methods onto the specified registrar.
		/// </summary>
		/// <param name="registrar">A registrar to register methods onto.</param>
		public void RegisterMethods(OdbcDataAdapterMethodRegistrar registrar)
		{
			// Text functions go into the standard category and are called with the SQL-92 function
			// call syntax.
			RegisterMethods(functions, registrar.Section(
                DataAdapterMethodSections.TextFunctions, 
                DataAdapterMethodCategory.Column,
                FunctionCallFormatter.Sql92));	
		}

		private static void RegisterMethods(Sql92StringFunctions functions, OdbcDataAdapterMethodRegistrar.FunctionSectionRegistrar sectionRegistrar)
		{
			// Each function is registered only when the database reports its flag, so unsupported
			// functions are never offered; with no flags set, nothing is registered.
			if (functions.HasFlag(Sql92StringFunctions.Lower))
			{
				// Registered name and SQL name are both "LOWER"; the overload maps one string
				// argument to a string result.
				sectionRegistrar.Method("LOWER", "LOWER", FormatInvariant(Resources.OdbcSqlFunctionDescription, "LOWER"))
					.Overload(DataValueType.String, DataValueType.String);
			}

			if (functions.HasFlag(Sql92StringFunctions.Upper))
			{
				sectionRegistrar.Method("UPPER", "UPPER", FormatInvariant(Resources.OdbcSqlFunctionDescription, "UPPER"))
					.Overload(DataValueType.String, DataValueType.String);	
			}
		}

		/// <summary>
		/// Invariant culture keeps the description text independent of the current thread's
		/// culture.
		/// </summary>
		private static string FormatInvariant(string format, params object[] args)
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
		}
	}
}
