/*
 * Closed set of three HANA connection-data kinds held as static singletons, each pairing an enum
 * id with a fixed type name and a display name. The constructor is private, so no other instances
 * can exist and callers reach them through the fields, AllTypes or the two lookups. FromTypeName
 * maps stored names and FromDisplayName maps shown text back to the same instances, and both throw
 * ArgumentException on anything else. Equality compares only the enum id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Elteno.Dxp.Data.Adapters.Internals.Common;

namespace Elteno.Dxp.Data.Adapters.Hana
{
    [ImmutableObject(true)]
    internal sealed class HanaTypeOfConnectionData
    {
        internal enum HanaTypeOfConnectionDataTypeId
        {
            RelationalData,
            InformationViews,
            Legacy0
        }

        public static readonly HanaTypeOfConnectionData RelationalData = new HanaTypeOfConnectionData(HanaTypeOfConnectionDataTypeId.RelationalData, "RelationalData", Properties.Resources.RelationalData);
        public static readonly HanaTypeOfConnectionData InformationViews = new HanaTypeOfConnectionData(HanaTypeOfConnectionDataTypeId.InformationViews, "InformationViews", Properties.Resources.InformationViews);
        /// <summary>
        /// Unlike the other two, the legacy display text is a fixed string rather than a resource,
        /// and FromDisplayName compares against the same literal.
        /// </summary>
        public static readonly HanaTypeOfConnectionData Legacy0 = new HanaTypeOfConnectionData(HanaTypeOfConnectionDataTypeId.Legacy0, "Legacy0", "Legacy (version 0)");
        
        private readonly HanaTypeOfConnectionDataTypeId typeId;
        private readonly string typeName;
        private readonly string displayName;

        /// <summary>
        /// Yields the three singletons in declaration order each time it is enumerated.
        /// </summary>
        internal static IEnumerable<HanaTypeOfConnectionData> AllTypes
        {
            get
            {
                yield return RelationalData;
                yield return InformationViews;
                yield return Legacy0;
            }
        }

        internal HanaTypeOfConnectionDataTypeId TypeId => typeId;
        internal string TypeName => typeName;
        
        internal string DisplayName => displayName;

        private HanaTypeOfConnectionData(HanaTypeOfConnectionDataTypeId typeId, string typeName, string displayName)
        {
            this.typeId = typeId;
            this.typeName = typeName;
            this.displayName = displayName;
        }

        public static HanaTypeOfConnectionData FromTypeName(string typeName)
        {
            // Matching is exact and case-sensitive; a null name falls to the default branch and
            // throws.
            switch (typeName)
            {
                case "RelationalData":
                    return RelationalData;
                case "InformationViews":
                    return InformationViews;
                case "Legacy0":
                    return Legacy0;
                default:
                    throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Unknown type name {0}", typeName));
            }
        }

        public static HanaTypeOfConnectionData FromDisplayName(string displayName)
        {
            // InformationViews is tested first, so if both resource strings held the same text,
            // that text would map to InformationViews. A null argument matches none of the checks
            // and throws.
            if (Properties.Resources.InformationViews.Equals(displayName, StringComparison.Ordinal))
            {
                return InformationViews;
            }

            if (Properties.Resources.RelationalData.Equals(displayName, StringComparison.Ordinal))
            {
                return RelationalData;
            }

            if (displayName == "Legacy (version 0)")
            {
                return Legacy0;
            }

            throw new ArgumentException(String.Format(CultureInfo.InvariantCulture, "Unknown display name {0}", displayName));
        }

        public override bool Equals(object obj)
        {
            var other = obj as HanaTypeOfConnectionData;
            return other != null && TypeId == other.TypeId;
        }

        public override int GetHashCode()
        {
            // Each id has one fixed type name, so equal objects always produce equal hashes.
            return 37 * TypeId.GetHashCode() + Strings.GetHashCodeOrdinal(TypeName);
        }

        public override string ToString()
        {
            return DisplayName;
        }
    }
}
