using System.Xml.Serialization;

namespace Tibco.SplusServer.Api.Domain
{
    public class Application
    {
        /// <summary>
        /// These are the values used by the parameterless constructor and whenever XML omits the
        /// attributes.
        /// </summary>
        public static readonly string DEFAULT_NAME = "S_PLUS";
        public static readonly string DEFAULT_VERSION = "MelbeNo S+ Enterprise Developer Version 8.1.1 for Microsoft Windows : 2008 ";

        /// <summary>
        /// Constructs application object with default name and default version.
        /// 
        /// @deprecated no longer is used or passed to the server.
        /// </summary>
        public Application()
        {
        }

        /// <summary>
        /// Constructs application object with specified name and version.
        /// 
        /// @deprecated no longer is used or passed to the server.
        /// </summary>
        /// <param name="aName">application name. The default is S_PLUS</param>
        /// <param name="aVersion">application version</param>
        public Application(string aName, string aVersion)
        {
            // Values are stored as given, so null replaces the default.
            Name = aName;
            Version = aVersion;
        }

        /// <summary>
        /// Name of the application.
        /// </summary>
        [XmlAttribute("name")]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Version of the application.
        /// </summary>
        [XmlAttribute("version")]
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        /// <summary>
        /// The field initializers supply the defaults, because the parameterless constructor does
        /// not assign anything.
        /// </summary>
        private string name = DEFAULT_NAME;
        private string version = DEFAULT_VERSION;
    }
}
