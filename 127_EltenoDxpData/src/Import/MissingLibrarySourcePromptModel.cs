using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Library;
using System;

namespace Elteno.Dxp.Data.Import
{
    /// <summary>
    /// Model containing information about a library source prompt.
    /// </summary>
    internal class MissingLibrarySourcePromptModel
    {
        /// <summary>
        /// Instances come only from FromInformationLink or FromSbdf, because the constructor is
        /// private. Each factory fixes the texts, help ids and library item type for one kind of
        /// missing source.
        /// </summary>
        private readonly Guid missingLibraryEntryId;
        private readonly string missingLibraryEntryPath;
        private readonly ImportContext importContext;
        private readonly bool canLoadEmpty;

        private readonly string messageLabelText;
        private readonly string browseRadioText;
        /// <summary>
        /// Null until the user picks a replacement entry.
        /// </summary>
        private LibraryEntry newEntry;

        private readonly string helpTopicId;
        private readonly string title;
        private readonly InternalLibraryItemType.KnownType libraryType;

        private readonly string browseDialogTitle;
        private readonly string optionalBrowseDialogHelpId;
        /// <summary>
        /// Not set by the constructor, so it holds the enum's default value until the prompt sets
        /// it.
        /// </summary>
        private MissingLibrarySourceStrategy selectedStrategy;
        private bool applyToAll;
        private readonly bool hasSourceData;
        private readonly bool hasTopLevelData;
        private readonly bool enableApplyToAllMissing;

        /// <summary>
        /// All texts arrive already resolved from Resources. The model only stores them and looks
        /// nothing up itself.
        /// </summary>
        private MissingLibrarySourcePromptModel(Guid missingEntryId, string missingLibraryEntryPath, ImportContext importContext, bool canLoadEmpty, string messageLabelText, string browseRadioText, string helpTopicId, string title, InternalLibraryItemType.KnownType libraryType, string browseDialogTitle, string optionalBrowseDialogHelpId, bool hasSourceData, bool hasTopLevelData, bool enableApplyToAllMissing)
        {
            this.missingLibraryEntryId = missingEntryId;
            this.missingLibraryEntryPath = missingLibraryEntryPath;
            this.importContext = importContext;
            this.canLoadEmpty = canLoadEmpty;
            this.messageLabelText = messageLabelText;
            this.browseRadioText = browseRadioText;
            this.helpTopicId = helpTopicId;
            this.title = title;
            this.libraryType = libraryType;
            this.browseDialogTitle = browseDialogTitle;
            this.optionalBrowseDialogHelpId = optionalBrowseDialogHelpId;
            this.hasSourceData = hasSourceData;
            this.hasTopLevelData = hasTopLevelData;
            // Apply-to-all starts unchecked even when enableApplyToAllMissing shows the checkbox.
            this.applyToAll = false;
            this.enableApplyToAllMissing = enableApplyToAllMissing;
        }

        /// <summary>
        /// Flag indicating that it is possible to allow the file to load without removing it 
        /// (i.e. delay the point in time when the missing file must be resolved).
        /// </summary>
        public bool CanLoadEmpty
        {
            get { return canLoadEmpty; }
        }

        /// <summary>
        /// Gets the import context
        /// </summary>
        public ImportContext ImportContext
        {
            get { return importContext; }
        }

        /// <summary>
        /// Gets the missing entry id.
        /// </summary>
        public Guid MissingLibraryEntryId
        {
            // Identifies the missing entry even when MissingLibraryEntryPath is empty.
            get { return missingLibraryEntryId; }
        }

        /// <summary>
        /// Gets the missing entry information.
        /// </summary>
        public string MissingLibraryEntryPath
        {
            get { return missingLibraryEntryPath; }
        }

        /// <summary>
        /// Gets or sets the new entry.
        /// </summary>
        public LibraryEntry NewEntry
        {
            get { return newEntry; }
            set { newEntry = value; }
        }

        /// <summary>
        /// Gets the message label text.
        /// </summary>
        public string MessageLabelText
        {
            get { return messageLabelText; }
        }

        /// <summary>
        /// Gets the browse radio button text.
        /// </summary>
        public string BrowseRadioText
        {
            get { return browseRadioText; }
        }

        /// <summary>
        /// Gets the help topic id lke this: 2010002
        /// </summary>
        public string HelpTopicId
        {
            get { return helpTopicId; }
        }

        /// <summary>
        /// Gets the title of the prompt dialog.
        /// </summary>
        public string Title
        {
            get { return title; }
        }

        /// <summary>
        /// Gets the library item type to find.
        /// </summary>
        public InternalLibraryItemType.KnownType LibraryType
        {
            get { return libraryType; }
        }

        /// <summary>
        /// Gets the title to be used on the browse dialog.
        /// </summary>
        public string BrowseDialogTitle
        {
            get { return browseDialogTitle; }
        }

        /// <summary>
        /// Gets the help id (2010009 form) for the tooltip for the search dialog in 
        /// case no path can be infered. This help id points to shared library help.
        /// </summary>
        /// <remarks>If the path is inferred, then the browse dialog will get a help id that is local
        /// to data lib help, e.g. 206001.</remarks>
        public string OptionalBrowseDialogHelpId
        {
            get { return optionalBrowseDialogHelpId; }
        }

