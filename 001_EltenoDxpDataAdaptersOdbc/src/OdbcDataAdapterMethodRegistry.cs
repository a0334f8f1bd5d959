/*
 * Serves as the single scalar and set-function formatter for the ODBC adapter, delegating each
 * TryFormat call to the map built by the registrar. It also holds the built
 * DataAdapterMethodRegistry, and RegisterMethods copies every method in it into another registrar.
 */
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal class OdbcDataAdapterMethodRegistry
        : IFunctionCallFormatter, ISetFunctionCallFormatter, IMethodRegistrator
    {
        private readonly IFunctionCallFormatter functionFormatter;
        private readonly ISetFunctionCallFormatter setFunctionFormatter;

        public OdbcDataAdapterMethodRegistry(DataAdapterMethodRegistry registry, IFunctionCallFormatter functionFormatter,
                                             ISetFunctionCallFormatter setFunctionFormatter)
        {
            this.Registry = registry;
            this.functionFormatter = functionFormatter;
            this.setFunctionFormatter = setFunctionFormatter;
        }

        public DataAdapterMethodRegistry Registry { get; }

        /// <summary>
        /// The result, and any text appended, come entirely from the scalar map given at
        /// construction.
        /// </summary>
        public bool TryFormat(SqlFunctionCall value, IQueryFormatAppender appender)
        {
            return this.functionFormatter.TryFormat(value, appender);
        }

        public bool TryFormat(SqlSetFunctionCall value, IQueryFormatAppender appender)
        {
            return this.setFunctionFormatter.TryFormat(value, appender);
        }

        /// <summary>
        /// Copies each method with its section, category, name, display name, description and
        /// distinct flag, plus one overload built from its result type and argument types. Section
        /// is called again for every method.
        /// </summary>
        public void RegisterMethods(DataAdapterMethodRegistrar registrar)
        {
            foreach (var method in this.Registry.GetMethods())
            {
                registrar.Section(method.Section, method.Category)
                         .Method(method.Name, method.DisplayName, method.Description, method.SupportsDistinct)
                         .Overload(method.ResultType, method.ArgumentTypes.ToArray());
            }
        }
    }
}
