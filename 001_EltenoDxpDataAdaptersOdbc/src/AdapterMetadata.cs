using System;
using System.Xml.Serialization;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Immutable description of one ODBC connector: its type id, the licensed function that gates
    /// it, its display name and the driver it targets. Instances come only from Builder.
    /// </summary>
    internal class AdapterMetadata
    {
        private AdapterMetadata(string adapterName, DataAdapterTypeIdentifier id, LicensedFunction licensedFunction, string driverName)
        {
            Id = id;
            LicensedFunction = licensedFunction;
            DriverName = driverName;
            AdapterName = adapterName;
        }

        public DataAdapterTypeIdentifier Id { get; }

        public LicensedFunction LicensedFunction { get; }
        
        public string AdapterName { get; }
        
        public string DriverName { get; }

        /// <summary>
        /// XML-deserializable form of AdapterMetadata (root element "Connector"); setters exist so
        /// the serializer can fill the string properties before Build converts them.
        /// </summary>
        [Serializable]
        [XmlRoot("Connector")]
        internal class Builder
        {
            /// <summary>
            /// Derives from Connectors only to reach the protected CreateLicensedFunction factory;
            /// it is never used as a Connectors instance.
            /// </summary>
            private sealed class LicenseBuilder : Connectors
            {
                public LicenseBuilder()
                {
                }

                public new sealed class Functions : Connectors.Functions
                {
                    public static LicensedFunction CreateLicense(string id, string displayName)
                        => Connectors.Functions.CreateLicensedFunction(id, displayName);
                }
            }
            
            public string DataAdapterTypeIdentifier { get; set; }
            
            public string AdapterName { get; set; }

            public string LicenseId { get; set; }

            public string DriverName { get; set; }

            /// <summary>
            /// The adapter name doubles as the license display name, so renaming a connector also
            /// renames its license entry.
            /// </summary>
            public AdapterMetadata Build() => new AdapterMetadata(
                AdapterName,
                new DataAdapterTypeIdentifier(DataAdapterTypeIdentifier),
                LicenseBuilder.Functions.CreateLicense(LicenseId, AdapterName),
                DriverName);
        }
    }
}
