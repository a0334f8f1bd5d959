using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Defines a data function: its name, the service type that executes it, its input and output
    /// parameters and the settings of that service type (for a script function, the script).
    /// <para>This object is immutable; use a <see cref="DataFunctionDefinitionBuilder"/> to create one.</para>
    /// </summary>
    [Serializable]
    [ApiVersion("3.1.0")]
    [PersistenceVersion(3, 0)]
    public sealed class DataFunctionDefinition : ISerializable, IApprovedScriptTrustIdentity
    {
        private readonly string functionName;
        private readonly TypeIdentifier serviceType;
        private readonly ImmutableList<InputParameter> inputParameters;
        private readonly ImmutableList<OutputParameter> outputParameters;
        private readonly string description;
        private readonly string displayName;
        private readonly ImmutableDictionary<string, string> settings;
        private readonly bool allowCaching;
        private readonly Guid libraryIdentifier;
        private readonly ScriptTrustApproval trustApproval;
        private readonly DataFunctionCategory category;
        private readonly string customIconName;
        private readonly byte[] customIcon;
        private readonly bool createdProgrammatically;

        /// <summary>
        /// Creates a definition; called by <see cref="DataFunctionDefinitionBuilder.Build"/>.
        /// </summary>
        internal DataFunctionDefinition(
            string functionName,
            TypeIdentifier serviceType,
            IEnumerable<InputParameter> inputParameters,
            IEnumerable<OutputParameter> outputParameters,
            string description,
            string displayName,
            IDictionary<string, string> settings,
            bool allowCaching,
            Guid libraryIdentifier,
            ScriptTrustApproval trustApproval,
            DataFunctionCategory category,
            string customIconName,
            byte[] customIcon,
            bool createdProgrammatically)
        {
            this.functionName = functionName;
            this.serviceType = serviceType;
            this.inputParameters = new ImmutableList<InputParameter>(inputParameters);
            this.outputParameters = new ImmutableList<OutputParameter>(outputParameters);
            this.description = description ?? string.Empty;
            this.displayName = displayName;
            this.settings = new ImmutableDictionary<string, string>(settings, StringComparer.InvariantCultureIgnoreCase);
            this.allowCaching = allowCaching;
            this.libraryIdentifier = libraryIdentifier;
            this.trustApproval = trustApproval ?? CreateScriptTrustApprovalFromSettings(settings);
            this.category = category ?? DataFunctionCategory.Default;
            this.customIconName = customIconName;
            this.customIcon = customIcon;
            this.createdProgrammatically = createdProgrammatically;
        }

        /// <summary>
        /// Reads a definition from a stream holding the XML that <see cref="Save(Stream)"/> writes.
        /// </summary>
        internal DataFunctionDefinition(Stream stream, LibraryEntryRedirector redirector)
            : this(FromXml(LoadDocument(stream), redirector, Guid.Empty))
        {
        }

        private DataFunctionDefinition(DataFunctionDefinition other)
            : this(other.functionName, other.serviceType, other.inputParameters, other.outputParameters, other.description,
                other.displayName, other.settings, other.allowCaching, other.libraryIdentifier, other.trustApproval,
                other.category, other.customIconName, other.customIcon, other.createdProgrammatically)
        {
        }

        private static XmlDocument LoadDocument(Stream stream)
        {
            XmlDocument document = new XmlDocument();
            document.Load(stream);
            return document;
        }

        /// <summary>
        /// Writes the definition to the stream as XML.
        /// </summary>
        internal void Save(Stream stream)
        {
            this.Save(new XmlDocument()).Save(stream);
        }

        /// <summary>
        /// The library entry property set on data functions that can be used without a document.
        /// </summary>
        internal const string CanBeUsedWithoutDocumentPropertyKey = "DataFunction.CanBeUsedWithoutDocument";

        /// <summary>
        /// The library search expression that finds the data functions that can be used without
        /// a document, those saved with <see cref="CanBeUsedWithoutDocumentPropertyKey"/> set.
        /// </summary>
        internal const string CanBeUsedWithoutDocumentLibrarySearch = CanBeUsedWithoutDocumentPropertyKey + "::true";

        /// <summary>
        /// Gets a value indicating if the data function can be used on an empty document: it has
        /// no mandatory column or table input, and at least one output.
        /// </summary>
        internal bool CanBeUsedWithoutDocument => this.InputParameters.All(p => p.ParameterType == ParameterType.Value || p.IsOptional) && this.OutputParameters.Count > 0;

        /// <summary>
        /// Gets a value indicating if the function holds a script that can be exported.
        /// </summary>
        internal bool CanExportScript => this.TryGetScript(out _);

        /// <summary>
        /// Tells whether the function can be saved as a script function definition file (.sfd):
        /// it holds a script in a language that such files name.
        /// </summary>
        internal bool IsSavingAsFileSupported()
        {
            return this.CanExportScript && TryGetScriptLanguage(this.serviceType, out _);
        }

        /// <summary>
        /// Writes the function as a script function definition file (.sfd), which
        /// <see cref="LoadScriptFile"/> reads. No trust approval is written, so a loaded file
        /// must be approved again.
        /// </summary>
        /// <param name="stream">The stream to write the file to.</param>
        internal void SaveScriptFile(Stream stream)
        {
            Robustness.ValidateArgumentNotNull("stream", stream);
            if (!TryGetScriptLanguage(this.serviceType, out ScriptFunctionDefinitionLanguage language))
            {
                throw ExceptionHelper.InvalidOperation("The script type {0} cannot be saved as a file.", this.serviceType.Name);
            }

            this.TryGetScript(out string script);
            var file = new ScriptFunctionDefinition
            {
                Name = this.displayName,
                Script = script ?? string.Empty,
                Language = language,
                Description = this.description,
                AllowCaching = this.allowCaching,
                Category = this.category?.Name,
                CustomIconName = this.customIconName,
                CustomIconData = this.customIcon == null ? null : Convert.ToBase64String(this.customIcon),
                Input = this.inputParameters.Select(p => new ScriptFunctionDefinitionInput
                {
                    Name = p.Name,
                    DisplayName = p.DisplayName,
                    Description = p.Description,
                    IsOptional = p.IsOptional,
                    Type = (ScriptFunctionDefinitionInputType)Enum.Parse(typeof(ScriptFunctionDefinitionInputType), p.ParameterType.ToString()),
                    AllowedDataType = p.AllowedDataTypes.Select(ToAllowedDataType).ToArray(),
                }).ToArray(),
                Output = this.outputParameters.Select(p => new ScriptFunctionDefinitionOutput
                {
                    Name = p.Name,
                    DisplayName = p.DisplayName,
                    Description = p.Description,
                    Type = (ScriptFunctionDefinitionOutputType)Enum.Parse(typeof(ScriptFunctionDefinitionOutputType), p.ParameterType.ToString()),
                }).ToArray(),
            };
            new XmlSerializer(typeof(ScriptFunctionDefinition)).Serialize(stream, file);
        }

        /// <summary>
        /// Saves the function over its own library item.
        /// </summary>
        /// <param name="libraryManager">The library manager to save with.</param>
        internal void Save(LibraryManager libraryManager)
        {
            Robustness.ValidateArgumentNotNull("libraryManager", libraryManager);
            if (!this.HasLibraryIdentifier)
            {
                throw ExceptionHelper.InvalidOperation("The data function {0} has no library item to save to.", this.displayName);
            }

            InternalLibraryManager internalManager = libraryManager.InternalLibraryManager;
            LibraryEntry entry = internalManager.GetEntry(this.libraryIdentifier, LibraryEntry.Fields.Default | LibraryEntry.Fields.Properties);
            this.SaveToEntry(internalManager, entry, null, true);
        }

        /// <summary>
        /// Saves the function as the library item to replace, or as a new item under its display
        /// name in the library folder given, with the keywords, and gives back the saved
        /// definition, which carries the item's identifier.
        /// </summary>
        /// <param name="libraryItem">The library item to save as, or the folder to save in.</param>
        /// <param name="keywords">The keywords of the item.</param>
        /// <param name="libraryManager">The library manager to save with.</param>
        /// <param name="savedAs">The definition as saved.</param>
        internal void SaveAs(LibraryItem libraryItem, IList<string> keywords, LibraryManager libraryManager, out DataFunctionDefinition savedAs)
        {
            Robustness.ValidateArgumentNotNull("libraryItem", libraryItem);
            Robustness.ValidateArgumentNotNull("libraryManager", libraryManager);
            InternalLibraryManager internalManager = libraryManager.InternalLibraryManager;
            bool inFolder = libraryItem.ItemType == LibraryItemType.Folder;
            bool asUpdate = libraryItem.Id != Guid.Empty && !inFolder;
            LibraryEntry entry = asUpdate
                ? internalManager.GetEntry(libraryItem.Id, LibraryEntry.Fields.Default | LibraryEntry.Fields.Properties)
                : LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.DataFunction), inFolder ? libraryItem.Id : libraryItem.ParentId, inFolder ? this.displayName : libraryItem.Title, this.description);
            LibraryEntry saved = this.SaveToEntry(internalManager, entry, keywords, asUpdate);
            var builder = new DataFunctionDefinitionBuilder(this);
            builder.LibraryIdentifier = saved.Id;
            savedAs = builder.Build();
        }

        private LibraryEntry SaveToEntry(InternalLibraryManager libraryManager, LibraryEntry entry, IList<string> keywords, bool asUpdate)
        {
            entry.Description = this.description;
            if (keywords != null)
            {
                entry.Properties.SetProperty(LibraryPropertyCollection.KeywordsKey, new List<string>(keywords));
            }

            entry.Properties.SetProperty(CanBeUsedWithoutDocumentPropertyKey, new List<string> { this.CanBeUsedWithoutDocument ? "true" : "false" });
            return libraryManager.Save(entry, stream => this.Save(stream), LibraryEntry.Fields.Default, asUpdate);
        }

        private static bool TryGetScriptLanguage(TypeIdentifier serviceType, out ScriptFunctionDefinitionLanguage language)
        {
            foreach (ScriptFunctionDefinitionLanguage candidate in Enum.GetValues(typeof(ScriptFunctionDefinitionLanguage)))
            {
                if (ToServiceType(candidate) == serviceType)
                {
                    language = candidate;
                    return true;
                }
            }

            language = default(ScriptFunctionDefinitionLanguage);
            return false;
        }

        private static ScriptFunctionDefinitionInputAllowedDataType ToAllowedDataType(DataType type)
        {
            foreach (ScriptFunctionDefinitionInputAllowedDataType candidate in Enum.GetValues(typeof(ScriptFunctionDefinitionInputAllowedDataType)))
            {
                if (ToDataType(candidate) == type)
                {
                    return candidate;
                }
            }

            throw ExceptionHelper.InvalidOperation("Invalid data type {0}.", type);
        }

        /// <summary>
        /// Tells whether the function can be run when loading data in the present context: each
        /// mandatory table or column input needs an open document with an in-memory (not
        /// external) data table to bind to, the function must have an output, and where only one
        /// result can be taken, exactly one output.
        /// </summary>
        /// <param name="dataTablesExist">Whether the document holds a data table that is not external.</param>
        /// <param name="needsExactlyOneOutput">Whether only one output can be taken (no multiple selection).</param>
        /// <param name="documentExists">Whether a document with data is open.</param>
        /// <param name="reason">Why the function cannot be used, or null when it can.</param>
        /// <returns><c>true</c> if the function can be used; otherwise <c>false</c>.</returns>
        internal bool IsUsableForLoad(bool dataTablesExist, bool needsExactlyOneOutput, bool documentExists, out string reason)
        {
            reason = null;
            bool tablesAvailable = documentExists && dataTablesExist;
            foreach (InputParameter input in this.inputParameters)
            {
                if (input.IsOptional || tablesAvailable)
                {
                    continue;
                }

                if (input.ParameterType == ParameterType.Table)
                {
                    reason = Properties.Resources.DataFunctionUnusableReasonMandatoryTable;
                    return false;
                }

                if (input.ParameterType == ParameterType.Column)
                {
                    reason = Properties.Resources.DataFunctionUnusableReasonMandatoryColumns;
                    return false;
                }
            }

            if (this.outputParameters.Count == 0)
            {
                reason = Properties.Resources.DataFunctionUnusableReasonAtLeastOneOutput;
                return false;
            }

            if (needsExactlyOneOutput && this.outputParameters.Count != 1)
            {
                reason = Properties.Resources.DataFunctionUnusableReasonNeedExactlyOneOutput;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches the given columns, by position, to the required input parameters; each of them
        /// must take a single column of a data type it allows. Returns the matched parameters, or
        /// an empty list when the number of required parameters differs from the number of columns
        /// or a pair does not match.
        /// </summary>
        internal IList<InputParameter> CanBeAppliedToNInputColumnsWithOneColumn(IList<DataColumn> inputColumns)
        {
            var required = this.inputParameters.Where(p => !p.IsOptional).ToList();
            if (required.Count != inputColumns.Count)
            {
                return new List<InputParameter>();
            }

            for (int i = 0; i < required.Count; i++)
            {
                if (required[i].ParameterType != ParameterType.Column || !required[i].IsAllowedDataType(inputColumns[i].DataType))
                {
                    return new List<InputParameter>();
                }
            }

            return required;
        }

        /// <summary>
        /// Tells whether the function can run with one column of the given data type bound to all
        /// its required inputs and all its outputs added as columns: there is at least one required
        /// input, each takes a column of that data type, and every output is a column or a table.
        /// </summary>
        internal bool CanBeAppliedToSingleColumnWithColumnsOutputted(DataType dataType)
        {
            var required = this.inputParameters.Where(p => !p.IsOptional).ToList();
            return required.Count > 0
                && required.All(p => p.ParameterType == ParameterType.Column && p.IsAllowedDataType(dataType))
                && this.outputParameters.Count > 0
                && this.outputParameters.All(p => p.ParameterType != ParameterType.Value);
        }

        /// <summary>
        /// Tells whether the data function stored in a library entry can not be opened in the
        /// present context: true, with the reason, when its definition can not be loaded or when
        /// <see cref="IsUsableForLoad"/> refuses it.
        /// </summary>
        /// <param name="libraryFunctionDefinitions">Loads the definition of the entry.</param>
        /// <param name="libraryEntry">The library entry of the data function.</param>
        /// <param name="dataTablesExist">Whether the document holds a data table that is not external.</param>
        /// <param name="needsExactlyOneOutput">Whether only one output can be taken (no multiple selection).</param>
        /// <param name="documentExists">Whether a document with data is open.</param>
        /// <param name="disabledReason">Why the function can not be opened, or null when it can.</param>
        /// <returns><c>true</c> if the function can not be opened; otherwise <c>false</c>.</returns>
        internal static bool TryGetOpenDisabledReason(ILibraryFunctionDefinitions libraryFunctionDefinitions, LibraryEntry libraryEntry, bool dataTablesExist, bool needsExactlyOneOutput, bool documentExists, out string disabledReason)
        {
            if (!libraryFunctionDefinitions.TryLoadFunctionDefinition(libraryEntry, out var functionDefinition, out var exception))
            {
                disabledReason = exception?.Message;
                return true;
            }

            return !functionDefinition.IsUsableForLoad(dataTablesExist, needsExactlyOneOutput, documentExists, out disabledReason);
        }

        /// <summary>Gets the function name.</summary>
        public string FunctionName { [ApiVersion("3.1.0")] get { return this.functionName; } }

        /// <summary>Gets the type of service that executes the function.</summary>
        public TypeIdentifier ServiceType { [ApiVersion("3.1.0")] get { return this.serviceType; } }

        /// <summary>Gets the input parameters.</summary>
        public ImmutableList<InputParameter> InputParameters { [ApiVersion("3.1.0")] get { return this.inputParameters; } }

        /// <summary>Gets the output parameters.</summary>
        public ImmutableList<OutputParameter> OutputParameters { [ApiVersion("3.1.0")] get { return this.outputParameters; } }

        /// <summary>Gets the description.</summary>
        public string Description { [ApiVersion("3.1.0")] get { return this.description; } }

        /// <summary>Gets the display name.</summary>
        public string DisplayName { [ApiVersion("3.1.0")] get { return this.displayName; } }

        /// <summary>Gets the settings of the service type; keys ignore case.</summary>
        public ImmutableDictionary<string, string> Settings { [ApiVersion("3.1.0")] get { return this.settings; } }

        /// <summary>Gets a value indicating whether results of the function may be cached.</summary>
        public bool AllowCaching { [ApiVersion("3.1.0")] get { return this.allowCaching; } }

        /// <summary>Gets the library identifier; <see cref="Guid.Empty"/> when not from the library.</summary>
        public Guid LibraryIdentifier { [ApiVersion("3.2.0")] get { return this.libraryIdentifier; } }

        /// <summary>Gets a value indicating whether the function was loaded from or saved to the library.</summary>
        public bool HasLibraryIdentifier { [ApiVersion("3.2.0")] get { return this.libraryIdentifier != Guid.Empty; } }

        /// <summary>Gets the category.</summary>
        public DataFunctionCategory Category { [ApiVersion("12.1.0")] get { return this.category; } }

        /// <summary>Gets the file name of the custom icon, or null.</summary>
        internal string CustomIconName => this.customIconName;

        /// <summary>Gets the custom icon SVG image data, or null.</summary>
        internal byte[] CustomIcon => this.customIcon;

        /// <summary>Gets the trust approval of the script.</summary>
        internal ScriptTrustApproval TrustApproval => this.trustApproval;

        /// <summary>
        /// The function name of the definitions that methods build to run a DALDATRO script
        /// written inside an expression.
        /// </summary>
        private const string InlinedDaldatroFunctionName = "InternalDaldatroCall";

        /// <summary>
        /// Gets a value indicating whether the function is a DALDATRO script written inside an
        /// expression; those definitions keep the function name as display name.
        /// </summary>
        internal bool IsInlinedDaldatroScript => this.IsDaldatroScript && this.functionName == InlinedDaldatroFunctionName && this.displayName == this.functionName;

        /// <summary>
        /// Gets a value indicating whether the function runs an expression function: a DALDATRO
        /// call built from an expression whose display name is the expression function's name.
        /// </summary>
        internal bool IsExpressionFunction => this.IsDaldatroScript && this.functionName == InlinedDaldatroFunctionName && this.displayName != this.functionName;

        /// <summary>Gets a value indicating whether the function is an R script.</summary>
        internal bool IsRScript => this.serviceType == DataFunctionExecutorTypeIdentifiers.RScriptExecutor;

        /// <summary>Gets a value indicating whether the function is a DALDATRO script.</summary>
        internal bool IsDaldatroScript => this.serviceType == DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor;

        /// <summary>
        /// Gets a value indicating whether the function must be approved or trusted before it runs:
        /// every function but the built-in information link and connector ones, which run no user code.
        /// </summary>
        internal bool RequiresTrustToExecute =>
            this.serviceType != DataFunctionExecutorTypeIdentifiers.InformationLinkExecutor
            && this.serviceType != DataFunctionExecutorTypeIdentifiers.ConnectorImportExecutor
            && this.serviceType != DataFunctionExecutorTypeIdentifiers.ConnectorInDbExecutor;

        /// <summary>
        /// Gets the script of the function, if its settings hold one.
        /// </summary>
        internal bool TryGetScript(out string script)
        {
            return this.settings.TryGetValue(DataFunctionConstants.ScriptKey, out script);
        }

        /// <summary>
        /// Creates an unapproved trust approval whose hash is computed from the script in the
        /// settings (an empty script when there is none).
        /// </summary>
        internal static ScriptTrustApproval CreateScriptTrustApprovalFromSettings(IDictionary<string, string> settings)
        {
            string script = null;
            if (settings != null)
            {
                settings.TryGetValue(DataFunctionConstants.ScriptKey, out script);
            }

            return ScriptTrustApproval.CreateUntrustedFromHashInput(script ?? string.Empty);
        }

        /// <summary>
        /// Creates a copy of this definition carrying an approval by the current user.
        /// </summary>
        internal DataFunctionDefinition CreateWithAdditionalApprovalForCurrentUser()
        {
            return this.WithTrustApproval(this.trustApproval.WithAdditionalApproval());
        }

        /// <summary>
        /// Creates a copy of this definition without the current user's approval.
        /// </summary>
        internal DataFunctionDefinition CreateWithRevokedApprovalForCurrentUser()
        {
            return this.WithTrustApproval(this.trustApproval.WithRevokedApproval());
        }

        private DataFunctionDefinition WithTrustApproval(ScriptTrustApproval approval)
        {
            return new DataFunctionDefinition(
                this.functionName, this.serviceType, this.inputParameters, this.outputParameters, this.description,
                this.displayName, this.settings, this.allowCaching, this.libraryIdentifier, approval, this.category,
                this.customIconName, this.customIcon, this.createdProgrammatically);
        }

        /// <summary>
        /// Adds the parts of the definition that decide the function's result to the hash.
        /// </summary>
        internal void AddToHashValueBuilder(HashValueBuilder hashValueBuilder)
        {
            hashValueBuilder.Add(this.functionName);
            hashValueBuilder.Add(this.serviceType.Name);
            foreach (KeyValuePair<string, string> pair in this.settings)
            {
                hashValueBuilder.Add(pair.Key ?? string.Empty);
                hashValueBuilder.Add(pair.Value ?? string.Empty);
            }

            foreach (InputParameter inputParameter in this.inputParameters)
            {
                inputParameter.AddToHashValueBuilder(hashValueBuilder);
            }

            foreach (OutputParameter outputParameter in this.outputParameters)
            {
                outputParameter.AddToHashValueBuilder(hashValueBuilder);
            }
        }

        /// <summary>
        /// Adds the definition's name, description, caching, script (when asked for) and
        /// parameters to the data history.
        /// </summary>
        /// <param name="builder">The history to add to.</param>
        /// <param name="includeScript">Whether the script text is added.</param>
        internal void GenerateDataHistory(DataHistoryBuilder builder, bool includeScript)
        {
            builder.AddDetail(Properties.Resources.DataTableHistory_FunctionName, this.displayName);
            builder.AddDetail(Properties.Resources.DataTableHistory_Description, this.description);
            builder.AddDetail(Properties.Resources.DataTableHistory_Caching, this.allowCaching ? Properties.Resources.Yes : Properties.Resources.No);
            string script;
            if (includeScript && this.TryGetScript(out script))
            {
                builder.AddDetail(Properties.Resources.DataTableHistory_Script, script);
            }

            DataHistoryBuilder inputs = builder.AddDetailGroup(Properties.Resources.DataTableHistory_InputParameters);
            foreach (InputParameter inputParameter in this.inputParameters)
            {
                inputParameter.AddDataHistoryInformation(inputs.AddUnnamedItem());
            }

            DataHistoryBuilder outputs = builder.AddDetailGroup(Properties.Resources.DataTableHistory_OutputParameters);
            foreach (OutputParameter outputParameter in this.outputParameters)
            {
                outputParameter.AddDataHistoryInformation(outputs.AddUnnamedItem());
            }
        }

        #region Loading

        /// <summary>
        /// Loads a data function definition from the library.
        /// </summary>
        /// <param name="libraryItem">The library item of the data function.</param>
        /// <param name="libraryManager">The library manager to read it with.</param>
        [ApiVersion("3.2.0")]
        public static DataFunctionDefinition Load(LibraryItem libraryItem, LibraryManager libraryManager)
        {
            Robustness.ValidateArgumentNotNull("libraryManager", libraryManager);
            return Load(libraryItem, libraryManager.InternalLibraryManager);
        }

        /// <summary>
        /// Loads a data function definition from the library.
        /// </summary>
        /// <param name="libraryItem">The library item of the data function.</param>
        /// <param name="libraryManager">The library manager to read it with.</param>
        internal static DataFunctionDefinition Load(LibraryItem libraryItem, InternalLibraryManager libraryManager)
        {
            Robustness.ValidateArgumentNotNull("libraryItem", libraryItem);
            Robustness.ValidateArgumentNotNull("libraryManager", libraryManager);
            return Load(libraryManager.GetEntry(libraryItem.Id, LibraryEntry.Fields.Default), libraryManager, null);
        }

        /// <summary>
        /// Loads a data function definition from a library entry; its content is the XML that
        /// <see cref="Save(XmlDocument)"/> writes.
        /// </summary>
        internal static DataFunctionDefinition Load(LibraryEntry libraryEntry, InternalLibraryManager libraryManager, ScriptTrustService scriptTrustService)
        {
            Robustness.ValidateArgumentNotNull("libraryEntry", libraryEntry);
            Robustness.ValidateArgumentNotNull("libraryManager", libraryManager);
            LibraryEntryRedirector redirector = LibraryEntryRedirector.CreateForLibraryEntry(libraryManager, libraryEntry.Id);
            XmlDocument document = new XmlDocument();
            string path = libraryManager.LoadContent(libraryEntry);
            try
            {
                document.Load(path);
            }
            catch (XmlException ex)
            {
                throw new LibraryException("The library item is not a valid data function definition.", ex);
            }
            finally
            {
                InternalIOUtilities.TryDeleteFile(path);
            }

            return FromXml(document, redirector, libraryEntry.Id);
        }

        /// <summary>
        /// Reads a definition from the XML that <see cref="Save(XmlDocument)"/> writes.
        /// </summary>
        internal static DataFunctionDefinition FromXml(XmlDocument document, LibraryEntryRedirector redirector, Guid libraryIdentifier)
        {
            XPathNavigator root = document.CreateNavigator().SelectSingleNode("DataFunctionDefinition");
            if (root == null)
            {
                throw new LibraryException("The library item is not a valid data function definition.");
            }

            string functionName = ReadString(root, "FunctionName");
            string serviceTypeName = ReadString(root, "ServiceType");
            DataFunctionDefinitionBuilder builder = new DataFunctionDefinitionBuilder(functionName, ToServiceType(serviceTypeName));
            builder.DisplayName = ReadString(root, "DisplayName") ?? functionName;
            builder.Description = ReadString(root, "Description") ?? string.Empty;
            builder.AllowCaching = !"false".Equals(ReadString(root, "AllowCaching"), StringComparison.OrdinalIgnoreCase);
            string categoryName = ReadString(root, "Category");
            if (!string.IsNullOrEmpty(categoryName) && categoryName != DataFunctionCategory.Custom.Name)
            {
                builder.Category = DataFunctionCategory.FromName(categoryName);
            }

            string iconName = ReadString(root, "CustomIconName");
            string iconData = ReadString(root, "CustomIconData");
            if (!string.IsNullOrEmpty(iconName) && !string.IsNullOrEmpty(iconData))
            {
                builder.SetCustomIcon(iconName, Convert.FromBase64String(iconData));
            }

            foreach (XPathNavigator settingNode in root.Select("Settings/*"))
            {
                builder.Settings[settingNode.Name] = redirector.RedirectIdentifiersInText(settingNode.Value);
            }

            foreach (XPathNavigator inputNode in root.Select("InputParameters/InputParameter"))
            {
                builder.InputParameters.Add(new InputParameter(inputNode, redirector));
            }

            foreach (XPathNavigator outputNode in root.Select("OutputParameters/OutputParameter"))
            {
                builder.OutputParameters.Add(new OutputParameter(outputNode));
            }

            string storedIdentifier = ReadString(root, "LibraryIdentifier");
            builder.LibraryIdentifier = libraryIdentifier == Guid.Empty && !string.IsNullOrEmpty(storedIdentifier) ? new Guid(storedIdentifier) : libraryIdentifier;
            builder.CreatedProgrammatically = false;
            return builder.Build();
        }

        /// <summary>
        /// Writes the definition as the XML that <see cref="FromXml"/> reads.
        /// </summary>
        internal XmlDocument Save(XmlDocument xmlDocument)
        {
            XmlElement root = xmlDocument.CreateElement("DataFunctionDefinition");
            xmlDocument.AppendChild(root);
            AddField(xmlDocument, root, "FunctionName", this.functionName);
            AddField(xmlDocument, root, "ServiceType", this.serviceType.Name);
            AddField(xmlDocument, root, "DisplayName", this.displayName);
            AddField(xmlDocument, root, "Description", this.description);
            AddField(xmlDocument, root, "AllowCaching", this.allowCaching ? "true" : "false");
            AddField(xmlDocument, root, "Category", this.category.Name);
            AddField(xmlDocument, root, "LibraryIdentifier", this.libraryIdentifier.ToString());
            if (this.customIcon != null)
            {
                AddField(xmlDocument, root, "CustomIconName", this.customIconName);
                AddField(xmlDocument, root, "CustomIconData", Convert.ToBase64String(this.customIcon));
            }

            XmlElement settingsElement = xmlDocument.CreateElement("Settings");
            foreach (KeyValuePair<string, string> pair in this.settings)
            {
                AddField(xmlDocument, settingsElement, pair.Key, pair.Value);
            }

            root.AppendChild(settingsElement);
            XmlElement inputs = xmlDocument.CreateElement("InputParameters");
            foreach (InputParameter inputParameter in this.inputParameters)
            {
                XmlElement element = xmlDocument.CreateElement("InputParameter");
                inputParameter.Save(xmlDocument, element);
                inputs.AppendChild(element);
            }

            root.AppendChild(inputs);
            XmlElement outputs = xmlDocument.CreateElement("OutputParameters");
            foreach (OutputParameter outputParameter in this.outputParameters)
            {
                XmlElement element = xmlDocument.CreateElement("OutputParameter");
                outputParameter.Save(xmlDocument, element);
                outputs.AppendChild(element);
            }

            root.AppendChild(outputs);
            return xmlDocument;
        }

        /// <summary>
        /// Loads a definition from a script function definition file (.sfd).
        /// </summary>
        /// <param name="stream">The file's content.</param>
        [ApiVersion("5.0.0")]
        public static DataFunctionDefinition LoadScriptFile(Stream stream)
        {
            Robustness.ValidateArgumentNotNull("stream", stream);
            ScriptFunctionDefinition file = (ScriptFunctionDefinition)new XmlSerializer(typeof(ScriptFunctionDefinition)).Deserialize(stream);
            DataFunctionDefinitionBuilder builder = new DataFunctionDefinitionBuilder(file.Name ?? string.Empty, ToServiceType(file.Language));
            builder.DisplayName = file.Name ?? string.Empty;
            builder.Description = file.Description ?? string.Empty;
            builder.AllowCaching = file.AllowCaching;
            builder.Settings[DataFunctionConstants.ScriptKey] = file.Script ?? string.Empty;
            if (!string.IsNullOrEmpty(file.Category) && file.Category != DataFunctionCategory.Custom.Name)
            {
                builder.Category = DataFunctionCategory.FromName(file.Category);
            }

            if (!string.IsNullOrEmpty(file.CustomIconName) && !string.IsNullOrEmpty(file.CustomIconData))
            {
                builder.SetCustomIcon(file.CustomIconName, Convert.FromBase64String(file.CustomIconData));
            }

            foreach (ScriptFunctionDefinitionInput input in file.Input ?? new ScriptFunctionDefinitionInput[0])
            {
                IEnumerable<DataType> allowed = (input.AllowedDataType ?? new ScriptFunctionDefinitionInputAllowedDataType[0]).Select(ToDataType);
                builder.InputParameters.Add(new InputParameter(input.Name, input.DisplayName ?? input.Name, ToParameterType(input.Type.ToString()), input.Description ?? string.Empty, input.IsOptional, new Dictionary<string, string>(), allowed));
            }

            foreach (ScriptFunctionDefinitionOutput output in file.Output ?? new ScriptFunctionDefinitionOutput[0])
            {
                builder.OutputParameters.Add(new OutputParameter(output.Name, output.DisplayName ?? output.Name, ToParameterType(output.Type.ToString()), output.Description ?? string.Empty, new Dictionary<string, string>()));
            }

            builder.CreatedProgrammatically = false;
            builder.TrustApproval = string.IsNullOrEmpty(file.ApprovalStamp) && string.IsNullOrEmpty(file.AdditionalApprovalStamps)
                ? CreateScriptTrustApprovalFromSettings(builder.Settings)
                : ScriptTrustApproval.CreateApprovedFromHashInput(file.Script ?? string.Empty, file.ApprovalStamp, file.AdditionalApprovalStamps ?? string.Empty);
            return builder.Build();
        }

        private static TypeIdentifier ToServiceType(ScriptFunctionDefinitionLanguage language)
        {
            switch (language)
            {
                case ScriptFunctionDefinitionLanguage.SPlus:
                    return DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor;
                case ScriptFunctionDefinitionLanguage.DALDATRO:
                    return DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor;
                case ScriptFunctionDefinitionLanguage.MATLAB:
                    return DataFunctionExecutorTypeIdentifiers.MatlabScriptExecutor;
                case ScriptFunctionDefinitionLanguage.SAS:
                    return DataFunctionExecutorTypeIdentifiers.SasScriptExecutor;
                case ScriptFunctionDefinitionLanguage.R:
                    return DataFunctionExecutorTypeIdentifiers.RScriptExecutor;
                case ScriptFunctionDefinitionLanguage.Python:
                    return DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor;
                default:
                    throw ExceptionHelper.InvalidOperation("Invalid script language {0}.", language);
            }
        }

        private static TypeIdentifier ToServiceType(string name)
        {
            TypeIdentifier[] known =
            {
                DataFunctionExecutorTypeIdentifiers.SPlusExecutor, DataFunctionExecutorTypeIdentifiers.SPlusScriptExecutor,
                DataFunctionExecutorTypeIdentifiers.RExecutor, DataFunctionExecutorTypeIdentifiers.RScriptExecutor,
                DataFunctionExecutorTypeIdentifiers.SasScriptExecutor, DataFunctionExecutorTypeIdentifiers.MatlabScriptExecutor,
                DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor, DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor,
            };
            return known.FirstOrDefault(t => t.Name == name) ?? new TypeIdentifier(name ?? string.Empty, name ?? string.Empty, string.Empty);
        }

        private static ParameterType ToParameterType(string type)
        {
            return (ParameterType)Enum.Parse(typeof(ParameterType), type);
        }

        private static DataType ToDataType(ScriptFunctionDefinitionInputAllowedDataType type)
        {
            switch (type)
            {
                case ScriptFunctionDefinitionInputAllowedDataType.String: return DataType.String;
                case ScriptFunctionDefinitionInputAllowedDataType.Bool: return DataType.Boolean;
                case ScriptFunctionDefinitionInputAllowedDataType.Integer: return DataType.Integer;
                case ScriptFunctionDefinitionInputAllowedDataType.Decimal: return DataType.Currency;
                case ScriptFunctionDefinitionInputAllowedDataType.Date: return DataType.Date;
                case ScriptFunctionDefinitionInputAllowedDataType.Time: return DataType.Time;
                case ScriptFunctionDefinitionInputAllowedDataType.DateTime: return DataType.DateTime;
                case ScriptFunctionDefinitionInputAllowedDataType.TimeSpan: return DataType.TimeSpan;
                case ScriptFunctionDefinitionInputAllowedDataType.Long: return DataType.LongInteger;
                case ScriptFunctionDefinitionInputAllowedDataType.Float: return DataType.SingleReal;
                case ScriptFunctionDefinitionInputAllowedDataType.Double: return DataType.Real;
                case ScriptFunctionDefinitionInputAllowedDataType.Binary: return DataType.Binary;
                default: throw ExceptionHelper.InvalidOperation("Invalid data type {0}.", type);
            }
        }

        private static string ReadString(XPathNavigator root, string name)
        {
            XPathNavigator node = root.SelectSingleNode(name);
            return node == null ? null : node.Value;
        }

        private static void AddField(XmlDocument xmlDocument, XmlNode rootNode, string nodeName, string value)
        {
            XmlElement element = xmlDocument.CreateElement(nodeName);
            element.InnerText = value ?? string.Empty;
            rootNode.AppendChild(element);
        }

        #endregion

        /// <inheritdoc />
        public override string ToString()
        {
            return Localization.FormatInvariant("{0} ({1})", this.functionName, this.serviceType.Name);
        }

        #region Script trust

        string IScriptTrustIdentity.Hash => this.trustApproval.Hash;

        bool IScriptTrustIdentity.IsPythonScript => this.serviceType == DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor;

        bool IScriptTrustIdentity.IsRScript => this.IsRScript;

        bool IScriptTrustIdentity.IsDaldatroScript => this.IsDaldatroScript;

        bool IScriptTrustIdentity.IsBuiltInDataFunction => false;

        string IScriptTrustIdentity.LanguageName => this.serviceType.DisplayName;

        string IScriptTrustIdentity.Name => this.displayName;

        ScriptTrustService.ScriptType IScriptTrustIdentity.ScriptType => ScriptTrustService.ScriptType.OldScripts;

        string IApprovedScriptTrustIdentity.ApprovalStamp => this.trustApproval.ApprovalStamp;

        IEnumerable<string> IApprovedScriptTrustIdentity.AdditionalApprovalStamps => this.trustApproval.AdditionalApprovalStamps;

        bool IApprovedScriptTrustIdentity.CreatedProgrammatically => this.createdProgrammatically;

        bool IApprovedScriptTrustIdentity.IgnoreTrustCheck(IImmutablePreferences preferences) => false;

        #endregion

        #region Serialization

        /// <summary>
        /// The definition is persisted as the XML that <see cref="Save(XmlDocument)"/> writes
        /// (the parameters persist themselves as XML), with the approval stamps beside it; the
        /// library redirector of the context is applied to identifiers in the settings.
        /// </summary>
        private DataFunctionDefinition(SerializationInfo info, StreamingContext context)
            : this(FromSerializationInfo(info, context))
        {
        }

        private static DataFunctionDefinition FromSerializationInfo(SerializationInfo info, StreamingContext context)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(info.GetString("Definition"));
            LibraryEntryRedirector redirector = LibraryEntryRedirector.GetRedirector(context) ?? new LibraryEntryRedirector();
            DataFunctionDefinition loaded = FromXml(document, redirector, Guid.Empty);
            string script;
            loaded.TryGetScript(out script);
            string approvalStamp = info.GetString("ApprovalStamp") ?? string.Empty;
            ScriptTrustApproval approval = string.IsNullOrEmpty(approvalStamp) && string.IsNullOrEmpty(info.GetString("AdditionalApprovalStamps"))
                ? CreateScriptTrustApprovalFromSettings(loaded.settings)
                : ScriptTrustApproval.CreateApprovedFromHashInput(script ?? string.Empty, approvalStamp, info.GetString("AdditionalApprovalStamps") ?? string.Empty);
            return loaded.WithTrustApproval(approval);
        }

        /// <inheritdoc />
        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Definition", this.Save(new XmlDocument()).OuterXml);
            info.AddValue("ApprovalStamp", this.trustApproval.ApprovalStamp);
            info.AddValue("AdditionalApprovalStamps", this.trustApproval.AdditionalApprovalStampsJoined);
        }

        #endregion
    }
}
