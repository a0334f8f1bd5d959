/*
 * Abstract base for variable definitions. It passes the name, caption and data type to MdxEntity.
 * It keeps the ordinal, variable kind, selection and entry modes, and the dimension and hierarchy
 * names as read-only values.
 */
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.SapBw.Mdx.Environment
{
    internal abstract class VariableDefinition : MdxEntity
    {
        /// <summary>
        /// Arguments are stored as given with no checks, so null names or undefined enum values
        /// pass through unchanged.
        /// </summary>
        protected VariableDefinition(string uniqueName, string caption, int ordinal, DataValueType dataType, VariableType variableType,
            VariableSelectionType selectionType, VariableEntryType entryType, string dimensionUniqueName, string hierarchyUniqueName)
            : base(uniqueName, caption, dataType)
        {
            Ordinal = ordinal;
            VariableType = variableType;
            VariableSelectionType = selectionType;
            VariableEntryType = entryType;
            DimensionUniqueIdentifier = dimensionUniqueName;
            HierarchyUniqueIdentifier = hierarchyUniqueName;
        }

        public int Ordinal { get; private set; }

        public VariableType VariableType { get; private set; }

        public VariableSelectionType VariableSelectionType { get; private set; }

        public VariableEntryType VariableEntryType { get; private set; }

        public string DimensionUniqueIdentifier { get; private set; }

        public string HierarchyUniqueIdentifier { get; private set; }
    }
}
