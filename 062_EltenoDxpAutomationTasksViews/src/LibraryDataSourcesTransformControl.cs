/*
 * A Windows Forms editor for a task that maps library data sources to replacement connection
 * strings and certificate-encrypted passwords. The constructor fills a certificate list,
 * UpdateControlsCore copies the model's certificate subject, library folder and transformations
 * into the controls, and the event handlers write user changes back through SaveChangesAndNotify.
 * Loading an export archive reads meta-data.xml, walks its library-item tree to collect data
 * source paths and ids, then reads each matching entry across the archive's split parts and
 * replaces the model's transformations and the map of original values. The Editing flag is set
 * false around programmatic grid and text changes so that UpdateDataSourcesGui and the certificate
 * and connection string handlers ignore the events those changes raise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using log4net;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Automation.Tasks.Views.Dialogs;
using Elteno.Dxp.Automation.Tasks.Views.SubControls;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

// Disable obsolete warning since referenced code will be changed at the same time
#pragma warning disable 0618
namespace Elteno.Dxp.Automation.Tasks.Views
{
    /// <summary>
    /// A task editing view for the Library Data Source Transform Task.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class LibraryDataSourcesTransformControl : BaseTasksControl
    {
        /// <summary>
        /// Index of the grid's path cell; a row is mapped back to its model transformation by
        /// building a DataSourceTransformationSource from this cell's value, so the cell must
        /// always hold the exact path.
        /// </summary>
        private const int NameCellIdx = 0;
        /// <summary>
        /// An archive whose name ends with this suffix is treated as the first of a numbered split
        /// set, and GetAllZipFiles probes for the following parts beside it.
        /// </summary>
        private const string Part0Suffix = ".part0.zip";
        /// <summary>
        /// Name of the archive entry that describes the library tree; GetExportMetadataFile opens
        /// it from the first archive only.
        /// </summary>
        private const string MetainfFilePath = "meta-data.xml";
        /// <summary>
        /// Shown in the read-only password box in place of any stored password, so password text is
        /// never displayed.
        /// </summary>
        private const string PasswordMask = "********";

        /// <summary>
        /// Passed to X509Utilities.ListCertificates while the certificate list is built.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(LibraryDataSourcesTransformControl));

        /// <summary>
        /// Represents data from the XML of a data source in the library.
        /// Used for populating the view with the current values as they are defined in the metadata beeing loaded.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
        private class SourceDataSourceData
        {
            /// <summary>The connection string</summary>
            internal string Url { get; set; }

            /// <summary>The plain text user name</summary>
            internal string UserName { get; set; }

            /// <summary>Whether the data source has an encrypted password</summary>
            internal bool Password { get; set; }
        }

        /// <summary>
        ///  Represents a data source file stored in the zip file.
        /// </summary>
        [DoNotUseOutsideAssembly]
        [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
        private class DataSourceFileInfo
        {
            /// <summary>
            /// Pairs the slash-separated library path built by CollectDataSources with the item id
            /// that LoadDataSources matches against archive entry names. The class has no equality
            /// override, so a HashSet of these compares by reference and keeps entries with equal
            /// values.
            /// </summary>
            internal DataSourceFileInfo(string path, string id)
            {
                Path = path;
                Id = id;
            }

            internal string Path { get; set; }

            internal string Id { get; set; }
        }

        /// <summary>
        /// Keyed by certificate subject; the combo box items are these keys, so a selected item
        /// string indexes straight back to its certificate.
        /// </summary>
        private readonly SortedDictionary<string, X509Certificate2> certificatesMap = new SortedDictionary<string, X509Certificate2>();
        /// <summary>
        /// Original URL and user name of each data source read from the last loaded archive.
        /// LoadDataSources replaces the whole map; sources without an entry get no row tooltip and
        /// cannot have their connection string reset.
        /// </summary>
        private SortedDictionary<DataSourceTransformationSource, SourceDataSourceData> dataSourceData =
            new SortedDictionary<DataSourceTransformationSource, SourceDataSourceData>();
        /// <summary>
        /// The task being edited; it is null when the parameterless constructor is used, and the
        /// Editing property handles that case.
        /// </summary>
        private readonly LibraryDataSourcesTransformTask model;
        /// <summary>
        /// URL of the selected row's original data, or empty; ConnectionStringTextBoxTextChanged
        /// enables the reset button only when this is non-empty and differs from the text box.
        /// </summary>
        private string originalConnectionString = string.Empty;
        /// <summary>
        /// Backing field for Editing; it starts true so handlers respond unless a caller suppresses
        /// them.
        /// </summary>
        private bool editing = true;

        // used to keep track of whether editing is ongoing without relying on the model.
        // Model is unreliable in two cases:
        //   1) Runtime editor where the model have been cloned for each call to a control
        //   2) When multiple configuration views are shown at the same time, changes in one configuration view might change the model of the others, in which case the model is out of sync with the other controls

        private bool Editing
        {
            // With a model, reads and writes take its lock, so views sharing one model instance
            // never read the flag while another writes it; with no model the field is used
            // directly.
            get
            {
                if (model == null)
                {
                    return editing;
                }
                lock (model)
                {
                    return editing;
                }
            }
            set
            {
                if (model == null)
                {
                    editing = value;
                    return;
                }
                lock (model)
                {
                    editing = value;
                }
            }
        }
        /// <summary>
        /// Certificate used to encrypt new passwords; null when none is chosen or the stored
        /// subject is not installed, which disables the password controls in UpdateDataSourcesGui.
        /// </summary>
        private X509Certificate2 selectedCertificate;
        /// <summary>
        /// Model transformation for the single selected row. UpdateDataSourcesGui sets it and
        /// ClearTransformationSelectionFields clears it; the edit, change password and connection
        /// string handlers write through it.
        /// </summary>
        private DataSourceTransformation selectedTransformation = null;
        /// <summary>
        /// Grid row that goes with selectedTransformation; the edit and reset handlers read or
        /// update its path cell.
        /// </summary>
        private DataGridViewRow selectedDataSourceRow = null;
        /// <summary>
        /// Reader bound by the last load that found a metadata entry; the next such load closes it
        /// before replacing it.
        /// </summary>
        private ZipReader metadataZipFile;
        /// <summary>
        /// Container created in InitializeComponent that owns the error provider and is disposed in
        /// Dispose.
        /// </summary>
        private IContainer components;
        private Label certificateLabel;
        private Label libraryFolderRootLabel;
        private Button libraryFolderBrowseButton;
        private TextBox libraryFolderTextBox;
        private Panel transformationPanel;
        private TextBox passwordTextBox;
        private Label passwordLabel;
        private TextBox connectionStringTextBox;
        private Label connectionStringLabel;
        private Button dsRemoveButton;
        private Button dsEditButton;
        private Button dsAddButton;
        private DataGridView dataSourcesGridView;
        private Label dataSourcesLabel;
        private OpenFileDialog openImportFileDialog;
        private Button dsLoadButton;
        private ComboBox certificateComboBox;
        private InformationErrorProvider errorProvider;
        private Button changePasswordButton;
        private DataGridViewTextBoxColumn dsPathColumn;
        private Button connectionStringResetButton;
        private Button passwordResetButton;

        /// <summary>
        /// Constructs a new <see cref="LibraryDataSourcesTransformControl"/>.
        /// To be used by the runtime editors.
        /// </summary>
        public LibraryDataSourcesTransformControl() {
            // Must run first, because it creates the combo box and error provider used below.
            InitializeComponent();

            // Fill combo box with certificates:
            Editing = false; // prevent event handler from triggering smart reloads WHILE building the view
            // Several certificates can share a subject; only the first one listed is kept, since
            // the combo box shows subjects and each must map to exactly one certificate.
            foreach (X509Certificate2 certificate in X509Utilities.ListCertificates(true, true, Log))
            {
                if (!certificatesMap.ContainsKey(certificate.Subject))
                {
                    certificatesMap[certificate.Subject] = certificate;
                }
            }
            // Items are added only when at least one certificate exists; otherwise the combo box
            // stays empty.
            if (certificatesMap.Count > 0)
            {
                certificateComboBox.Items.AddRange(certificatesMap.Keys.ToArray<object>());
            }
            Editing = true;
            // The error stays on the label until a certificate is chosen or UpdateControlsCore
            // finds the model's stored subject among the items.
            errorProvider.SetError(certificateLabel, Properties.Resources.NoX509CertificateSelected);
        }

        /// <summary>
        /// Constructs a new <see cref="LibraryDataSourcesTransformControl"/>.
        /// To be used by the design time editors.
        /// </summary>
        public LibraryDataSourcesTransformControl(LibraryDataSourcesTransformTask model)
            : this() {
            // The model is assigned after the chained constructor has run, so the Editing writes
            // made there took the unlocked path.
            this.model = model;
        }

        /// <inheritdoc />
        protected override void UpdateControlsCore() {
            base.UpdateControlsCore();

            // With no stored subject the combo box selection and the error from the constructor
            // are left unchanged.
            if (!string.IsNullOrEmpty(model.Cert))
            {
                // make sure that the stored certificate subject exists 
                string key = null;
                // Ordinal string comparison of each subject against the stored one; the first
                // exact match wins.
                foreach (string entry in certificateComboBox.Items)
                {
                    if (entry == model.Cert)
                    {
                        key = entry;
                        break;
                    }
                }

                if (key != null)
                {
                    // The stored subject is installed: its certificate becomes the encryption
                    // certificate and the error is cleared.
                    selectedCertificate = certificatesMap[key];
                    errorProvider.SetError(certificateLabel, string.Empty);
                    certificateComboBox.SelectedItem = key;
                }
                else
                {
                    // The stored subject is not installed: the error names it, nothing is
                    // selected, and the password controls become disabled because
                    // selectedCertificate is null.
                    selectedCertificate = null;
                    errorProvider.SetError(certificateLabel, Localization.Format(Elteno.Dxp.Automation.Tasks.Properties.Resources.JobFileX509CertificateSubjectNotFound, model.Cert));
                    certificateComboBox.SelectedIndex = -1;
                }
            }

            libraryFolderTextBox.Text = model.LibraryFolder ?? string.Empty;
            // Browsing the library needs an online application; offline, the folder can still be
            // typed.
            var online = CommonView.IsOnline(EditingContext.Application);
            libraryFolderBrowseButton.Enabled = online;

            // Apply the current transformation by adding them to the grid
            try
            {
                // Rows are rebuilt with events suppressed. UpdateDataSourcesGui returns at once
                // while Editing is false, so the selection refresh is done after the rows are
                // rebuilt.
                Editing = false;
                // Rows are cleared and the selection fields reset before the model's
                // transformations are added again, so the grid mirrors the model exactly.
                if (dataSourcesGridView.Rows.Count > 0)
                {
                    dataSourcesGridView.Rows.Clear();
                }
                ClearTransformationSelectionFields();
                // A null transformation list leaves the grid empty.
                if (model.DataSourceTransformations != null)
                {
                    foreach (DataSourceTransformation t in model.DataSourceTransformations)
                    {
                        AddToDataSourcesGrid(t);
                    }
                }
            }
            finally
            {
                // Restored in finally so a failure while adding rows cannot leave the handlers
                // permanently disabled.
                Editing = true;
            }
            // A single refresh after the rebuild sets the buttons and text boxes from the
            // resulting selection.
            UpdateDataSourcesGui();
        }

        #region dsLoad helpers

        /// <summary>
        /// Returns firstZipFile alone unless filePath ends with the part-0 suffix (ordinal,
        /// case-sensitive). For "x.part0.zip" the base is "x", and x.part1.zip, x.part2.zip and so
        /// on are added until the first missing number, so a gap ends the list.
        /// </summary>
        private static List<FileInfo> GetAllZipFiles(string filePath, FileInfo firstZipFile)
        {
            var files = new List<FileInfo> { firstZipFile };
            if (filePath.EndsWith(Part0Suffix, StringComparison.Ordinal))
            {
                // LastIndexOf strips only the final suffix, so any earlier occurrence of the same
                // text in the path is kept.
                string baseFilePath = filePath.Substring(0, filePath.LastIndexOf(Part0Suffix, StringComparison.Ordinal));
                for (int i = 1; ; i++)
                {
                    var file = new FileInfo(baseFilePath + ".part" + i + ".zip");
                    if (!file.Exists)
                    {
                        break;
                    }
                    files.Add(file);
                }
            }
            return files;
        }

        /// <summary>
        /// Opens the metadata entry from the reader; the caller closes the returned stream.
        /// </summary>
        private static Stream GetExportMetadataFile(ZipReader zipFile)
        {
            // Retrieve the meta info file
            return zipFile.Stream4Entry(MetainfFilePath);
        }

        /// <summary>
        /// Recursively searches the XML file for all data source paths.
        /// </summary>
        /// <param name="metadataFile">The meta-data.xml file</param>
        /// <returns>All data source library paths whose type is data source and theirs corresponding Ids</returns>
        /// <exception cref="ZipException">In case of malformed XML</exception>
        private static HashSet<DataSourceFileInfo> FindDataSources(Stream metadataFile)
        {
            try
            {
                // Any failure, whether from loading the XML or from the structure checks in
                // CollectDataSources, is rethrown as a ZipException with the original as its inner
                // exception.
                XmlDocument metadataXml = SafeXmlHelper.LoadXmlDocument(metadataFile);
                var dataSources = new HashSet<DataSourceFileInfo>();
                // The walk starts at the document element with an empty path and depth 0.
                CollectDataSources(metadataXml.DocumentElement, string.Empty, 0, dataSources);
                return dataSources;
            }
            catch (Exception ex)
            {
                throw new ZipException("Illegal XML", ex);
            }
        }

        /// <summary>
        /// Recursively navigates meta-data.xml file and finds all the datasources in it.
        /// </summary>
        /// <param name="element">The current XML element</param>
        /// <param name="parentPath">The current path</param>
        /// <param name="depth">The current depth</param>
        /// <param name="dataSources">All the discovered data sources</param>
        /// <exception cref="System.Xml.XmlException">In case of an unexpected structure</exception>
        private static void CollectDataSources(XmlElement element, string parentPath, int depth, HashSet<DataSourceFileInfo> dataSources)
        {
            // Verify structure as close as we can
            if (element.LocalName != "library-item")
            {
                // Every node visited, including the root, must be a library-item element; anything
                // else aborts the whole walk.
                throw new XmlException("Expected <library-item ...> but got <" + element.LocalName + ">");
            }

            string title = null;
            string id = null;
            XmlNode children = null;
            bool isDataSource = false;
            bool isFolder = false;
            // Scans the direct children once to pick up id, title, item type and the children
            // container.
            foreach (XmlNode node in element.ChildNodes)
            {
                var childElement = node as XmlElement;
                if (node.LocalName == "id")
                {
                    // A second id is rejected once a non-empty one has been read, as is an id node
                    // that is not an element.
                    if (string.IsNullOrEmpty(id) && childElement != null)
                    {
                        id = childElement.InnerText;
                    }
                    else
                    {
                        throw new XmlException(MultipleXmlElementsFound("id"));
                    }
                    continue;
                }
                if (node.LocalName == "title")
                {
                    if (string.IsNullOrEmpty(title) && childElement != null)
                    {
                        title = childElement.InnerText;
                    }
                    else
                    {
                        throw new XmlException(MultipleXmlElementsFound("title"));
                    }
                    continue;
                }
                // The type comes from the label under item-type; more than one label throws, and
                // if several item-type nodes appear the last one decides.
                if (node.LocalName == "item-type")
                {
                    string typeLabel = null;
                    foreach (XmlNode c in node.ChildNodes)
                    {
                        if (c.LocalName == "label")
                        {
                            if (string.IsNullOrEmpty(typeLabel))
                            {
                                typeLabel = ((XmlElement)c).InnerText;
                            }
                            else
                            {
                                throw new XmlException(MultipleXmlElementsFound("label"));
                            }
                        }
                    }

                    // Ordinal, case-sensitive match; an item with a missing or other label is
                    // neither a data source nor a folder.
                    isDataSource = "datasource".Equals(typeLabel, StringComparison.Ordinal);
                    isFolder = "folder".Equals(typeLabel, StringComparison.Ordinal);
                    continue;
                }

                if (node.LocalName == "children")
                {
                    if (children == null)
                    {
                        children = node;
                    }
                    else
                    {
                        throw new XmlException(MultipleXmlElementsFound("children"));
                    }
                }
            }

            // A folder needs a title because it becomes a path segment for everything below it.
            if (isFolder && string.IsNullOrEmpty(title))
            {
                throw new XmlException(MissingOrEmptyXmlElement("title"));
            }

            // Only items whose parent path is still empty (the root and the items directly under
            // it) may lack an id; deeper items must have one.
            if (string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(parentPath))
            {
                throw new XmlException(MissingOrEmptyXmlElement("id"));
            }

            if (isDataSource)
            {
                // Path is the parent path plus "/" plus the title. For example, a data source
                // "Sales" in folder "Shared" under the root gets "Shared/Sales", while one placed
                // directly under the root gets "/Sales".
                dataSources.Add(new DataSourceFileInfo(parentPath + "/" + title, id));
            }

            if (children != null)
            {
                foreach (XmlNode n in children.ChildNodes)
                {
                    var childElement = n as XmlElement;
                    if (childElement != null)
                    {
                        string childParentPath;
                        if (isFolder)
                        {
                            // The root folder (depth 0) adds no segment; deeper folders append
                            // their title. Non-folder items pass their parent path on unchanged.
                            childParentPath = depth == 0 ? parentPath : (string.IsNullOrEmpty(parentPath) ? title : parentPath + "/" + title);
                        }
                        else
                        {
                            childParentPath = parentPath;
                        }

                        // Recursion goes as deep as the library tree, visiting each element child
                        // of the children container.
                        CollectDataSources(childElement, childParentPath, depth + 1, dataSources);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the data source file entry of a zip file.
        /// </summary>
        /// <param name="zipFileEntry">The data source file entry</param>
        /// <returns>The datasources data</returns>
        /// <exception cref="XmlException">In case of problems with the file format</exception>
        private static SourceDataSourceData LoadDataSource(Stream zipFileEntry)
        {
            string connectionUrl = null;
            string user = null;
            // The entry is parsed as one XML document whose element must exist.
            XmlDocument dataSourceXml = SafeXmlHelper.LoadXmlDocument(zipFileEntry);

            if (dataSourceXml.DocumentElement == null)
            {
                throw new XmlException("XmlDocument.DocumentElement is null.");
            }

            // Only connection-pool children of the document element are scanned, and user and
            // connection-url may each appear at most once across all of them.
            foreach (XmlNode node in dataSourceXml.DocumentElement.ChildNodes)
            {
                if (node.LocalName == "connection-pool")
                {
                    foreach (XmlNode c in node.ChildNodes)
                    {
                        if (c.LocalName == "user")
                        {
                            if (user != null)
                            {
                                throw new XmlException(MultipleXmlElementsFound("user"));
                            }
                            user = c.InnerText; // May be modified below
                        }
                        else if (c.LocalName == "connection-url")
                        {
                            if (connectionUrl != null)
                            {
                                throw new XmlException(MultipleXmlElementsFound("connection-url"));
                            }
                            connectionUrl = c.InnerText;
                        }
                    }
                }
            }

            // A data source without a connection URL is rejected, which aborts the whole load.
            if (string.IsNullOrEmpty(connectionUrl))
            {
                throw new XmlException(MissingOrEmptyXmlElement("connection-url"));
            }

            // The user name is stored as Base64, and each decoded byte becomes one char of the
            // same value: bytes 0x41 0x42 give "AB".
            if (!string.IsNullOrEmpty(user)) // Convert binary user name back to a string
            {
                try
                {
                    byte[] userUtf8Bytes = Convert.FromBase64String(user);
                    var buf = new char[userUtf8Bytes.Length];
                    for (int i = 0; i < userUtf8Bytes.Length; i++)
                    {
                        buf[i] = (char)userUtf8Bytes[i];
                    }

                    user = new string(buf);
                }
                catch (FormatException ex)
                {
                    // Bad Base64 is reported as an XmlException carrying the same message.
                    throw new XmlException(ex.Message);
                }
            }

            // With Password false, UpdateDataSourcesGui shows an empty password box for loaded
            // sources until a new password is set.
            return new SourceDataSourceData { Url = connectionUrl, UserName = user, Password = false };  // Ignore potentially encrypted passwords in original DXP file
        }

        private static string MultipleXmlElementsFound(string localName)
        {
            return "Multiple <" + localName + ">s found";
        }

        private static string MissingOrEmptyXmlElement(string localName)
        {
            return "Missing or empty <" + localName + ">";
        }

        #endregion

        #region dsLoad model updater

        /// <summary>
        /// Using the selected import file finds all the data sources from the file and add them to the grid view.
        /// The method will load all data sources in the import file that exists in the zip file.
        /// </summary>
        private void LoadDataSources(HashSet<DataSourceFileInfo> dataSources, String zipFileName) {

            // Maps each id to its path info; if two entries share an id, the later one in set
            // iteration replaces the earlier.
            var idMapping = new Dictionary<string, DataSourceFileInfo>();
            foreach (var info in dataSources)
            {
                idMapping[info.Id] = info;
            }

            // Dictionary can hold many data sources and target tuples at a time
            var unsavedNewDataSources = new SortedList<DataSourceTransformationSource, DataSourceTransformationTarget>();
            // Results go into these local collections first and are applied only after every part
            // has been read, so a failure while reading leaves the model, grid and original-values
            // map unchanged. A source found in more than one part keeps the last one read.
            var unsavedNewDataSourceData = new SortedDictionary<DataSourceTransformationSource, SourceDataSourceData>();

            var openFfzipFile = new FileInfo(zipFileName);
            // Every part is opened by name, including the first, and each entry whose name equals
            // a collected id is read as data source XML.
            foreach(FileInfo file in GetAllZipFiles(zipFileName, openFfzipFile)) {
                Stream zipStream;
                try {
                    zipStream = file.OpenRead();
                }
                catch(Exception ex) {
                    // An open failure is wrapped in a ZipException; parts already processed have
                    // been closed by then.
                    throw new ZipException("Unable to to open " + file, ex);
                }

                ZipReader zip = null;
                try {
                    zip = new ZipReader(zipStream);

                    foreach(string entryName in zip.GetEntries()) {

                        if(idMapping.ContainsKey(entryName)) {
                            Stream zipFileEntry = zip.Stream4Entry(entryName);
                            try {
                                var source = new DataSourceTransformationSource(idMapping[entryName].Path);
                                SourceDataSourceData dataSourceData = LoadDataSource(zipFileEntry);
                                DataSourceTransformationTarget target = DataSourceTransformationTarget.CreateEmpty();

                                target.ConnectionString = dataSourceData.Url ?? string.Empty;
                                unsavedNewDataSources[source] = target;
                                unsavedNewDataSourceData[source] = dataSourceData;
                            }
                            finally {
                                // The entry stream is closed even when LoadDataSource throws.
                                zipFileEntry.Close();
                            }
                        }
                    }
                }
                finally {
                    // The reader and then its underlying stream are closed for each part before
                    // the next one is opened.
                    if(zip != null) {
                        zip.Close();
                    }
                    zipStream.Close();
                }
            }

            // Update model
            Editing = false;
            try {
                if(dataSourcesGridView.Rows.Count > 0) {
                    dataSourcesGridView.Rows.Clear();
                }
                // The original-values map is replaced before rows are added, so
                // AddToDataSourcesGrid builds tooltips from the newly loaded URLs and user names.
                ClearTransformationSelectionFields();

                // Apply any newly loaded datasources
                dataSourceData = unsavedNewDataSourceData;

                // First, update the model at once
                var transformations = new List<DataSourceTransformation>(unsavedNewDataSources.Count);
                // Rows are added in the sorted order of sources, and the new list replaces the
                // model's transformations outright, discarding earlier mappings that the archive
                // does not contain.
                foreach(var sourceTarget in unsavedNewDataSources) {
                    var t = new DataSourceTransformation(sourceTarget.Key, sourceTarget.Value);
                    transformations.Add(t);
                    // Second, update the grid one-by-one
                    AddToDataSourcesGrid(t);
                }
                // And trigger model modified event later
                model.DataSourceTransformations = transformations;
            }
            finally {
                Editing = true;
            }
            // Refresh once after Editing is restored, since the call would return immediately
            // while it was false.
            UpdateDataSourcesGui();
        }
        #endregion

        #region GUI updaters

        private void UpdateDataSourcesGui() {
            // Returns at once while events are suppressed; every caller that suppresses them calls
            // this again afterwards.
            if(!Editing) {
                return;
            }
            if(dataSourcesGridView.SelectedRows.Count == 0) {
                ClearTransformationSelectionFields();
            }
            // Remove works on any non-empty selection.
            dsRemoveButton.Enabled = dataSourcesGridView.SelectedRows.Count != 0;

            // Must select exactly one data source to be able to edit it
            dsEditButton.Enabled = dataSourcesGridView.SelectedRows.Count == 1;

            // One selected row: look up its transformation and original data, then set button
            // states and text boxes from them.
            if(dataSourcesGridView.SelectedRows.Count == 1) {
                selectedDataSourceRow = dataSourcesGridView.SelectedRows[0];

                DataSourceTransformationSource selectedSource =
                    new DataSourceTransformationSource((string)selectedDataSourceRow.Cells[NameCellIdx].Value);

                selectedTransformation = model.GetTransformationWithSource(selectedSource);
                DataSourceTransformationTarget selectedTarget = selectedTransformation.Transformation;
                SourceDataSourceData originalData;
                // Original data exists only for sources from the last loaded archive.
                if(dataSourceData.TryGetValue(selectedSource, out originalData)) {
                    originalConnectionString = originalData.Url ?? string.Empty;
                }
                else {
                    originalData = null;
                    originalConnectionString = string.Empty;
                }

                connectionStringTextBox.Enabled = true;
                // Reset is offered only when an original exists and the current connection string
                // differs from it.
                connectionStringResetButton.Enabled = originalData != null && selectedTarget.ConnectionString != originalData.Url;
                // Passwords are encrypted with the chosen certificate, so the password controls
                // need one.
                passwordTextBox.Enabled = selectedCertificate != null;
                changePasswordButton.Enabled = selectedCertificate != null;
                // A non-null password is an override that can be cleared back to the original.
                passwordResetButton.Enabled = selectedCertificate != null && originalData != null && selectedTarget.Password != null;

                // Update textboxes now.  Swallow potential events physically
                Editing = false;
                // Events are suppressed so setting the text box does not write the displayed value
                // back into the model.
                try {
                    connectionStringTextBox.Text = selectedTarget.ConnectionString;

                    // A null password means no override, and the mask appears only if the original
                    // was flagged as encrypted; a non-null empty string shows blank, and anything
                    // else shows the mask.
                    if(selectedTarget.Password != null) {
                        passwordTextBox.Text = string.IsNullOrEmpty(selectedTarget.Password) ? string.Empty : PasswordMask;
                    }
                    else {
                        passwordTextBox.Text = (originalData != null && originalData.Password) ? PasswordMask : string.Empty;
                    }
                }
                finally {
                    Editing = true;
                }
            }
            else {
                // With zero or several rows selected, the editors are disabled and emptied.
                connectionStringTextBox.Enabled = false;
                connectionStringResetButton.Enabled = false;
                passwordTextBox.Enabled = false;
                changePasswordButton.Enabled = false;
                passwordResetButton.Enabled = false;

                connectionStringTextBox.Text = string.Empty;
                passwordTextBox.Text = string.Empty;
            }
        }

        /// <summary>
        /// Adds one row for the transformation and returns its index so callers can select it. When
        /// original data exists, every cell gets a tooltip such as "Shared/Sales", "URL:  …" and
        /// "User: …" on three lines.
        /// </summary>
        private int AddToDataSourcesGrid(DataSourceTransformation t) {
            string path = t.DataSource.Path;
            var cellArray = new object[] { path, null };
            SourceDataSourceData originalData;
            StringBuilder tooltipStringBuilder;
            if(dataSourceData.TryGetValue(t.DataSource, out originalData)) {
                tooltipStringBuilder = new StringBuilder(1024);
                tooltipStringBuilder.Append(path).Append('\n');
                tooltipStringBuilder.Append("URL:  " + originalData.Url).Append('\n');
                tooltipStringBuilder.Append("User: " + originalData.UserName);
            }
            else {
                tooltipStringBuilder = null;
            }

            int rowIdx = dataSourcesGridView.Rows.Add(cellArray);
            DataGridViewRow row = dataSourcesGridView.Rows[rowIdx];
            if(tooltipStringBuilder != null) {
                string toolTip = tooltipStringBuilder.ToString();
                foreach(DataGridViewCell cell in row.Cells) {
                    cell.ToolTipText = toolTip;
                }
            }
            return rowIdx;
        }
        #endregion

        /// <summary>
        /// Removes the selected data sources from the grid view.
        /// </summary>
        private void RemoveSelectedDataSources() {
            // Events are suppressed so removing rows does not trigger a refresh for each
            // intermediate selection.
            Editing = false;
            try {
                // Copy for modification
                var selectionCopy = new List<DataGridViewRow>(dataSourcesGridView.SelectedRows.Count);
                // SelectedRows changes as rows are removed, so it is copied before the loop.
                foreach(DataGridViewRow row in dataSourcesGridView.SelectedRows) {
                    selectionCopy.Add(row);
                }

                // Remove from model and view
                foreach(DataGridViewRow row in selectionCopy) {
                    // The model entry is found by the row's path cell, then the row is removed.
                    var sourceToRemove = new DataSourceTransformationSource((string)row.Cells[NameCellIdx].Value);
                    model.RemoveTransformationWithSource(sourceToRemove);
                    dataSourcesGridView.Rows.Remove(row);
                }

                ClearTransformationSelectionFields();
            }
            finally {
                Editing = true;
            }

            UpdateDataSourcesGui();
        }

        /// <summary>
        /// Clears only the selection fields; text boxes and buttons follow on the next
        /// UpdateDataSourcesGui.
        /// </summary>
        private void ClearTransformationSelectionFields() {
            selectedTransformation = null;
            selectedDataSourceRow = null;
            originalConnectionString = string.Empty;
        }

        /// <summary>
        /// Clears every override password so that none encrypted with the previous certificate
        /// remains; it runs inside the certificate change so both happen as one model change.
        /// </summary>
        private void ResetAllPasswords() {
            if(model.DataSourceTransformations != null) {
                foreach(DataSourceTransformation t in model.DataSourceTransformations) {
                    if(t.Transformation != null) {
                        t.Transformation.Password = null;
                    }
                }
            }
        }

        #region Event Handlers

        private void CertificateComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            if (Editing)
            {
                // Picking the subject already stored changes nothing.
                if(certificateComboBox.SelectedItem.ToString() == model.Cert) {
                    return; // No difference
                }
                // When the model already names a certificate, the user must confirm, because
                // changing it clears all passwords.
                if(!string.IsNullOrEmpty(model.Cert)) {
                    DialogResult dr = MessageBoxUtilities.ShowLocalized(
                        this,
                        ((Extension.Task)this.model).Title,
                        MessageBoxButtons.YesNo,
                        MessageBoxDefaultButton.Button2,
                        MessageBoxIcon.Exclamation,
                        Properties.Resources.AllPasswordsWillBeLostDialogMessage);
                    // On refusal, the previous selection is restored with events suppressed so the
                    // restore does not re-enter this handler.
                    if(dr != DialogResult.Yes) {
                        try {
                            Editing = false;
                            if(this.selectedCertificate != null) {
                                this.certificateComboBox.SelectedItem = this.selectedCertificate.Subject;
                            }
                            else {
                                this.certificateComboBox.SelectedIndex = -1;
                            }
                            return;
                        }
                        finally {
                            Editing = true;
                        }
                    }
                }
                // Stores the subject, looks up its certificate and clears all passwords as one
                // notified change.
                SaveChangesAndNotify(this.model, m => {
                    m.Cert = this.certificateComboBox.SelectedItem.ToString();
                    this.selectedCertificate = this.certificatesMap[m.Cert];
                    this.ResetAllPasswords();
                });
                // Clears the missing or unselected certificate error once a valid choice is saved.
                if(!string.IsNullOrEmpty(this.errorProvider.GetError(this.certificateLabel))) {
                    this.errorProvider.SetError(this.certificateLabel, string.Empty);
                }
                // Refresh so password controls follow the new certificate.
                this.UpdateDataSourcesGui();
            }
        }

        private void LibraryPathTextBoxTextChanged(object sender, EventArgs e)
        {
            // Runs on every text change, including the one made by UpdateControlsCore, because
            // there is no Editing check here.
            SaveChangesAndNotify(model, m => m.LibraryFolder = libraryFolderTextBox.Text);
        }

        private void LibraryFolderBrowseButtonClick(object sender, EventArgs e)
        {
            string path = libraryFolderTextBox.Text;
            // Browsing starts at the folder matching the typed path; setting the trimmed result
            // fires the text handler, which saves it to the model.
            var folder = Common.GetLibraryItemFromPath(EditingContext.Application, path, LibraryItemType.Folder);
            var browsedFolder = CommonView.BrowseForLibraryItem(this, LibraryItemType.Folder, folder, EditingContext.Application);
            if (browsedFolder != null)
            {
                libraryFolderTextBox.Text = browsedFolder.Path.Trim();
            }
        }

        private void DsAddButtonClick(object sender, EventArgs e) {
            // The dialog gets the model and the typed folder; on OK, a transformation with an
            // empty target is added to the model and its row becomes the only selection.
            using(var addDataSourceDialog = new LibraryDsTransformAddDataSourceDialog(model, libraryFolderTextBox.Text)) {
                const DialogResult userSelectionAsOk = DialogResult.OK;
                if(addDataSourceDialog.ShowDialog(this) == userSelectionAsOk) {
                    DataSourceTransformationSource dataSource = addDataSourceDialog.Result;

                    // Create a default transformation for new transformation
                    var t = new DataSourceTransformation(dataSource, DataSourceTransformationTarget.CreateEmpty());

                    SaveChangesAndNotify(model, m => m.Add(t));

                    // Swallow events while updating ui
                    Editing = false;
                    try {
                        int rowIdx = AddToDataSourcesGrid(t);
                        dataSourcesGridView.ClearSelection();
                        // Selection is set with events suppressed, and the single refresh
                        // afterwards enables editing of the new row.
                        dataSourcesGridView.Rows[rowIdx].Selected = true;
                    }
                    finally {
                        Editing = true;
                    }
                    UpdateDataSourcesGui();
                }
            }
        }

        private void DsEditButtonClick(object sender, EventArgs e)
        {
            // Relies on selectedTransformation, which is set because this button is enabled only
            // with exactly one selected row.
            using (var dialog = new LibraryDsTransformAddDataSourceDialog(this.selectedTransformation.DataSource, this.model, this.libraryFolderTextBox.Text))
            {
                const DialogResult userSelectionAsOk = DialogResult.OK;
                if (dialog.ShowDialog(this) == userSelectionAsOk)
                {
                    var editResult = dialog.Result;

                    try
                    {
                        this.Editing = false;
                        // Assign copies the dialog result into the existing source object, so the
                        // model entry keeps its identity; the path cell is then updated so later
                        // lookups by path find it.
                        this.SaveChangesAndNotify(this.model, c => this.selectedTransformation.DataSource.Assign(editResult));

                        this.selectedDataSourceRow.Cells[NameCellIdx].Value = editResult.Path;
                    }
                    finally
                    {
                        this.Editing = true;
                    }

                    this.UpdateDataSourcesGui();
                }
            }
        }

        private void DsRemoveButtonClick(object sender, EventArgs e)
        {
            // All selected rows are removed inside one notified change.
            SaveChangesAndNotify(model, m => this.RemoveSelectedDataSources());
        }

        private void DsLoadButtonClick(object sender, EventArgs e) {
            if(openImportFileDialog.ShowDialog() != DialogResult.OK) {
                return;
            }
            string exportFileName = openImportFileDialog.FileName;
            var file = new FileInfo(exportFileName);
            // Opens a stream
            Stream zipStream;
            // If the file cannot be opened, the load is dropped without a message.
            try {
                zipStream = file.OpenRead();
            }
            catch(IOException) {
                return;
            }
            catch(UnauthorizedAccessException) {
                return;
            }
            // The archive work runs through PerformLengthyTask; the first file's stream is used
            // only for the metadata, since LoadDataSources reopens every part by name.
            CommonView.PerformLengthyTask(
                () => {
                    Stream metaDataFile = null;
                    try {
                        var zipFile = new ZipReader(zipStream);
                        metaDataFile = GetExportMetadataFile(zipFile);
                        // No recognized error so far, bind the new zip file to this view
                        if(metadataZipFile != null) {
                            // The previous reader is closed only once the new archive has yielded
                            // its metadata entry.
                            metadataZipFile.Close();
                        }
                        metadataZipFile = zipFile;

                        // Process the now identified metadata file and fill in dataSources hash set
                        HashSet<DataSourceFileInfo> foundDataSources = FindDataSources(metaDataFile);

                        // Load data sources found in the metadata file one at the time 
                        // since each data source have its own file in the zip file
                        LoadDataSources(foundDataSources, exportFileName);
                        // LoadDataSources sets the model's list directly, so the change is
                        // announced here afterwards.
                        EditingContext.NotifyChange();
                    }
                    finally {
                        if(metaDataFile != null) {
                            metaDataFile.Close();
                        }
                    }
                }
            );
        }

        private void DsGridViewSelectionChanged(object sender, EventArgs e) {
            UpdateDataSourcesGui();
        }

        private void ConnectionStringTextBoxTextChanged(object sender, EventArgs e) {
            // Writes only when one row is selected and the change comes from the user, not from
            // UpdateDataSourcesGui or a model update.
            if(selectedTransformation != null && selectedTransformation.Transformation != null && !IsUpdating && Editing) {
                // Reset is enabled only when a non-empty original exists and the text differs:
                // with original "a", typing "ab" enables it and typing back "a" disables it.
                this.SaveChangesAndNotify(this.model, m => {
                    this.selectedTransformation.Transformation.ConnectionString = this.connectionStringTextBox.Text;
                    // Only enable button if the field has been modified from the original and the original is not empty
                    bool connStringModified =
                        !string.IsNullOrEmpty(originalConnectionString)
                        && originalConnectionString != this.connectionStringTextBox.Text;
                    this.connectionStringResetButton.Enabled = connStringModified;
                });
            }
        }

        private void ConnectionStringResetButtonClick(object sender, EventArgs e) {
            // The row's original URL is restored into the target; setting the text box then fires
            // the text handler, which saves the value through SaveChangesAndNotify when the text
            // actually changes.
            var source = new DataSourceTransformationSource((string)selectedDataSourceRow.Cells[NameCellIdx].Value);
            DataSourceTransformationTarget target = model.GetTransformationWithSource(source).Transformation;
            SourceDataSourceData originalData;
            if(dataSourceData.TryGetValue(source, out originalData)) {
                target.ConnectionString = originalData.Url ?? string.Empty;
            }

            connectionStringTextBox.Text = target.ConnectionString;
            UpdateDataSourcesGui();
        }

        private void ChangePasswordButtonClick(object sender, EventArgs e) {
            using(var changePassword = new ChangePasswordDialog()) {
                if(changePassword.ShowDialog(this) == DialogResult.OK) {
                    // The plain password is kept only in a local and is stored encrypted with the
                    // chosen certificate.
                    string password = changePassword.Password;
                    SaveChangesAndNotify(
                        this.model,
                        m => this.selectedTransformation.Transformation.Password = X509Utilities.Encrypt(password, this.selectedCertificate));
                    UpdateDataSourcesGui();
                }
            }
        }

        private void PasswordResetButtonClick(object sender, EventArgs e) {
            // Remove the old password
            var source = new DataSourceTransformationSource((string)selectedDataSourceRow.Cells[NameCellIdx].Value);
            // Clearing the password sets it to null rather than an empty string, which puts the
            // masked original back in the display if there is one. This change is made with a
            // change notification.
            SaveChangesAndNotify(model, m => m.GetTransformationWithSource(source).Transformation.Password = null);
            // The refresh shows the original's mask state and disables the password reset button,
            // now that the password is null again.
            UpdateDataSourcesGui();
        }

        #endregion

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container, which owns the error provider.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Generated code")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Generated code")]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LibraryDataSourcesTransformControl));
            this.certificateLabel = new System.Windows.Forms.Label();
            this.libraryFolderRootLabel = new System.Windows.Forms.Label();
            this.libraryFolderBrowseButton = new System.Windows.Forms.Button();
            this.libraryFolderTextBox = new System.Windows.Forms.TextBox();
            this.transformationPanel = new System.Windows.Forms.Panel();
            this.passwordResetButton = new System.Windows.Forms.Button();
            this.connectionStringResetButton = new System.Windows.Forms.Button();
            this.changePasswordButton = new System.Windows.Forms.Button();
            this.dsLoadButton = new System.Windows.Forms.Button();
            this.passwordTextBox = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.connectionStringTextBox = new System.Windows.Forms.TextBox();
            this.connectionStringLabel = new System.Windows.Forms.Label();
            this.dsRemoveButton = new System.Windows.Forms.Button();
            this.dsEditButton = new System.Windows.Forms.Button();
            this.dsAddButton = new System.Windows.Forms.Button();
            this.dataSourcesGridView = new System.Windows.Forms.DataGridView();
            this.dsPathColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataSourcesLabel = new System.Windows.Forms.Label();
            this.openImportFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.certificateComboBox = new System.Windows.Forms.ComboBox();
            this.errorProvider = new Elteno.Dxp.Automation.Tasks.Views.SubControls.InformationErrorProvider(this.components);
            this.transformationPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataSourcesGridView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            this.SuspendLayout();
            // 
            // certificateLabel
            // 
            resources.ApplyResources(this.certificateLabel, "certificateLabel");
            this.certificateLabel.Name = "certificateLabel";
            // 
            // libraryFolderRootLabel
            // 
            resources.ApplyResources(this.libraryFolderRootLabel, "libraryFolderRootLabel");
            this.libraryFolderRootLabel.Name = "libraryFolderRootLabel";
            // 
            // libraryFolderBrowseButton
            // 
            resources.ApplyResources(this.libraryFolderBrowseButton, "libraryFolderBrowseButton");
            this.libraryFolderBrowseButton.Name = "libraryFolderBrowseButton";
            this.libraryFolderBrowseButton.UseVisualStyleBackColor = true;
            this.libraryFolderBrowseButton.Click += new System.EventHandler(this.LibraryFolderBrowseButtonClick);
            // 
            // libraryFolderTextBox
            // 
            resources.ApplyResources(this.libraryFolderTextBox, "libraryFolderTextBox");
            this.libraryFolderTextBox.Name = "libraryFolderTextBox";
            this.libraryFolderTextBox.TextChanged += new System.EventHandler(this.LibraryPathTextBoxTextChanged);
            // 
            // transformationPanel
            // 
            resources.ApplyResources(this.transformationPanel, "transformationPanel");
            this.transformationPanel.Controls.Add(this.passwordResetButton);
            this.transformationPanel.Controls.Add(this.connectionStringResetButton);
            this.transformationPanel.Controls.Add(this.changePasswordButton);
            this.transformationPanel.Controls.Add(this.dsLoadButton);
            this.transformationPanel.Controls.Add(this.passwordTextBox);
            this.transformationPanel.Controls.Add(this.passwordLabel);
            this.transformationPanel.Controls.Add(this.connectionStringTextBox);
            this.transformationPanel.Controls.Add(this.connectionStringLabel);
            this.transformationPanel.Controls.Add(this.dsRemoveButton);
            this.transformationPanel.Controls.Add(this.dsEditButton);
            this.transformationPanel.Controls.Add(this.dsAddButton);
            this.transformationPanel.Controls.Add(this.dataSourcesGridView);
            this.transformationPanel.Controls.Add(this.dataSourcesLabel);
            this.transformationPanel.Name = "transformationPanel";
            // 
            // passwordResetButton
            // 
            resources.ApplyResources(this.passwordResetButton, "passwordResetButton");
            this.passwordResetButton.Name = "passwordResetButton";
            this.passwordResetButton.UseVisualStyleBackColor = true;
            this.passwordResetButton.Click += new System.EventHandler(this.PasswordResetButtonClick);
            // 
            // connectionStringResetButton
            // 
            resources.ApplyResources(this.connectionStringResetButton, "connectionStringResetButton");
            this.connectionStringResetButton.Name = "connectionStringResetButton";
            this.connectionStringResetButton.UseVisualStyleBackColor = true;
            this.connectionStringResetButton.Click += new System.EventHandler(this.ConnectionStringResetButtonClick);
            // 
            // changePasswordButton
            // 
            resources.ApplyResources(this.changePasswordButton, "changePasswordButton");
            this.changePasswordButton.Name = "changePasswordButton";
            this.changePasswordButton.UseVisualStyleBackColor = true;
            this.changePasswordButton.Click += new System.EventHandler(this.ChangePasswordButtonClick);
            // 
            // dsLoadButton
            // 
            resources.ApplyResources(this.dsLoadButton, "dsLoadButton");
            this.dsLoadButton.Name = "dsLoadButton";
            this.dsLoadButton.UseVisualStyleBackColor = true;
            this.dsLoadButton.Click += new System.EventHandler(this.DsLoadButtonClick);
            // 
            // passwordTextBox
            // 
            resources.ApplyResources(this.passwordTextBox, "passwordTextBox");
            this.passwordTextBox.Name = "passwordTextBox";
            this.passwordTextBox.ReadOnly = true;
            this.passwordTextBox.TabStop = false;
            // 
            // passwordLabel
            // 
            resources.ApplyResources(this.passwordLabel, "passwordLabel");
            this.passwordLabel.Name = "passwordLabel";
            // 
            // connectionStringTextBox
            // 
            resources.ApplyResources(this.connectionStringTextBox, "connectionStringTextBox");
            this.connectionStringTextBox.Name = "connectionStringTextBox";
            this.connectionStringTextBox.TextChanged += new System.EventHandler(this.ConnectionStringTextBoxTextChanged);
            // 
            // connectionStringLabel
            // 
            resources.ApplyResources(this.connectionStringLabel, "connectionStringLabel");
            this.connectionStringLabel.Name = "connectionStringLabel";
            // 
            // dsRemoveButton
            // 
            resources.ApplyResources(this.dsRemoveButton, "dsRemoveButton");
            this.dsRemoveButton.Name = "dsRemoveButton";
            this.dsRemoveButton.UseVisualStyleBackColor = true;
            this.dsRemoveButton.Click += new System.EventHandler(this.DsRemoveButtonClick);
            // 
            // dsEditButton
            // 
            resources.ApplyResources(this.dsEditButton, "dsEditButton");
            this.dsEditButton.Name = "dsEditButton";
            this.dsEditButton.UseVisualStyleBackColor = true;
            this.dsEditButton.Click += new System.EventHandler(this.DsEditButtonClick);
            // 
            // dsAddButton
            // 
            resources.ApplyResources(this.dsAddButton, "dsAddButton");
            this.dsAddButton.Name = "dsAddButton";
            this.dsAddButton.UseVisualStyleBackColor = true;
            this.dsAddButton.Click += new System.EventHandler(this.DsAddButtonClick);
            // 
            // dataSourcesGridView
            // 
            this.dataSourcesGridView.AllowUserToAddRows = false;
            this.dataSourcesGridView.AllowUserToDeleteRows = false;
            this.dataSourcesGridView.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dataSourcesGridView, "dataSourcesGridView");
            this.dataSourcesGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataSourcesGridView.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataSourcesGridView.ColumnHeadersVisible = false;
            this.dataSourcesGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dsPathColumn});
            this.dataSourcesGridView.Name = "dataSourcesGridView";
            this.dataSourcesGridView.ReadOnly = true;
            this.dataSourcesGridView.RowHeadersVisible = false;
            this.dataSourcesGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataSourcesGridView.SelectionChanged += new System.EventHandler(this.DsGridViewSelectionChanged);
            // 
            // dsPathColumn
            // 
            this.dsPathColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.dsPathColumn, "dsPathColumn");
            this.dsPathColumn.Name = "dsPathColumn";
            this.dsPathColumn.ReadOnly = true;
            // 
            // dataSourcesLabel
            // 
            resources.ApplyResources(this.dataSourcesLabel, "dataSourcesLabel");
            this.dataSourcesLabel.Name = "dataSourcesLabel";
            // 
            // openImportFileDialog
            // 
            resources.ApplyResources(this.openImportFileDialog, "openImportFileDialog");
            this.openImportFileDialog.SupportMultiDottedExtensions = true;
            // 
            // certificateComboBox
            // 
            resources.ApplyResources(this.certificateComboBox, "certificateComboBox");
            this.certificateComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.certificateComboBox.FormattingEnabled = true;
            this.certificateComboBox.Name = "certificateComboBox";
            this.certificateComboBox.SelectedValueChanged += new System.EventHandler(this.CertificateComboBoxSelectedValueChanged);
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // LibraryDataSourcesTransformControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.certificateComboBox);
            this.Controls.Add(this.transformationPanel);
            this.Controls.Add(this.libraryFolderBrowseButton);
            this.Controls.Add(this.libraryFolderTextBox);
            this.Controls.Add(this.libraryFolderRootLabel);
            this.Controls.Add(this.certificateLabel);
            this.Name = "LibraryDataSourcesTransformControl";
            this.transformationPanel.ResumeLayout(false);
            this.transformationPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataSourcesGridView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