        /// <summary>
        /// Gets or sets the selected strategy.
        /// </summary>
        public MissingLibrarySourceStrategy SelectedStrategy
        {
            get { return selectedStrategy; }
            set { selectedStrategy = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the strategy search should be applied to all missing source files.
        /// </summary>
        public bool ApplyToAll
        {
            get { return applyToAll; }
            // The model accepts true here even when EnableApplyToAllMissing is false. Nothing in
            // this class ties the two together.
            set { applyToAll = value; }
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
        /// Flag indicating if the prompt dialog should have an apply to remaining missing
        /// files checkbox.
        /// </summary>
        public bool EnableApplyToAllMissing
        {
            get { return enableApplyToAllMissing; }
        }

        /// <summary>
        /// Creates a model for an information link.
        /// </summary>
        /// <param name="missingEntryId">library entry id of the missing library entry.</param>
        /// <param name="missingLibraryEntryPath">old path of the library entry, can be empty.</param>
        /// <param name="importContext">import context that can be used to get the source directory.</param>
        /// <param name="canLoadEmpty">true if user can chose to load empty (a blank analysis), 
        /// otherwise false.</param>
        /// <param name="informationLinkExistsButIsBroken">true if user explicitly has specified the 
        /// souirce path to a an existing information link that may be either broken or unsupported.</param>
        /// <param name="hasSourceData">Flag indicating that there is source data in addition to the information link represented by this dialog.</param>
        /// <param name="hasTopLevelData">Flag indicating that there is top level data in addition to the information link represented by this dialog.</param>
        /// <param name="enableApplyToAllMissing">Flag indicating if the prompt dialog should have an apply to remaining missing
        /// files checkbox.</param>
        /// <returns>A missing library source prompt model that describes a missing information link.</returns>
        public static MissingLibrarySourcePromptModel FromInformationLink(Guid missingEntryId, string missingLibraryEntryPath, ImportContext importContext, bool canLoadEmpty, bool informationLinkExistsButIsBroken, bool hasSourceData, bool hasTopLevelData, bool enableApplyToAllMissing)
        {
            // Despite their names, these hold the resource strings themselves, which become
            // MessageLabelText and BrowseRadioText.
            string messageTextKey = Resources.MissingInformationLinkDialog_Message;
            string browseRadioTextKey = Resources.MissingInformationLinkBrowseText;

            // A link that exists but is broken or unsupported gets its own message. Its browse
            // text is about replacing the link rather than locating it.
            if (informationLinkExistsButIsBroken)
            {
                messageTextKey = Resources.InformationlinkIsBroken;
                browseRadioTextKey = Resources.ReplaceBrokenInformationLink;
            }

            // Information links pass null as the optional browse help id, so their browse dialog
            // gets no shared library help id. The help topic id is fixed for every information
            // link.
            return new MissingLibrarySourcePromptModel(
                missingEntryId,
                missingLibraryEntryPath,
                importContext,
                canLoadEmpty,
                messageTextKey,
                browseRadioTextKey,
                "217010",
                Resources.MissingInformationLinkTitle,
                InternalLibraryItemType.KnownType.InformationLink,
                Resources.LibraryOpenSelectInformationLink,
                null,
                hasSourceData,
                hasTopLevelData,
                enableApplyToAllMissing);
        }

        /// <summary>
        /// Creates a model for a missing sbdf file.
        /// </summary>
        /// <param name="missingEntryId">library entry id of the missing library entry.</param>
        /// <param name="missingLibraryEntryPath">old path of the library entry, can be empty.</param>
        /// <param name="importContext">import context that can be used to get the source directory.</param>
        /// <param name="canLoadEmpty">true if user can chose to load empty (a blank analysis), 
        /// otherwise false.</param>
        /// <param name="hasSourceData">Flag indicating that there is source data in addition to the information link represented by this dialog.</param>
        /// <param name="hasTopLevelData">Flag indicating that there is top level data in addition to the information link represented by this dialog.</param>
        /// <param name="enableApplyToAllMissing">Flag indicating if the prompt dialog should have an apply to remaining missing
        /// files checkbox.</param>
        /// <returns>A missing library source prompt model that describes a missing sbdf file.</returns>
        public static MissingLibrarySourcePromptModel FromSbdf(Guid missingEntryId, string missingLibraryEntryPath, ImportContext importContext, bool canLoadEmpty, bool hasSourceData, bool hasTopLevelData, bool enableApplyToAllMissing)
        {
            // Unlike an information link, a missing data file always uses one message text. It
            // also supplies a browse dialog help id for the case where no path can be inferred.
            return new MissingLibrarySourcePromptModel(
                missingEntryId,
                missingLibraryEntryPath,
                importContext,
                canLoadEmpty,
                Resources.DataFileCouldNotBeFound,
                Resources.MissingLibraryDataFileBrowseText,
                "211003",
                Resources.MissingLibraryDataFileTitle,
                InternalLibraryItemType.KnownType.SbdfData,
                Resources.LibraryOpenSelectDataFile,
                "216000",
                hasSourceData,
                hasTopLevelData,
                enableApplyToAllMissing);
        }
    }
}
