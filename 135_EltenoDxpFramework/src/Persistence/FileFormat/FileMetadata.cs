using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using System.CodeDom.Compiler;
using System.Diagnostics;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence.FileFormat
{
    [EltenoInternal, EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class FileMetadata
    {
        private Content[] contentsField;

        private Property[] propertiesField;

        private string documentTypeField;

        private string schemaVersionField;

        private string compatibilityVersionField;

        internal const string FileFormatVersionDevelopmentSuffix = "Development";

        internal const int CurrentEmbeddedDataFormatVersion = 2;

        [EditorBrowsable(EditorBrowsableState.Never)]
        public FileMetadata()
        {
            this.SchemaVersion = "1.0";
            this.CompatibilityVersion = CurrentFileFormatVersion;
        }

        [XmlArrayItemAttribute("Property", IsNullable = false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Content[] Contents
        {
            get
            {
                return this.contentsField;
            }
            set
            {
                this.contentsField = value;
            }
        }


        [XmlArrayItemAttribute(IsNullable = false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public Property[] Properties
        {
            get
            {
                return this.propertiesField;
            }
            set
            {
                this.propertiesField = value;
            }
        }


        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string DocumentType
        {
            get
            {
                return this.documentTypeField;
            }
            set
            {
                this.documentTypeField = value;
            }
        }


        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string SchemaVersion
        {
            get
            {
                return this.schemaVersionField;
            }
            set
            {
                this.schemaVersionField = value;
            }
        }


        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string CompatibilityVersion
        {
            get
            {
                return this.compatibilityVersionField;
            }
            set
            {
                this.compatibilityVersionField = value;
            }
        }

        internal static readonly string CurrentFileFormatVersion = ProductConstants.ProductShortVersion;
        internal static readonly string FileFormatVersion21 = "2.1";
        internal static readonly string FileFormatVersion21Cloud = "2.1 Cloud";
        internal static readonly string FileFormatVersion70 = "7.0";
        internal static readonly string FileFormatVersion75 = "7.5";
        internal static readonly string FileFormatVersion76 = "7.6";
        internal static readonly string FileFormatVersion77 = "7.7";
        internal static readonly string FileFormatVersion78 = "7.8";
        internal static readonly string FileFormatVersion79 = "7.9";
        internal static readonly string FileFormatVersion710 = "7.10";
        internal static readonly string FileFormatVersion711 = "7.11";
        internal static readonly string FileFormatVersion712 = "7.12";
        internal static readonly string FileFormatVersion713 = "7.13";
        internal static readonly string FileFormatVersion714 = "7.14";
        internal static readonly string FileFormatVersion100 = "10.0";
        internal static readonly string FileFormatVersion101 = "10.1";
        internal static readonly string FileFormatVersion102 = "10.2";
        internal static readonly string FileFormatVersion102HF002 = "10.2-HF-002";
        internal static readonly string FileFormatVersion103 = "10.3";
        internal static readonly string FileFormatVersion104 = "10.4";
        internal static readonly string FileFormatVersion105 = "10.5";
        internal static readonly string FileFormatVersion106 = "10.6";
        internal static readonly string FileFormatVersion107 = "10.7";
        internal static readonly string FileFormatVersion108 = "10.8";
        internal static readonly string FileFormatVersion109 = "10.9";
        internal static readonly string FileFormatVersion1010 = "10.10";
        internal static readonly string FileFormatVersion110 = "11.0";
        internal static readonly string FileFormatVersion111 = "11.1";
        internal static readonly string FileFormatVersion112 = "11.2";
        internal static readonly string FileFormatVersion113 = "11.3";
        internal static readonly string FileFormatVersion114 = "11.4";
        internal static readonly string FileFormatVersion115 = "11.5";
        internal static readonly string FileFormatVersion116 = "11.6";
        internal static readonly string FileFormatVersion117 = "11.7";
        internal static readonly string FileFormatVersion118 = "11.8";
        internal static readonly string FileFormatVersion120 = "12.0";
        internal static readonly string FileFormatVersion121 = "12.1";
        internal static readonly string FileFormatVersion122 = "12.2";
        internal static readonly string FileFormatVersion123 = "12.3";
        internal static readonly string FileFormatVersion124 = "12.4";
        internal static readonly string FileFormatVersion125 = "12.5";
        internal static readonly string FileFormatVersion140 = "14.0";
        internal static readonly string FileFormatVersion141 = "14.1";
        internal static readonly string FileFormatVersion142 = "14.2";
        internal static readonly string FileFormatVersion143 = "14.3";
        internal static readonly string FileFormatVersion144 = "14.4";
        internal static readonly string FileFormatVersion145 = "14.5";

        internal enum ObsoleteVersions : ushort
        {
            Pre20 = 0,
            Pre30 = 1,
            Pre55 = 2,
        }

        internal static readonly Dictionary<string, ObsoleteVersions> ObsoleteVersionsToError = new Dictionary<string, ObsoleteVersions>
        {
            { "1.1", ObsoleteVersions.Pre20 },
            { "1.0", ObsoleteVersions.Pre20 },
            { "Beta1", ObsoleteVersions.Pre20 },
            { "2.0-Beta-2", ObsoleteVersions.Pre30 },
            { "2.0-Beta-3", ObsoleteVersions.Pre30 },
            { "2.0-Beta-4", ObsoleteVersions.Pre30 },
            { "2.0", ObsoleteVersions.Pre30 },
            { "2.1-Beta-1", ObsoleteVersions.Pre30 },
            { FileFormatVersion21, ObsoleteVersions.Pre30 },
            { "2.2-Development", ObsoleteVersions.Pre30 },
            { "2.2-Beta-2", ObsoleteVersions.Pre30 },
            { "2.2-Beta-3", ObsoleteVersions.Pre30 },
            { "2.2", ObsoleteVersions.Pre30 },
            { "3.0", ObsoleteVersions.Pre55 },
            { "3.1", ObsoleteVersions.Pre55 },
            { "3.2", ObsoleteVersions.Pre55 },
            { "3.3", ObsoleteVersions.Pre55 },
            { "4.0", ObsoleteVersions.Pre55 },
            { "4.0.1", ObsoleteVersions.Pre55 },
            { "4.5", ObsoleteVersions.Pre55 },
            { "5.0", ObsoleteVersions.Pre55 },
        };

        internal static readonly List<string> AllSupportedFileFormatVersions = new List<string>
        {
            "5.5",
            "6.0",
            "6.5",
            "1.0 Cloud",
            "1.1 Cloud",
            "2.0 Cloud",
            FileFormatVersion70,
            FileFormatVersion21Cloud,
            "2.2 Cloud",
            "8.0 Cloud",
            "2.3 Cloud-Development",
            "2.4 Cloud",
            FileFormatVersion75,
            "2.6 Cloud",
            FileFormatVersion76,
            FileFormatVersion77,
            FileFormatVersion78,
            FileFormatVersion79,
            FileFormatVersion710,
            FileFormatVersion711,
            FileFormatVersion712,
            FileFormatVersion713,
            FileFormatVersion714,
            FileFormatVersion100,
            FileFormatVersion101,
            FileFormatVersion102,
            FileFormatVersion102HF002,
            FileFormatVersion103,
            FileFormatVersion104,
            FileFormatVersion105,
            FileFormatVersion106,
            FileFormatVersion107,
            FileFormatVersion108,
            FileFormatVersion109,
            FileFormatVersion1010,
            FileFormatVersion110,
            FileFormatVersion111,
            FileFormatVersion112,
            FileFormatVersion113,
            FileFormatVersion114,
            FileFormatVersion115,
            FileFormatVersion116,
            FileFormatVersion117,
            FileFormatVersion118,
            FileFormatVersion120,
            FileFormatVersion121,
            FileFormatVersion122,
            FileFormatVersion123,
            FileFormatVersion124,
            FileFormatVersion125,
            FileFormatVersion140,
            FileFormatVersion141,
            FileFormatVersion142,
            FileFormatVersion143,
            FileFormatVersion144,
            FileFormatVersion145,
            CurrentFileFormatVersion
        };

        private static readonly List<string> AllNotSupportedFileFormatVersionsAfter120 = new List<string>
        {
        };

        internal static readonly List<string> AllValidActionSignatureVersions = AllNotSupportedFileFormatVersionsAfter120.Concat(AllSupportedFileFormatVersions).ToList();

        internal static IEnumerable<string> GetObsoleteVersions(ObsoleteVersions versions)
        {
            return ObsoleteVersionsToError.Where(kvp => kvp.Value == versions).Select(kvp => kvp.Key);
        }

        internal bool IsPre5_0()
        {
            int majorVersion;
            int dotIndex = CompatibilityVersion.IndexOf('.');
            string majorPart = dotIndex > 0 ? CompatibilityVersion.Substring(0, dotIndex) : CompatibilityVersion;
            return int.TryParse(majorPart, out majorVersion) && majorVersion < 5;
        }

        internal AnalysisMetadata AnalysisMetadata { get; set; }

        internal bool IsCurrentVersion()
        {
            var versions = CompatibilityVersion.Split(';');
            return versions.Any(v => CurrentFileFormatVersion.Equals(v, StringComparison.OrdinalIgnoreCase));
        }

        internal int EmbeddedDataFormatVersion
        {
            get
            {
                if (this.Properties != null)
                {
                    foreach (Property p in this.Properties)
                    {
                        if (p.Key == "EmbeddedDataFormatVersion")
                        {
                            return int.Parse(p.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture);
                        }
                    }
                }
                return CurrentEmbeddedDataFormatVersion;
            }
        }

        internal bool ContainsUnknownCompatibilityVersion(out string unknown)
        {
            foreach (string version in this.CompatibilityVersion.Split(';'))
            {
                if (!AllSupportedFileFormatVersions.Contains(version))
                {
                    unknown = version;
                    return true;
                }
            }
            unknown = null;
            return false;
        }

        internal string GetAnalysisDocumentEntry(string version)
        {
            return FindEntry(Content.ArchiveElementType_AnalysisDocument, version, "AnalysisDocument.xml");
        }

        internal string GetEmbeddedResourcesEntry(string version)
        {
            return FindEntry(Content.ArchiveElementType_EmbeddedResources, version, "EmbeddedResources.xml");
        }

        internal string GetConfigurationBlockEntry(string version)
        {
            return FindEntry(Content.ArchiveElementType_ConfigurationBlock, version, "ConfigurationBlock.txt");
        }

        internal string FindEntry(string entryType, string version, string defaultEntryName)
        {
            if (this.Contents == null)
                return defaultEntryName;
            for (int i = 0; i < this.Contents.Length; i++)
            {
                Content c = this.Contents[i];
                if (c.ArchiveElementType == entryType && c.Version == version)
                    return c.ArchiveElementPath;
            }
            return defaultEntryName;
        }

        internal static bool TryFindSupportedVersion(string compatibilityVersion, out string supportedVersion)
        {
            supportedVersion = GetSupportedVersions(compatibilityVersion).FirstOrDefault();
            return (supportedVersion != null);
        }

        internal static IEnumerable<string> GetSupportedVersions(string compatibilityVersions)
        {
            return from version in compatibilityVersions.Split(';')
                   where AllSupportedFileFormatVersions.Contains(version)
                   select version;
        }

        internal void FixDeserializationOf2_1_Cloud()
        {
            if (this.CompatibilityVersion.Equals(FileFormatVersion21, StringComparison.OrdinalIgnoreCase))
            {
                foreach (Property p in this.Properties)
                {
                    if (p.Key.Equals("SavedByAssemblyFileVersion", StringComparison.OrdinalIgnoreCase))
                    {
                        if (p.Value.StartsWith("19."))
                        {
                            RewriteVersion(FileFormatVersion21Cloud);
                            return;
                        }
                        else if (p.Value.StartsWith("18."))
                        {
                            RewriteVersion(FileFormatVersion70);
                            return;
                        }
                    }
                }
            }

            void RewriteVersion(string actualVersion)
            {
                this.compatibilityVersionField = actualVersion;
                foreach (Content existingContentItem in this.contentsField)
                {
                    if (existingContentItem.Version.Equals(FileFormatVersion21, StringComparison.OrdinalIgnoreCase))
                    {
                        existingContentItem.Version = actualVersion;
                    }
                }
            }
        }

        internal static bool IsReally_2_1_Cloud_Or_7_0(LibraryEntry entry)
        {
            List<string> versions;
            if (entry.FormatVersion.Equals(FileFormatVersion21, StringComparison.OrdinalIgnoreCase) &&
                entry.Properties.TryGetProperty("SavedByAssemblyFileVersion", out versions))
            {
                if (versions[0].StartsWith("18.") ||
                    versions[0].StartsWith("19."))
                {
                    return true;
                }
            }

            return false;
        }
    }

    [EltenoInternal, EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class Content
    {
        private string archiveElementTypeField;

        private string versionField;

        private string archiveElementPathField;

        internal const string ArchiveElementType_AnalysisDocument = "AnalysisDocument";
        internal const string ArchiveElementType_EmbeddedResources = "EmbeddedResources";
        internal const string ArchiveElementType_ConfigurationBlock = "ConfigurationBlock";

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Content()
        {
        }

        internal Content(string archiveElementType, string version, string archiveElementPathTemplate)
        {
            ArchiveElementType = archiveElementType;
            Version = version;
            ArchiveElementPath = string.Format(archiveElementPathTemplate, version);
        }

        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string ArchiveElementType
        {
            get
            {
                return this.archiveElementTypeField;
            }
            set
            {
                this.archiveElementTypeField = value;
            }
        }


        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }


        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string ArchiveElementPath
        {
            get
            {
                return this.archiveElementPathField;
            }
            set
            {
                this.archiveElementPathField = value;
            }
        }
    }

    [EltenoInternal, EditorBrowsable(EditorBrowsableState.Never)]
    [GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    public class Property
    {

        private string keyField;

        private string valueField;

        internal const string SavedByAssemblyFileVersion = "SavedByAssemblyFileVersion";

        internal const string EmbeddedDataFormatVersion = "EmbeddedDataFormatVersion";

        [EditorBrowsable(EditorBrowsableState.Never)]
        public Property()
        {
        }

        internal Property(string key, string value)
        {
            Key = key;
            Value = value;
        }

        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Key
        {
            get
            {
                return this.keyField;
            }
            set
            {
                this.keyField = value;
            }
        }


        [XmlAttributeAttribute]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
