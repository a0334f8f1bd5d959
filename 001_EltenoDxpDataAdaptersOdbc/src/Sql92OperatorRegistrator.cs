using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// A class that can handle method registration for functions that resemble the Sql92 style of functions. 
    /// </summary>
    internal class Sql92OperatorRegistrator : IMethodRegistrator
    {
        /// <summary>
        /// Registers methods onto the specified registrar.
        /// </summary>
        /// <param name="registrar">A registrar to register methods onto.</param>
        public void RegisterMethods(DataAdapterMethodRegistrar registrar)
        {
			// Only numeric types get arithmetic operators here; text and other types are not
			// registered for them.
			registrar.Section(DataAdapterMethodSections.Operators, DataAdapterMethodCategory.Column)
				.ArithmeticOperators(DataValueType.NumericTypes);
		}
    }
}
