using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Factory class to support the ability to create new <see cref="CustomFileDataSource"/> objects.
    /// </summary>
    /// <typeparam name="T">The CustomFileDataSource that this factory creates objects of.</typeparam>
    [ApiExtendable]
    [ApiVersion("2.0")]
    public abstract class CustomFileDataSourceFactory<T> : FileDataSourceFactory<T> where T : CustomFileDataSource
    {
        /// <summary>
        /// Implement this to provide the list of supported file extensions that this document type can open and import
        /// data from.
        /// </summary>
        /// <param name="supportedFileExtensions">A collection into which you should add zero or more
        /// SupportedFileExtension objects.</param>
        [ApiVersion("2.0")]
        protected abstract void AddSupportedFileExtensionsCore(ICollection<SupportedFileExtension> supportedFileExtensions);

        /// <summary>
        /// Create a concrete instance of the custom document.
        /// </summary>
        /// <returns>The newly created object, may not be null.</returns>
        [ApiVersion("2.0")]
        protected abstract T CreateCore();

        /// <summary>
        /// Constructor of CustomFileDataSourceFactory class.
        /// </summary>
        /// <param name="typeId">The identifier for the custom document type that will be created by this factory.</param>
        [ApiVersion("2.0")]
        protected CustomFileDataSourceFactory(CustomTypeIdentifier typeId)
            : this(typeId, null)
        {
        }

        /// <summary>
        /// Constructor of CustomFileDataSourceFactory class.
        /// </summary>
        /// <param name="typeId">The identifier for the custom document type that will be created by this factory.</param>
        /// <param name="requiredLicense">The license checkout function required in order to create an instance
        /// of this type, or null if any license is enough.</param>
        [ApiVersion("2.0")]
        protected CustomFileDataSourceFactory(CustomTypeIdentifier typeId, LicensedFunction requiredLicense)
            : base(typeId, requiredLicense, CustomLicense.Functions.AccessToExtensions)
        {
        }

        /// <summary>
        /// The list is built fresh on every read, so callers may change it freely. It is empty when
        /// the subclass adds nothing.
        /// </summary>
        internal override IList<SupportedFileExtension> SupportedFileExtensions
        {
            get
            {
                var extensions = new List<SupportedFileExtension>();
                AddSupportedFileExtensionsCore(extensions);
               return extensions;
            }
        }

        /// <summary>
        /// Off by default, so a custom source can be created in the web client only when a subclass
        /// overrides this.
        /// </summary>
        [ApiVersion("6.0.0")]
        protected virtual bool CanCreateDataSourceInWebClientCore() => false;

        /// <summary>
        /// The result of CreateCore is returned as is. The documented contract of CreateCore is
        /// that it must not return null.
        /// </summary>
        internal override DataSource Create()
        {
            return CreateCore();
        }

        internal override bool CanCreateDataSourceInWebClient()
        {
            return CanCreateDataSourceInWebClientCore();
        }

        /// <summary>
        /// The lambda ignores its argument, so the instance comes from CreateCore alone. Handling
        /// of the file handle is left to CreateFromTempFile.
        /// </summary>
        internal override FileDataSource Create(IFileHandle fileHandle)
        {
            return CreateFromTempFile(fileHandle, _ => CreateCore());
        }
    }
}
