using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents {
    /// <summary>
    /// Factory that enables support for importing shape file data sources from the GUI.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ShapeFileDataSourceFactory : FileDataSourceFactory<ShapeFileDataSource> {

        /// <summary>
        /// Creates a new <see cref="ShapeFileDataSourceFactory"/>.
        /// </summary>
        public ShapeFileDataSourceFactory()
            : base(DataSourceTypeIdentifiers.ShapeFileDataSource, new ILicensedFeature[] { LicensedFeatures.OpenFileData }) {
        }

        /// <inheritdoc/>
        internal override IList<SupportedFileExtension> SupportedFileExtensions => new List<SupportedFileExtension> {
            new SupportedFileExtension(Properties.Resources.FileTypeDescription_ESRIShapeFiles, "shp")
        };

        /// <inheritdoc/>
        internal override DataSource Create() {
            return new ShapeFileDataSource();
        }

        /// <summary>
        /// Get a ShapeFileDataSource.
        /// 
        /// It always looks for dbf and prj in the same folder and includes them if they exist.
        /// </summary>
        /// <param name="fileHandle">Filehandle</param>
        /// <returns>Datasource.</returns>
        internal override FileDataSource Create(IFileHandle fileHandle) {
            // Uploaded files have no local folder to look in, so companion files are not searched
            // for and the handle is passed through as is.
            if (fileHandle.IsUploadedFile)
                return new ShapeFileDataSource(fileHandle);

            string mainFile = fileHandle.FilePath;
            // Path.ChangeExtension keeps folder and base name, so "C:\maps\roads.shp" gives
            // "C:\maps\roads.dbf"; companions with another base name are never found.
            string dbfFile = Path.ChangeExtension(mainFile, "dbf");
            string prjFile = Path.ChangeExtension(mainFile, "prj");
            var additionalFiles = new List<string>();
            if (File.Exists(dbfFile))
                additionalFiles.Add(dbfFile);
            if (File.Exists(prjFile))
                additionalFiles.Add(prjFile);
            
            // The single-file constructor is used when neither companion exists, so an empty array
            // is never passed.
            if (additionalFiles.Count > 0)
                return new ShapeFileDataSource(mainFile, additionalFiles.ToArray());
            
            return new ShapeFileDataSource(mainFile);
        }

        /// <inheritdoc/>
        internal override bool CanCreateDataSourceInWebClient() {
            // Returning true means the stream-based GetFileFormatMatchCore overload is the one
            // used, so the name-only overload below must not be reached.
            return true;
        }

        /// <inheritdoc/>
        internal override int GetFileFormatMatchCore(string fileName, Func<Stream> read) {
            // Only the extension is checked, case-insensitively, and the stream is never read; 50
            // is the score for a ".shp" name and 0 means no match.
            if (fileName.EndsWith(".shp", StringComparison.OrdinalIgnoreCase))  //The main shape file must have the same base name as the ".dbf" and ".shx" files
                return 50;
            return 0;
        }

        /// <inheritdoc/>
        protected override int GetFileFormatMatchCore(string fileName) {
            //This method is not intended to be called since the factory declares that CanCreateDataSourceInWebClient() is true.
            //If that should not be the case this method needs to be overridden.
            throw ExceptionHelper.InvalidOperation("Attempt to call to GetFileFormatMatchCore(string fileName).");
        }
    }
}
