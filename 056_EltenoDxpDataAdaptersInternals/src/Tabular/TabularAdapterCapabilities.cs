/*
 * Base for tabular adapter capabilities. Subclasses supply their adapter type mappings, which are
 * converted into the data type mapping the base class reports. Iterative schema loading is always
 * reported as supported.
 */
using System.Collections.Generic;

using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Query;

namespace Elteno.Dxp.Data.Adapters.Internals.Tabular
{
    internal abstract class TabularAdapterCapabilities : DataAdapterCapabilities
    {
        protected TabularAdapterCapabilities(DataAdapterMethodRegistry methodRegistry)
            : base(methodRegistry)
        {
        }

        public static IReadOnlyList<string> LoadReservedWords<T>()
        {
            // Reads ReservedWords.txt through the embedded resource reader, with T as the type
            // argument, and returns it as a list of lines.
            return EmbeddedResourceReader.ReadLines<T>("ReservedWords.txt");
        }

        protected abstract TypeMapping.TypeMappings GetAdapterTypeMappingsCore();

        protected override DataTypeMapping GetDataTypeMappingCore()
        {
            return GetAdapterTypeMappingsCore().ToDataTypeMapping();
        }

        protected override bool? GetSupportsIterativeSchemaLoadingCore()
        {
            return true;
        }
    }
}
