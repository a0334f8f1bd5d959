using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Xml;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// Represents a collection of ModuleReference as input to the ModuleLoader.
    /// </summary>
    internal class ModuleReferenceCollection : IEnumerable<ModuleReference>
    {
        private readonly List<ModuleReference> modules;

        /// <summary>
        /// Creates an empty collection.
        /// </summary>
        public ModuleReferenceCollection()
        {
            this.modules = new List<ModuleReference>();
        }

        /// <summary>
        /// Every child element becomes a reference, whatever its name, and duplicates are kept.
        /// </summary>
        public ModuleReferenceCollection(XmlElement xmlElement) : this()
        {
            foreach (object node in xmlElement.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null)
                {
                    ModuleReference moduleReference = new ModuleReference(element);
                    this.Add(moduleReference);
                }
            }
        }


        /// <summary>
        /// Gets the current number of modules in the collection.
        /// </summary>
        public int Count
        {
            get { return this.modules.Count; }
        }


        /// <summary>
        /// Gets the module reference with a certain series id.
        /// </summary>
        /// <returns>Null if there is no module reference with the provided seriesId.</returns>
        public ModuleReference this[Guid seriesId]
        {
            get
            {
                foreach (ModuleReference moduleReference in this.modules)
                {
                    if (moduleReference.SeriesId.Equals(seriesId))
                    {
                        return moduleReference;
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// Create the module reference collection from a xml string.
        /// </summary>
        /// <param name="xmlString">A wellformed xml string with the modules</param>
        public static ModuleReferenceCollection Read(string xmlString)
        {
            // Returns null when the root is not "modules". Malformed XML still throws from the
            // loader.
            XmlDocument xmlDocument = SafeXmlHelper.LoadXmlDocumentFromExplicitXml(xmlString);
            XmlElement modules = xmlDocument.SelectSingleNode("modules") as XmlElement;
            if (modules != null)
            {
                return new ModuleReferenceCollection(modules);
            }
            return null;
        }

        /// <summary>
        /// Create the module reference collection from a xml file that has the modules.
        /// </summary>
        public static ModuleReferenceCollection ReadFromFile(string filePath)
        {
            // A missing or unreadable file yields null, the same as a wrong root. XML errors are
            // not caught here and still propagate.
            if (File.Exists(filePath))
            {
                try
                {
                    return Read(File.ReadAllText(filePath));
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return null;
        }

        /// <summary>
        /// Checks if a collection of module references contains references to all
        /// modules included in the Elteno distribution.
        /// </summary>
        public bool HasReferencesToAllEssentialModulesInTheEltenoDistribution()
        {
            // SetupLauncher, Starter, ScriptSupport and Web are not essential. Web is not in the
            // distribution list anyway, so only the first three are actually excluded. Matching is
            // by series id only, with any version.
            List<Guid> modulesInTheEltenoDistribution = new List<Guid>();
            
            foreach (string seriesId in Module.GetEltenoDistributionModuleSeriesIds())
            {
                if (seriesId != Module.GetModuleId(Module.ModuleName.SetupLauncher)
                    && seriesId != Module.GetModuleId(Module.ModuleName.Starter)
                    && seriesId != Module.GetModuleId(Module.ModuleName.ScriptSupport)
                    && seriesId != Module.GetModuleId(Module.ModuleName.Web))
                    {
                        // The id strings are well-formed GUIDs, so this constructor does not
                        // throw.
                        modulesInTheEltenoDistribution.Add(new Guid(seriesId));
                    }
            }
            
            foreach (Guid seriesId in modulesInTheEltenoDistribution)
            {
                if (!this.Contains(seriesId))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Neither the writer nor the StringWriter is disposed. Flush is what pushes the buffered
        /// XML into the string before it is read.
        /// </summary>
        public string WriteToString()
        {
            // It is more intuitive for the clients to write module references to a string
            // then to write it to some sort of stream.
            // We delegate this operation to the instance's Write().
            System.IO.StringWriter stringWriter = new StringWriter(CultureInfo.InvariantCulture);
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            XmlWriter writer = XmlWriter.Create(stringWriter, settings);
            writer.WriteStartDocument();
            Write(writer);
            writer.WriteEndDocument();
            writer.Flush();
            return stringWriter.ToString();
        }
        
        public void WriteToFile(string filePath)
        {
            // The parent folder is created first so the write cannot fail on a missing directory.
            // I/O and access errors are swallowed, so a failed write is silent.
            try
            {
                (Directory.GetParent(filePath)).Create();
                File.WriteAllText(filePath, WriteToString());
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
        
        
        /// <summary>
        /// Duplicates are not rejected.
        /// </summary>
        public void Add(ModuleReference moduleReference)
        {
            this.modules.Add(moduleReference);
        }

        public bool Contains(Guid seriesId, Version version)
        {
            foreach (ModuleReference moduleReference in this.modules)
            {
                // Version equality is by value through Version's == operator, and a null version
                // matches only a null argument.
                if (moduleReference.SeriesId.Equals(seriesId) && moduleReference.Version == version)
                {
                    return true;
                }
            }
            return false;
        }
        
        public bool Contains(Guid seriesId)
        {
            foreach (ModuleReference moduleReference in this.modules)
            {
                if (moduleReference.SeriesId.Equals(seriesId))
                {
                    return true;
                }
            }
            return false;
        }

        public void Write(XmlWriter xmlWriter)
        {
            xmlWriter.WriteStartElement("modules");
            foreach (ModuleReference moduleReference in this.modules)
            {
                moduleReference.Write(xmlWriter);
            }

            xmlWriter.WriteEndElement();
        }

        public IEnumerator<ModuleReference> GetEnumerator()
        {
            return this.modules.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
