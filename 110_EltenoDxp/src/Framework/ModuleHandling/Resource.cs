using System.Globalization;
using System.IO;
namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// Represents a resource in a module. 
    /// </summary>
    internal sealed class Resource
    {
        /// <summary>
        /// The parent module supplies the base folder, so FullPath follows FolderPath each time it
        /// is read rather than being fixed at construction.
        /// </summary>
        private readonly ResourceIdentifier identifier;
        private readonly string relativePath;
        private readonly ClientModule parentModule;
        
        public string FullPath
        {
            get
            {
                return Path.Combine(this.parentModule.FolderPath, this.relativePath);
            }
        }

        /// <summary>
        /// Gets the relative path from the root folder of the module to the resource file
        /// </summary>
        public string RelativePath
        {
            get { return this.relativePath; }
        }

         /// <summary>
         /// Gets the name which can be visible from the outside
         /// </summary>
         public string PublicName
         {
             get { return this.identifier.Name; }
         }
        
        public CultureInfo Culture
        {
            get { return this.identifier.Culture; }
        }
        
        public ResourceIdentifier Identifier
        {
            get { return this.identifier; }
        }
        
        /// <summary>
        /// ResourceIdentifier throws when publicName is null or empty. A null culture becomes the
        /// invariant culture.
        /// </summary>
        internal Resource(string publicName, CultureInfo culture, string relativePath, ClientModule parentModule)
        {
            this.identifier = new ResourceIdentifier(publicName, culture);
            this.relativePath = relativePath;

            this.parentModule = parentModule;
        }
    }
}
