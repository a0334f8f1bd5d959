using System.Collections.Generic;
using System.Xml;
using System;
using System.Text;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    internal class ConfigurationBuilder
    {
        public enum AssemblyBindingMode
        {
            CodeBase,
            Probing
        }

        private const string asmV1 = "urn:schemas-microsoft-com:asm.v1";

        private XmlDocument xmlConfiguration;

        private XmlElement xmlBindings;

        private XmlNamespaceManager namespaceManager;

        public ConfigurationBuilder(System.Xml.XmlDocument configuration)
        {
            xmlConfiguration = configuration;
            namespaceManager = new XmlNamespaceManager(configuration.NameTable);
            namespaceManager.AddNamespace("asm", asmV1);
            // Creates configuration/runtime/assemblyBinding when missing, so later appends always
            // have a parent.
            xmlBindings = GetXmlElement(this.xmlConfiguration, "configuration/runtime/asm:assemblyBinding", namespaceManager);
        }

        public void SetAssemblyBindings(ClientModuleCollection clientModules, AssemblyBindingMode assemblyBindingMode, string basePath)
        {
            // Clears any existing bindings and probing entries before rebuilding from the modules.
            xmlBindings.RemoveAll();
            foreach (ClientModule module in clientModules)
            {
                Append(module.Bindings, basePath, assemblyBindingMode);
            }
            // Only use privatePath if we explicitly want a probing configuration
            if (assemblyBindingMode == AssemblyBindingMode.Probing)
            {
                StringBuilder privatePath1 = new StringBuilder();
                foreach (ClientModule clientModule in clientModules)
                {
                    string relativePath1 = GetRelativePath(clientModule.FolderPath, basePath);

                    // Each entry ends with ';', for example "modA;modB;".
                    privatePath1.Append(relativePath1 + ";");
                }
                string privatePath = privatePath1.ToString();
                XmlElement probing = this.xmlConfiguration.CreateElement("probing", asmV1);
                probing.SetAttribute("privatePath", privatePath);


                this.xmlBindings.AppendChild(probing);
            }
        }

        /// <summary>
        /// Returns a relative path given the absolute path and a base path, if the base path is null, the absolute
        /// path is returned unchanged.
        /// </summary>
        /// <param name="absolutePath">The absolute path.</param>
        /// <param name="basePath">The base path.</param>
        /// <returns>A string path with a relative path.</returns>
        private static string GetRelativePath(string absolutePath, string basePath)
        {
            // A null or empty base path leaves paths absolute.
            if (string.IsNullOrEmpty(basePath))
            {
                return absolutePath;
            }
            else
            {
                // Check if string starts with base path, do this using OrdinalIgnoreCase
                // (Since Windows paths are case insensitive)
                if (absolutePath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                {
                    // Extract all the characters after the starting part
                    absolutePath = absolutePath.Remove(0, basePath.Length);
                }

                // Remove the leading slash
                if (absolutePath.Length > 0 && absolutePath[0] == Path.DirectorySeparatorChar)
                {
                    absolutePath = absolutePath.Substring(1);
                }

                return absolutePath;
            }
        }

        public void AppendUseLegacyV2RuntimeActivationPolicy()
        {
            // Throws if the document has no configuration element.
            XmlNode configurationNode = this.xmlConfiguration.GetElementsByTagName("configuration")[0];

            XmlElement startup = this.xmlConfiguration.CreateElement("startup");
            startup.SetAttribute("useLegacyV2RuntimeActivationPolicy", "true");
            XmlElement hasNetFrameworkV4 = this.xmlConfiguration.CreateElement("supportedRuntime");
            hasNetFrameworkV4.SetAttribute("version", "v4.0");
            hasNetFrameworkV4.SetAttribute("sku", ".NETFramework,Version=v4.0");
            XmlElement fallbackToNetFrameWorkV2 = this.xmlConfiguration.CreateElement("supportedRuntime");
            fallbackToNetFrameWorkV2.SetAttribute("version", "v2.0.50727");
            XmlComment comment = this.xmlConfiguration.CreateComment(" Prefer .Net framework v4.0, fallback to v2.0. ");

            startup.AppendChild(comment);
            startup.AppendChild(hasNetFrameworkV4);
            startup.AppendChild(fallbackToNetFrameWorkV2);

            configurationNode.AppendChild(startup);
        }

        public void Append(IEnumerable<AssemblyBinding> bindings)
        {
            Append(bindings, null, AssemblyBindingMode.CodeBase);
        }

        public void Append(AssemblyBinding binding)
        {
            this.AppendDependentAssembly(binding, null, AssemblyBindingMode.CodeBase);
        }

        /// <summary>
        /// Appends the specified assembly bindings.
        /// </summary>
        /// <param name="bindings">The bindings to append.</param>
        private void Append(IEnumerable<AssemblyBinding> bindings, string basePath, AssemblyBindingMode assemblyBindingMode)
        {
            foreach (AssemblyBinding binding in bindings)
            {
                AppendDependentAssembly(binding, basePath, assemblyBindingMode);
            }
        }

        private void AppendDependentAssembly(AssemblyBinding binding, string basePath, AssemblyBindingMode assemblyBindingMode)
        {
            XmlElement dependentAssembly = xmlConfiguration.CreateElement("dependentAssembly", asmV1);

            XmlElement assemblyIdentity = xmlConfiguration.CreateElement("assemblyIdentity", asmV1);
            assemblyIdentity.SetAttribute("name", binding.AssemblyName.Name);
            assemblyIdentity.SetAttribute("version", binding.AssemblyName.Version.ToString());
            assemblyIdentity.SetAttribute("culture", FormatCultureName(binding.AssemblyName.CultureInfo));
            byte[] publicKeyToken = binding.AssemblyName.GetPublicKeyToken();
            if (publicKeyToken != null)
            {
                assemblyIdentity.SetAttribute("publicKeyToken", FormatPublicKeyToken(publicKeyToken));
            }
            if (binding.AssemblyName.ProcessorArchitecture != ProcessorArchitecture.None)
            {
                assemblyIdentity.SetAttribute("processorArchitecture", binding.AssemblyName.ProcessorArchitecture.ToString());
            }

            dependentAssembly.AppendChild(assemblyIdentity);
            if (binding.AssemblyName.Version != binding.MinVersion || binding.AssemblyName.Version != binding.MaxVersion)
            {
                XmlElement bindingRedirect = xmlConfiguration.CreateElement("bindingRedirect", asmV1);
                if (binding.MinVersion == binding.MaxVersion)
                {
                    bindingRedirect.SetAttribute("oldVersion", binding.MinVersion.ToString());
                }
                else
                {
                    bindingRedirect.SetAttribute("oldVersion", binding.MinVersion.ToString() + "-" + binding.MaxVersion.ToString());
                }
                bindingRedirect.SetAttribute("newVersion", binding.AssemblyName.Version.ToString());
                dependentAssembly.AppendChild(bindingRedirect);
            }
            // In Probing mode no codeBase is written; the probing privatePath locates the
            // assemblies instead.
            if (assemblyBindingMode == AssemblyBindingMode.CodeBase)
            {
                XmlElement codeBase = xmlConfiguration.CreateElement("codeBase", asmV1);
                codeBase.SetAttribute("version", binding.AssemblyName.Version.ToString());
                codeBase.SetAttribute("href", GetRelativePath(binding.AssemblyLocation, basePath));
                dependentAssembly.AppendChild(codeBase);
            }
            xmlBindings.AppendChild(dependentAssembly);
        }

        private static string FormatCultureName(CultureInfo cultureInfo)
        {
            // The invariant culture has an empty name, which the configuration schema writes as
            // "neutral".
            if (cultureInfo.Name.Length == 0)
            {
                return "neutral";
            }
            else
            {
                return cultureInfo.Name;
            }
        }

        private static string FormatPublicKeyToken(byte[] publicKeyToken)
        {
            StringBuilder builder = new StringBuilder(16);
            foreach (byte readByte in publicKeyToken)
            {
                // Two lowercase hex digits per byte, so an 8-byte token becomes 16 characters.
                builder.AppendFormat("{0:x2}", readByte);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Obtains an XmlElement that is referenced by the specified XPath expression.
        /// If no element with existing XPath is found, a new element is created along with
        /// all missing elements of the XPath.
        /// Once the element is located or created, it is returned.
        /// </summary>
        /// <param name="root">
        /// XML node that specifies the root of all paths.
        /// </param>
        /// <param name="xpath">
        /// An XPath expression pointing to the resulting element.  This
        /// must be relative to the root.
        /// </param>
        /// <param name="nsMgr">
        /// Namespace manager that resolves prefixes in the path.
        /// </param>
        private static XmlElement GetXmlElement(XmlNode root, string xpath, XmlNamespaceManager nsMgr)
        {
            if (root == null)
            {
                throw new ArgumentNullException("root");
            }
            if (xpath == null)
            {
                throw new ArgumentNullException("xpath");
            }
            // Only a relative path works here, because a missing prefix is built by recursion on
            // the text before the last '/'.
            if (xpath.StartsWith("/", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("XPath must be relative.");
            }

            // See if the element already exists.
            XmlElement xelem = (XmlElement)root.SelectSingleNode(xpath, nsMgr);
            if (xelem == null)
            {
                // The element at xpath does not exist. One or more of the element
                // names may also not exist, so construction of the XPath is less
                // efficient than it might seem.

                // Deconstruct the xpath into tokens to create missing elements.
                int ich = xpath.LastIndexOf('/');

                // Tokenize the path;
                XmlNode xcur = ich < 0 ? root : GetXmlElement(root, xpath.Substring(0, ich), nsMgr);

                // We need our XmlDocument, if root is an XmlDocument, use that,
                // otherwise look at its ownderDocument property.
                XmlDocument doc = root as XmlDocument ?? root.OwnerDocument;

                // A "prefix:name" step is created in the namespace mapped to that prefix; an
                // unregistered prefix gives a null namespace.
                string[] rgtag = xpath.Substring(ich + 1).Split(new char[] { ':' }, 2);
                if (rgtag.Length == 1)
                {
                    // Create unqualified element.
                    xelem = doc.CreateElement(rgtag[0]);
                }
                else
                {
                    // Create qualified element.
                    xelem = doc.CreateElement(rgtag[1], nsMgr.LookupNamespace(nsMgr.NameTable.Add(rgtag[0])));
                }

                // Fill up the path with new elements as appropriate.
                xcur.AppendChild(xelem);
            }
            return xelem;
        }
    }
}
