using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Odbc.Info;
using Elteno.Dxp.Data.Access.Adapters;
using Resources = Elteno.Dxp.Data.Adapters.Odbc.Properties.Resources;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	/// <summary>
	/// A class that can register sql92 based value functions supported by the database.
	/// </summary>
	internal class Sql92ValueFunctionsRegistrator : IOdbcMethodRegistrator
	{
		private readonly Sql92ValueExpressions valueExpressions;

		/// <summary>
		/// Initializes a new instance of the <see cref="Sql92ValueFunctionsRegistrator"/> class.
		/// </summary>
		/// <param name="valueExpressions">The flags of value expression functions supported.</param>
		public Sql92ValueFunctionsRegistrator(Sql92ValueExpressions valueExpressions)
		{
			this.valueExpressions = valueExpressions;
		}

		/// <summary>
		/// Registers methods onto the specified registrar.
		/// </summary>
		/// <param name="registrar">A registrar to register methods onto.</param>
		public void RegisterMethods(OdbcDataAdapterMethodRegistrar registrar)
		{
			// Value expressions go into the conversion functions section, using SQL-92 call
			// syntax.
			RegisterMethods(valueExpressions, registrar.Section(
                DataAdapterMethodSections.ConversionFunctions, 
                DataAdapterMethodCategory.Column,
                FunctionCallFormatter.Sql92));
		}

		private static string FormatInvariant(string format, params object[] args)
		{
			return string.Format(System.Globalization.CultureInfo.InvariantCulture, format, args);
		}

		private static void RegisterMethods(Sql92ValueExpressions functions, OdbcDataAdapterMethodRegistrar.FunctionSectionRegistrar sectionRegistrar)
		{
			// Registration depends on the flags the database reports, so a missing flag leaves the
			// function out entirely.
			if (functions.HasFlag(Sql92ValueExpressions.Coalesce))
			{
				var registrator = sectionRegistrar.Method("COALESCE", "COALESCE", FormatInvariant(Resources.OdbcSqlFunctionDescription, "COALESCE"));
				// One overload is added per data type, with both arguments and the result sharing
				// that type; mixed-type calls are not registered.
				foreach (DataValueType dataType in DataValueType.AllTypes)
				{
					registrator.Overload(dataType, dataType, dataType);
				
				}
			}

			if (functions.HasFlag(Sql92ValueExpressions.Nullif))
			{
				// NULLIF gets the same per-type overloads as COALESCE: two arguments of one type
				// returning that type.
				var registrator = sectionRegistrar.Method("NULLIF", "NULLIF", FormatInvariant(Resources.OdbcSqlFunctionDescription, "NULLIF"));
				foreach (DataValueType dataType in DataValueType.AllTypes)
				{
					registrator.Overload(dataType, dataType, dataType);
				}
			}
		}
	}
}
