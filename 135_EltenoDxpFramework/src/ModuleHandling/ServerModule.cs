using System;
using System.Xml.XPath;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// Represents a module on an external server.
    /// </summary>
    internal class ServerModule : Module
    {
        /// <summary>
        /// The client this module is intended for.
        /// </summary>
        public string IntendedClient { get; } = "Forms";

        /// <summary>
        /// The platform this module is intended for
        /// </summary>
        public string IntendedPlatform { get; } = "Windows";

        /// <summary>
        /// The target .Net framework for this server module.
        /// </summary>
        public TargetFramework TargetFramework { get; } = TargetFramework.NetFramework;

        /// <summary>
        /// The culture this module is intended for (a language pack culture)
        /// </summary>
        public string LanguagePackCulture { get; } = string.Empty;

        public override Guid Id { get; }

        public override string Name { get; }

        public override Version Version { get; }

        /// <summary>
        /// The relative url from ../oaa/updates/ to this module's folder.
        /// </summary>
        public string Path { get; }

        /// <summary>
        /// Creates a ServerModule from a &lt;module> XML element.
        /// </summary>
        /// <param name="navigator">An XPathNavigator that is pointing the current XML node. This method is moving the current XML node.</param>
        public ServerModule(XPathNavigator navigator)
        {
            if (navigator.MoveToFirstChild())
            {
                do
                {
                    switch (navigator.Name)
                    {
                        case "id":
                            Id = new Guid(navigator.Value);
                            break;

                        case "name":
                            Name = navigator.Value;
                            break;

                        case "version":
                            Version = new Version(navigator.Value);
                            break;

                        case "path":
                            Path = navigator.Value;
                            break;

                        case "intendedClient":
                            IntendedClient = navigator.Value;
                            break;

                        case "intendedPlatform":
                            IntendedPlatform = navigator.Value;
                            break;

                        case "languagePackCulture":
                            LanguagePackCulture = navigator.Value;
                            break;

                        case "targetFramework":
                            TargetFramework = TargetFramework.Parse(navigator.Value);
                            break;
                    }
                } while (navigator.MoveToNext());

                // Returns the navigator to the module element so the caller's MoveToNext continues
                // with the next sibling. An element with no children leaves the navigator where it
                // was.
                navigator.MoveToParent();
            }
        }

        /// <summary>
        /// Creates a ServerModule from parameters in an XML element.
        /// </summary>
        /// <param name="id">The module's id</param>
        /// <param name="name">The module's name</param>
        /// <param name="version">The module's version</param>
        /// <param name="path">a relative URL from the module path to this module</param>
        /// <param name="intendedClient">The intended client for this module</param>
        public ServerModule(Guid id, string name, Version version, string path, string intendedClient)
        {
            Id = id;
            Name = name;
            Version = version;
            Path = path;
            IntendedClient = intendedClient;
        }
    }
}
