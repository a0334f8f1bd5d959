using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application
{
    /// <summary>
    /// Settings used to configure saving of the document. Also used to let the user change
    /// these settings by showing a setup dialog.
    ///</summary>
    [ApiVersion("2.1.0")]
    public sealed class DocumentSaveSettings : IDocumentSaveSettings
    {
        string configurationBlockText;
        SaveMode saveMode;
        DocumentLocationType saveTarget;
        bool deleteExistingBookmarks;
        /// <summary>
        /// Defaults to true; only the internal constructor replaces it, taking the value from
        /// application preferences.
        /// </summary>
        readonly bool saveCompatibilityVersion = true;

        /// <summary>
        /// Constructor.
        /// </summary>
        [ApiVersion("2.1.0")]
        public DocumentSaveSettings() {
            configurationBlockText = null;
            // The public constructor leaves saveTarget at the enum default, and it is not
            // validated.
            saveMode = SaveMode.Save;
        }

        internal DocumentSaveSettings(SaveMode saveMode, DocumentLocationType saveTarget, PreferenceManager preferenceManager): this()
        {
            // Validation runs before any field is set, so an invalid target throws before the
            // object is created.
            ValidateSaveTarget(saveTarget);
            this.saveMode = saveMode;
            this.saveTarget = saveTarget;

            var applicationPreferences = preferenceManager.GetPreference<ApplicationPreferences>();
            this.saveCompatibilityVersion = applicationPreferences.SaveCompatibilityVersion;
        }

        /// <summary>
        /// A configuration block that will be saved with the document, and used to set the document properties
        /// that the block specifies as parameters.
        /// Parameters that don't have a corresponding document property are ignored.
        /// </summary>
        public string ConfigurationBlockText {
            [ApiVersion("2.1.0")]
            get { return configurationBlockText; }
            [ApiVersion("2.1.0")]
            set { configurationBlockText = value; }
        }

        internal SaveMode SaveMode {
            get { return saveMode; }
            set { saveMode = value; }
        }

        internal DocumentLocationType SaveTarget {
            get {
                return saveTarget;
            }
            set {
                ValidateSaveTarget(value);
                saveTarget = value;
            }
        }

        internal bool DeleteExistingBookmarks {
            get { return deleteExistingBookmarks; }
            set { deleteExistingBookmarks = value; }
        }

        private static void ValidateSaveTarget(DocumentLocationType saveTarget)
        {
            // Only File and Library are accepted; any other location type, such as
            // DocumentProperty, throws.
            if (saveTarget != DocumentLocationType.File && saveTarget != DocumentLocationType.Library)
            {
                throw ExceptionHelper.Argument("The value {0} is not allowed for SaveTarget", saveTarget);
            }
        }

        string IDocumentSaveSettings.ConfigurationBlockText { get { return ConfigurationBlockText; } }
        SaveMode IDocumentSaveSettings.SaveMode { get { return SaveMode; } }
        DocumentLocationType IDocumentSaveSettings.SaveTarget { get { return SaveTarget; } }
        bool IDocumentSaveSettings.DeleteExistingBookmarks { get { return deleteExistingBookmarks; } }
        bool IDocumentSaveSettings.SaveCompatibilityVersion { get { return saveCompatibilityVersion; } }
    }
}
