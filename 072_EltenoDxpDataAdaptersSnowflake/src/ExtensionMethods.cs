/*
 * Registers one function's overloads that take a fixed first argument followed by one to ten
 * arguments of a repeated type. It returns the same registrar so further registrations can be
 * chained.
 */
using System.Linq;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Odbc;

namespace Elteno.Dxp.Data.Adapters.Snowflake
{
    internal static class ExtensionMethods
    {
        public static OdbcDataAdapterMethodRegistrar.MethodOverloadRegistrar<IFunctionCallFormatter>
        VariableNumberOfArgumentsOverload(this OdbcDataAdapterMethodRegistrar.MethodOverloadRegistrar<IFunctionCallFormatter> registrar, DataValueType returnValue, DataValueType firstParameterType,
            DataValueType repeatedParameterType)
        {
            int amountOfParams = 10;
            for (int i = 1; i <= amountOfParams; ++i)
            {
                // With i = 2 the signature is (first, repeated, repeated); overloads with eleven
                // or more repeated arguments are not registered here.
                var types = new[] { firstParameterType }.Concat(Enumerable.Repeat(repeatedParameterType, i)).ToArray();
                registrar.Overload(returnValue, types);
            }

            return registrar;
        }
    }
}
