using System.Xml.Serialization;

namespace Elteno.Dxp.Data.Adapters.Redshift.Authentication.Profiles
{
    /// <summary>
    /// Contains the structure for storing the serialized profiles
    /// </summary>
    [XmlType("profiles")]
    public class RedshiftSettingProfiles
    {
        /// <summary>
        /// Gets or sets the array of setting profiles
        /// </summary>
        [XmlElement("entry")]
        public RedshiftSettingsProfile[] SettingProfiles { get; set; }
    }
}
