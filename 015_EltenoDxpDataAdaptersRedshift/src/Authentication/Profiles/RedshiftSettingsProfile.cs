using System.Xml.Serialization;

namespace Elteno.Dxp.Data.Adapters.Redshift.Authentication.Profiles
{
    /// <summary>
    /// A named profile holding a set of settings.
    /// </summary>
    public class RedshiftSettingsProfile
    {
        /// <summary>
        /// Gets or sets the name of the profile
        /// </summary>
        [XmlAttribute("profile")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the array of settings for this profile
        /// </summary>
        [XmlElement("setting")]
        public RedshiftSettingsProfileSetting[] Settings { get; set; }
    }

    /// <summary>
    /// A single named setting within a profile.
    /// </summary>
    public class RedshiftSettingsProfileSetting
    {
        /// <summary>
        /// Gets or sets the name of the setting
        /// </summary>
        [XmlAttribute("name")]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the setting
        /// </summary>
        [XmlText]
        public string Value { get; set; }
    }
}
