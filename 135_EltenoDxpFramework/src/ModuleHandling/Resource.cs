using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;

namespace Elteno.Dxp.Framework.ModuleHandling
{
    /// <summary>
    /// Represents a single resource inside (or belonging to) a module.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001", MessageId = "Elteno.Dxp.Internal.Utilities.StreamUtils.", Justification = "False report.  Not IDisposable.")]
    internal sealed class Resource
    {
        /// <summary>
        /// The identifier holds the public name and culture. The path is kept relative so FullPath
        /// follows the parent module's folder.
        /// </summary>
        private readonly ResourceIdentifier identifier;
        private readonly string relativePath;
        private readonly ClientModule parentModule;

        /// <summary>
        /// The full path of the resource.
        /// </summary>
        public string FullPath => Path.Combine(parentModule.FolderPath, relativePath);

        /// <summary>
        /// The relative path of the resource.
        /// </summary>
        public string RelativePath => relativePath;

        /// <summary>
        /// The name of this instance.
        /// </summary>
        public string PublicName => identifier.Name;

        /// <summary>
        /// Gets the culture for this instance.
        /// </summary>
        public CultureInfo Culture => identifier.Culture;

        public ResourceIdentifier Identifier => identifier;

        /// <summary>
        /// Resource constructor.
        /// </summary>
        internal Resource(string publicName, CultureInfo culture, string relativePath, ClientModule parentModule)
        {
            identifier = new ResourceIdentifier(publicName, culture);
            // Manifest paths may use backslashes. They are normalised to the platform separator so
            // Path.Combine works on non-Windows systems.
            this.relativePath = relativePath.Replace('\\', Path.DirectorySeparatorChar);
            this.parentModule = parentModule;
        }
    }
}
