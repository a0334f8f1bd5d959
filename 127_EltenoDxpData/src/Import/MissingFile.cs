using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Represents a missing file.
    /// </summary>
    internal sealed class MissingFile
    {
        /// <summary>
        /// Holds the state of one missing-file prompt. FilePath, Operation and SameForAll can
        /// change after construction; every other value is fixed by the constructor.
        /// </summary>
        private readonly string resolvedPath;
        private readonly string dxpFilePath;
        private readonly bool canLoadEmpty;
        private readonly bool hasSourceData;
        private readonly bool hasTopLevelData;
        private readonly bool enableSameForAll;
        /// <summary>
        /// FilePath stays writable so a location chosen by the user can replace it. ResolvedPath
        /// keeps the value given at construction.
        /// </summary>
        private string filePath;
        private MissingFileOperation operation;
        private bool sameForAll;

        #region Construction

        /// <summary>
        /// Initializes a new instance of the MissingFile class.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        /// <param name="dxpFilePath">The path of the DXP file.</param>
        /// <param name="resolvedPath">Absolute path to the file.</param>
        /// <param name="canLoadEmpty">Flag indicating if it is possible to set what data source file will be loaded as before having a file location provided.</param>
        /// <param name="hasSourceData">Flag indicating that there is source data in addition to the information link represented by this dialog.</param>
        /// <param name="hasTopLevelData">Flag indicating that there is top level data in addition to the information link represented by this dialog.</param>
        /// <param name="enableApplyToAllMissing">Flag indicating if the messagebox should contain the apply to remaining missing checkbox.</param>
        public MissingFile(string filePath, string dxpFilePath, string resolvedPath, bool canLoadEmpty, bool hasSourceData, bool hasTopLevelData, bool enableApplyToAllMissing)
        {
            this.filePath = filePath;
            this.dxpFilePath = dxpFilePath;
            this.resolvedPath = resolvedPath;
            this.canLoadEmpty = canLoadEmpty;
            this.hasSourceData = hasSourceData;
            this.hasTopLevelData = hasTopLevelData;
            // No operation is chosen until the user answers the prompt.
            operation = MissingFileOperation.None;
            // The constructor argument enableApplyToAllMissing is exposed as EnableSameForAll.
            this.enableSameForAll = enableApplyToAllMissing;
        }

        #endregion Construction

        #region Properties

        /// <summary>
        /// Flag indicating if it is possible to set what data source file will be loaded as before having a file location provided.
        /// </summary>
        public bool CanLoadEmpty
        {
            get { return canLoadEmpty; }
        }

        /// <summary>
        /// Flag indicating that there is source data in addition to the information link represented by this dialog.
        /// </summary>
        public bool HasSourceData
        {
            get { return hasSourceData; }
        }

        /// <summary>
        /// Flag indicating that there is top level data in addition to the information link represented by this dialog.
        /// </summary>
        public bool HasTopLevelData
        {
            get { return hasTopLevelData; }
        }

        /// <summary>
        /// Flag indicating if the messagebox should contain the apply to remaining missing checkbox.
        /// </summary>
        public bool EnableSameForAll 
        {
            get { return enableSameForAll; }
        }

        /// <summary>
        /// Gets or sets the operation.
        /// </summary>
        public MissingFileOperation Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the same operation should be used for all missing files.
        /// </summary>
        /// <value>True if the same operation should be used for all missing files, false otherwise.</value>
        public bool SameForAll
        {
            get { return sameForAll; }
            set { sameForAll = value; }
        }

        /// <summary>
        /// Gets or sets the file path.
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        /// <summary>
        /// Gets the resolved path.
        /// </summary>
        public string ResolvedPath
        {
            get { return resolvedPath; }
        }

        /// <summary>
        /// Gets the path of the DXP file.
        /// </summary>
        public string DxpFilePath
        {
            get { return dxpFilePath; }
        }

        #endregion Properties

        /// <summary>
        /// Returns a description of the missing file.
        /// </summary>
        /// <returns>A string naming the missing file.</returns>
        public override string ToString()
        {
            // Uses the current FilePath, so after a new path is set the text names that path, not
            // ResolvedPath. It is formatted with the invariant culture, so this text is not
            // translated.
            return Localization.FormatInvariant("Missing file '{0}'.", filePath);
        }
    }
}
