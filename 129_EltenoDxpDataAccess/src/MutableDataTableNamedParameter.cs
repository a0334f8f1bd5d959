/*
 * Mutable description of a named table parameter: name, value type, external type info, flags and
 * attribute dictionaries, converted into a DataTableNamedParameter by AsImmutable.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access
{
    [DataAccessApi]
    public sealed class MutableDataTableNamedParameter
    {
        public MutableDataTableNamedParameter(
            string name,
            DataValueType valueType,
            ExternalTypeInfo extType)
        {
            Name = name;
            ValueType = valueType;
            ExternalType = extType;
            // Defaults are required, no default value, single value because AllowsMultipleValues
            // stays false, empty attribute dictionaries and an empty relation path.
            IsRequired = true;
            HasDefault = false;
            Attributes = new Dictionary<string, string>();
            UserDefinedAttributes = new Dictionary<string, string>();
            RelationPath = Array.Empty<string>();
        }

        public string Name { get; set; }
        public DataValueType ValueType { get; set; }
        public ExternalTypeInfo ExternalType { get; set; }
        public bool AllowsMultipleValues { get; set; }
        public bool IsRequired { get; set; }
        public bool HasDefault { get; set; }
        /// <summary>
        /// Private setters: both dictionaries are created once and filled in place by callers.
        /// </summary>
        public IDictionary<string, string> Attributes { get; private set; }
        public IDictionary<string, string> UserDefinedAttributes { get; private set; }
        internal IReadOnlyList<string> RelationPath { get; set; }

        /// <summary>
        /// Reads the property values at call time, so every setting must be made before converting.
        /// </summary>
        public DataTableNamedParameter AsImmutable()
        {
            return new DataTableNamedParameter(Name, ValueType, ExternalType, AllowsMultipleValues, IsRequired, HasDefault, Attributes, UserDefinedAttributes);
        }
    }
}
