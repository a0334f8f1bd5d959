using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;

using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.ApplicationProfiler.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

using log4net;

namespace Elteno.Dxp.ApplicationProfiler
{
    /// <summary>
    /// This class holds the state of the model.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "There is not much to do to reduce the amount of coupling, this recommendation is just outdated wrt external crypography api.")]
    internal sealed class ApplicationProfilerModel
    {
        /// <summary>
        /// Logger for per-file test failures caught in Run's worker threads, and for the
        /// informational notes written when a login cannot be passed on to a subprocess.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ApplicationProfilerModel));

        /// <summary>
        /// Root folder for every temporary artifact of a run: local copies of analyses made by
        /// DownloadableFileLocal, the serialized settings files, and the per-test output
        /// directories, each a new GUID name beneath it. It is static because the nested download
        /// and helper classes use it too.
        /// </summary>
        private static readonly string TempPath = Path.Combine(ProductConstants.TempDirectory, "ApplicationProfiler");

        /// <summary>
        /// Run-wide cancellation flag, read only through IsCancelled with Interlocked. Zero means
        /// running; Run resets it to 0 at the start and increments it when the progress dialog is
        /// cancelled. Because it is static, every model instance and the nested RetryableFile
        /// helper see the same value, so a cancellation affects subprocess polling, column widening
        /// and file retries everywhere until the next Run resets it.
        /// </summary>
        private static long cancelFlag = 0;

        /// <summary>
        /// Guards HandleResults so that only one worker thread at a time reads, widens or appends
        /// to the shared .stdf result tables in TableOutputDirectory; without it, two tests
        /// finishing together could interleave rows in the same file.
        /// </summary>
        private readonly object lockObject = new object();
        /// <summary>
        /// Host application used for services (progress, connectivity, subprocess, library), for
        /// closing and opening the document in ShowAnalysis, and as the context passed to
        /// InputPathItem.FileCount and GetFiles.
        /// </summary>
        private readonly AnalysisApplication analysisApplication;
        /// <summary>
        /// Current settings. Reset and ApplyConfiguration replace the whole object, and every
        /// public property of the model reads or writes straight through to it, so there is no
        /// second copy to keep in sync.
        /// </summary>
        private Configuration configuration;


        /// <summary>
        /// Reset runs here so configuration is never null before any property or Run is used.
        /// </summary>
        public ApplicationProfilerModel(AnalysisApplication analysisApplication)
        {
            this.analysisApplication = analysisApplication;
            Reset();
        }

        /// <summary>
        /// Folder that receives the merged Prefix_&lt;table&gt;.stdf files written by HandleResults
        /// and that LoadTables scans later. Run creates it when it is missing; ShowAnalysis
        /// enumerates it without creating it.
        /// </summary>
        public string TableOutputDirectory
        {
            get { return configuration.TableOutputDirectory; }
            set { configuration.TableOutputDirectory = value; }
        }

        /// <summary>
        /// Table-name prefix. HandleResults writes each result table to Prefix_&lt;name&gt;.stdf,
        /// LoadTables names document tables Prefix_&lt;key&gt;, and ShowAnalysis uses it as the
        /// title of the main page. Example: with the default prefix, a result file Files.stdf is
        /// merged into ApplicationProfiler_Files.stdf.
        /// </summary>
        public string Prefix
        {
            get { return configuration.Prefix; }
            set { configuration.Prefix = value; }
        }

        /// <summary>
        /// Returns the live set, not a copy. Run enumerates it twice, once to count and once to
        /// process, and changing a HashSet during the second pass would make that foreach throw.
        /// </summary>
        public IEnumerable<InputPathItem> Inputs
        {
            get { return configuration.Inputs; }
        }

        /// <summary>
        /// Returns the live InputSettings object. Worker threads read it while Run is in progress
        /// (thread limit, save/reload, timeout, script paths), and TestFile reads the values when
        /// each test is prepared rather than once at the start of Run.
        /// </summary>
        public InputSettings GetInputSettings
        {
            get { return configuration.InputSettings; }
        }

        /// <summary>
        /// Restores every setting to the defaults set in the Configuration constructor and drops
        /// all inputs.
        /// </summary>
        public void Reset()
        {
            configuration = new Configuration();
        }

        /// <summary>
        /// Inputs is a HashSet, and no InputPathItem type shown overrides Equals or GetHashCode, so
        /// removal matches by reference: pass the same instance obtained from Inputs, not a new
        /// item with the same path.
        /// </summary>
        public void RemoveInput(InputPathItem item)
        {
            configuration.Inputs.Remove(item);
        }

        /// <summary>
        /// Each Add method wraps its argument in a new InputPathItem. Because set membership is by
        /// reference, adding the same path twice creates two entries, and Run then tests those
        /// files twice.
        /// </summary>
        public void AddLocalFolderInput(string path)
        {
            configuration.Inputs.Add(new LocalFolderItem(path));
        }

        public void AddLocalFileInput(string path)
        {
            configuration.Inputs.Add(new LocalFileItem(path));
        }

        /// <summary>
        /// Library inputs keep the GUID for lookup; the title is only what ToString returns, while
        /// the path used for reporting comes from the library entry in GetFiles.
        /// </summary>
        public void AddLibraryFileInput(string title, Guid guid)
        {
            configuration.Inputs.Add(new LibraryFileInputPathItem(title, guid));
        }

        public void AddLibraryFolderInput(string title, Guid guid)
        {
            configuration.Inputs.Add(new LibraryFolderInputPathItem(title, guid));
        }

        /// <summary>
        /// The pattern also serves as the item's title, so it is what ToString returns.
        /// </summary>
        public void AddLibrarySearchInput(string pattern)
        {
            configuration.Inputs.Add(new LibrarySearchInputPathItem(pattern));
        }

        /// <summary>
        /// Blocks until every test thread has finished, or, after cancellation, until each has been
        /// joined. Nothing is returned; the results accumulate in TableOutputDirectory through
        /// HandleResults, and ShowAnalysis reads them from there.
        /// </summary>
        public void Run()
        {
            // Clears any cancellation left over from an earlier run; otherwise the first
            // subprocess poll would see the old flag, kill the process and abort the test.
            Interlocked.Exchange(ref cancelFlag, 0);

            // Make sure the output directory exists
            if (!Directory.Exists(TableOutputDirectory))
            {
                // HandleResults writes merged tables here from the worker threads, so the folder
                // has to exist before any test starts.
                Directory.CreateDirectory(TableOutputDirectory);
            }

            // First count all files
            int fileCount = 0;
            // The up-front count serves only to label progress as 'n / total'. For folder and
            // library inputs it runs the same directory scan or library query that GetFiles runs
            // again below.
            foreach (InputPathItem item in Inputs)
            {
                fileCount += item.FileCount(analysisApplication);
            }

            // Now process
            int currentFileNumber = 0;
            // Tracks started test threads. The progress callback reads and prunes it; once
            // ExecuteWithProgress returns, Run joins and clears it. runStartTime goes into every
            // TestSettings of this run, so all of their results carry the same RunStartTime.
            List<Thread> processes = new List<Thread>();
            var runStartTime = DateTime.Now;
            // If the user cancels, CheckCancel throws CanceledException out of
            // ExecuteWithProgress. The catch below then increments cancelFlag, so workers still
            // running kill their subprocess trees at the next 500 ms poll, stop widening tables
            // and abandon file retries before the joins that follow.
            try
            {
                // The outer progress scope labels the whole run; the nested subtask below carries
                // the per-file download and test messages.
                analysisApplication.GetService<ProgressService>().ExecuteWithProgress(Resources.ApplicationProfilerModel_ProgressTitle_Application_Profiler, string.Empty, () =>
                {
                    ProgressService.CurrentProgress.ExecuteSubtask(string.Empty, () =>
                    {
                        foreach (InputPathItem item in Inputs)
                        {
                            // GetFiles yields lazily, so library lookups for a folder or a search
                            // happen as the loop advances rather than all at once.
                            foreach (DownloadableFile downloadableFile in item.GetFiles(analysisApplication))
                            {
                                // Checked once per file, so cancellation is noticed between
                                // downloads even when no thread slot has to be waited for.
                                ProgressService.CurrentProgress.CheckCancel();

                                // The counter is capped at fileCount so the label never exceeds
                                // the total when GetFiles yields more files than FileCount
                                // counted, for example when a file appears in a local folder
                                // between the two scans: with fileCount 5, a sixth file is still
                                // shown as 5 / 5.
                                currentFileNumber++;
                                // In case a throw was missed and currentFileNumber increased too much.
                                currentFileNumber = currentFileNumber >= fileCount ? fileCount : currentFileNumber;
                                // Throttles concurrency. While the list holds as many threads as
                                // MaxTestThreads allows, the loop waits in 500 ms steps and prunes
                                // finished threads until a slot frees. A thread is only added
                                // after this wait, so for a positive limit the list never grows
                                // past it; with a limit of 4, the fifth file is neither downloaded
                                // nor started until one of the first four threads has ended.
                                while (processes.Count == GetInputSettings.MaxTestThreads)
                                {
                                    ProgressService.CurrentProgress.CheckCancel();

                                    // Wait until system is free.
                                    processes.RemoveAll(p => !p.IsAlive);
                                    Thread.Sleep(500);
                                }

                                // Only the file name is used, in the progress labels and in the
                                // failure log entry.
                                string fName = Path.GetFileName(downloadableFile.OriginalFilePath);
                                DownloadedFile localFile = null;
                                // Downloading runs on the progress thread, one file at a time,
                                // before the worker starts; the lambda assigns localFile through
                                // the closure.
                                ProgressService.CurrentProgress.ExecuteSubtask(currentFileNumber + " / " + fileCount + ": " + Resources.ApplicationProfilerModel_ProgressDialog_Downloading_file + " " + fName,
                                    () => localFile = downloadableFile.Download());
                                // Download returns null when the copy or the library load fails,
                                // because both shown implementations catch every exception. Such a
                                // file is skipped and leaves no row at all in the result tables.
                                if (localFile == null)
                                {
                                    continue;
                                }

                                // The worker owns localFile: the using block disposes it after
                                // both passes, which deletes the temporary copy. Exceptions are
                                // logged and swallowed here because an unhandled exception on a
                                // thread would end the whole process.
                                Thread thread = new Thread(() =>
                                {
                                    try
                                    {
                                        using (localFile)
                                        {
                                            TestFile(localFile, false, runStartTime);

                                            // With SaveReload on, the same temporary copy is
                                            // tested a second time with saveReload true, after the
                                            // first pass and on the same thread, so each file can
                                            // take two subprocess runs.
                                            if (GetInputSettings.SaveReload)
                                            {
                                                TestFile(localFile, true, runStartTime);
                                            }
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error("Testing of file " + fName + " failed.", e);
                                    }
                                });

                                // The thread is added before Start so the throttle above already
                                // counts it.
                                processes.Add(thread);

                                // Starting the thread is wrapped in a subtask only to show the
                                // 'running tests on' label; the call returns as soon as the thread
                                // has started, not when its test ends.
                                ProgressService.CurrentProgress.ExecuteSubtask(currentFileNumber + " / " + fileCount + ": " + Resources.ApplicationProfilerModel_ProgressDialog_Running_tests_on + " " + fName, thread.Start);
                            }
                        }

                        // Wait for all threads to finish
                        while (processes.Count > 0)
                        {
                            // After the last file has been started, this loop polls every 500 ms
                            // until all threads have ended. Cancellation is still honoured and
                            // leaves through CanceledException to the catch below.
                            ProgressService.CurrentProgress.CheckCancel();

                            // Wait until system is free.
                            processes.RemoveAll(p => !p.IsAlive);
                            Thread.Sleep(500);
                        }
                    });
                });
            }
            catch (CanceledException)
            {
                // In case a throw was missed and we got stuck, we want to terminate the processes.
                Interlocked.Increment(ref cancelFlag);
            }

            // Make sure all threads are terminated at this point.
            foreach (Thread thread in processes)
            {
                // Blocks until every thread still in the list has finished. On the normal path the
                // list is already empty here; after cancellation, each remaining worker returns
                // once its subprocess has been killed or has finished.
                thread.Join();
            }
            // Leaves no thread references behind for the next Run.
            processes.Clear();
        }

        /// <summary>
        /// Closes the current document, opens another one through the host and fills it from the
        /// .stdf tables in TableOutputDirectory. A cancelled progress dialog is swallowed by the
        /// catch, so a cancelled build simply returns.
        /// </summary>
        public void ShowAnalysis()
        {
            try
            {
                // The current document is closed first; the Open callback then receives the
                // document to fill and a flag saying whether it is new.
                analysisApplication.Close();

                analysisApplication.GetService<ProgressService>().ExecuteWithProgress(Resources.ApplicationProfilerModel_ShowAnalysis_Show_Analysis, Resources.ApplicationProfilerModel_ShowAnalysis_Preparing,
                                                                                      () => analysisApplication.Open((document, isNewDocument) =>
                                                                                      {
                                                                                          Dictionary<string, DataTable> tables;
                                                                                          DataTable filesDataTable;
                                                                                          DataTable visualizationsDataTable;
                                                                                          DataTable dataTablesDataTable;
                                                                                          DataTable dataColumnsDataTable;
                                                                                          // LoadTables adds one document table per result kind
                                                                                          // and hands the special ones back separately; any of
                                                                                          // them is null when no matching file exists.
                                                                                          LoadTables(document, out tables, out filesDataTable, out visualizationsDataTable, out dataTablesDataTable, out dataColumnsDataTable);

                                                                                          // Without a Files table there is nothing to relate
                                                                                          // or summarise, so the callback returns false before
                                                                                          // adding any page, relation or visual.
                                                                                          if (filesDataTable == null)
                                                                                          {
                                                                                              return false;
                                                                                          }

                                                                                          // Only a new document is reset: it is
                                                                                          // auto-configured, all its pages are removed so the
                                                                                          // profiler pages are the only ones, and Files
                                                                                          // becomes the default table. An existing document
                                                                                          // keeps its pages, and the new ones are added next
                                                                                          // to them.
                                                                                          if (isNewDocument)
                                                                                          {
                                                                                              document.AutoConfigure();
                                                                                              document.Pages.Clear();

                                                                                              document.Data.Tables.DefaultTableReference = filesDataTable;
                                                                                          }

                                                                                          // The main page is titled with Prefix and gets one
                                                                                          // table visual for each non-empty result table.
                                                                                          Page mainPage = CreateNewPage(document, Prefix);

                                                                                          Stack<Visual> visuals = new Stack<Visual>();
                                                                                          foreach (KeyValuePair<string, DataTable> item in tables)
                                                                                          {
                                                                                              DataTable dataTable = item.Value;
                                                                                              // Every table other than Files and DataColumns
                                                                                              // (DataTables, Visualizations, ColumnMatches,
                                                                                              // DataRelations) is related to Files on the shared
                                                                                              // Key column, giving an expression of the form
                                                                                              // Files.Key = OtherTable.Key with both names
                                                                                              // escaped.
                                                                                              if (item.Key != "Files" && item.Key != "DataColumns")
                                                                                              {
                                                                                                  // Set relation
                                                                                                  String relation = ExpressionUtilities.EscapeQualifiedName(ColumnNames.Shared.Key, filesDataTable.Name) + " = " +
                                                                                                                    ExpressionUtilities.EscapeQualifiedName(ColumnNames.Shared.Key, dataTable.Name);
                                                                                                  analysisApplication.Document.Data.Relations.Add(filesDataTable, dataTable, relation);
                                                                                              }

                                                                                              // DataColumns is related to DataTables instead of
                                                                                              // Files, on both Key and the table name
                                                                                              // (DataTables.Name equal to DataColumns.Table), so
                                                                                              // each column row matches only its own table from
                                                                                              // the same test. This branch reads
                                                                                              // dataTablesDataTable.Name, so a DataTables table
                                                                                              // must be loaded whenever DataColumns is.
                                                                                              if (dataColumnsDataTable != null && item.Key == "DataColumns")
                                                                                              {
                                                                                                  // Set relation
                                                                                                  String relation = ExpressionUtilities.EscapeQualifiedName(ColumnNames.Shared.Key, dataTablesDataTable.Name) + " = " +
                                                                                                                    ExpressionUtilities.EscapeQualifiedName(ColumnNames.Shared.Key, dataTable.Name) + " AND " +
                                                                                                                    ExpressionUtilities.EscapeQualifiedName(ColumnNames.DataTables.Name, dataTablesDataTable.Name) + " = " +
                                                                                                                    ExpressionUtilities.EscapeQualifiedName(ColumnNames.DataColumns.Table, dataTable.Name);
                                                                                                  analysisApplication.Document.Data.Relations.Add(dataTablesDataTable, dataTable, relation);
                                                                                              }

                                                                                              // Empty tables still get their relation above but no
                                                                                              // visual on the main page.
                                                                                              if (dataTable.RowCount == 0)
                                                                                              {
                                                                                                  continue;
                                                                                              }

                                                                                              Visual visual = mainPage.Visuals.AddNew(VisualTypeIdentifiers.Table);
                                                                                              TablePlot tablePlot = visual.As<TablePlot>();
                                                                                              // Keys from LoadTables are the text after the last
                                                                                              // underscore, so they contain none; IndexOf returns
                                                                                              // -1, the substring starts at 0, and the title is
                                                                                              // the whole key, for example 'Files'.
                                                                                              tablePlot.Title = item.Key.Substring(item.Key.IndexOf('_') + 1);

                                                                                              tablePlot.Data.DataTableReference = item.Value;
                                                                                              tablePlot.Data.AutoConfigure();

                                                                                              tablePlot.AutoConfigure();
                                                                                              tablePlot.Legend.Visible = false;
                                                                                              tablePlot.AutoAddNewColumns = true;

                                                                                              visuals.Push(visual);
                                                                                          }

                                                                                          LayoutDefinition layoutDefinition = new LayoutDefinition();
                                                                                          // All main-page tables are stacked vertically in a
                                                                                          // single section.
                                                                                          layoutDefinition.BeginStackedSection();
                                                                                          visuals.ForEach(layoutDefinition.Add);
                                                                                          layoutDefinition.EndSection();
                                                                                          mainPage.ApplyLayout(layoutDefinition);

                                                                                          // All visualizations on the Application page are filtered by input marking values
                                                                                          DataMarkingSelection marking = mainPage.ActiveMarkingSelectionReference;
                                                                                          // Pages follow the main page in this order: version
                                                                                          // comparison (only when some pivot is built),
                                                                                          // continuous monitoring (only when the run data
                                                                                          // allows it), files overview, and visualizations
                                                                                          // overview (only under the condition tested below).
                                                                                          CreateComparisonPage(document, marking, dataColumnsDataTable, visualizationsDataTable, filesDataTable);

                                                                                          CreateContinuousMonitoringPage(document, filesDataTable, marking);

                                                                                          CreateFilesOverviewPage(document, filesDataTable, marking);
                                                                                          // The visualizations overview is built only when
                                                                                          // that table exists, has a ConfigurationValid
                                                                                          // column, and that column holds at least one valid
                                                                                          // row.
                                                                                          if (visualizationsDataTable != null && visualizationsDataTable.ContainsColumn(ColumnNames.Visualizations.ConfigurationValid) && visualizationsDataTable.Columns[ColumnNames.Visualizations.ConfigurationValid].Values.HasValidRows)
                                                                                          {
                                                                                              CreateVisualizationsOverviewPage(document, visualizationsDataTable, marking);
                                                                                          }

                                                                                          // Move the focus to the first page.
                                                                                          document.ActivePageReference = mainPage;

                                                                                          return true;
                                                                                      }));
            }
            catch (CanceledException)
            {
            }
        }

        /// <summary>
        /// Returns a copy, so callers can edit it without touching the model until they pass it to
        /// ApplyConfiguration.
        /// </summary>
        public Configuration GetClonedConfiguration()
        {
            return configuration.Clone();
        }

        /// <summary>
        /// Stores a clone rather than the argument, so later edits by the caller do not reach the
        /// model, including while Run is reading it.
        /// </summary>
        public void ApplyConfiguration(Configuration configuration)
        {
            this.configuration = configuration.Clone();
        }

        /// <summary>
        /// Adds a page with the given title, lets it configure itself, then hides every panel on it
        /// before the caller adds its visuals.
        /// </summary>
        private static Page CreateNewPage(Document document, string name)
        {
            Page page = document.Pages.AddNew(name);
            page.AutoConfigure();
            foreach (Panel panel in page.Panels)
            {
                panel.Visible = false;
            }
            return page;
        }

        /// <summary>
        /// Writes a minimal Files row through the runner's own output routine. The row carries only
        /// the error text, the captured console output, the time elapsed since startTime and the
        /// resaved flag, with empty paths and no extra columns. HandleResults calls it before
        /// merging the test's output directory, so whatever it writes there is merged like normal
        /// subprocess output.
        /// </summary>
        private static void WriteSimpleFilesTable(TestSettings settings, string error, string output, DateTime startTime, bool resaved)
        {
            ApplicationProfilerTestRunner.OutputFilesInfo(settings, startTime, string.Empty, string.Empty, error, null, DateTime.Now - startTime, resaved, new List<Tuple<string, DataType>>(), new Dictionary<string, object>(), output);
        }

        /// <summary>
        /// Kills a process and all of its descendants, depth first. The WMI query lists the
        /// children by ParentProcessID, each child's own tree is handled before the process itself,
        /// and alreadyFoundPids ensures an id already seen is never queried or killed twice.
        /// Callers pass a fresh empty set.
        /// </summary>
        private static void KillProcessTree(int pid, HashSet<int> alreadyFoundPids)
        {
            // Recursively kill process family, no information is lost on timeout since this process will not be solved
            // even if we wait longer.
            if (alreadyFoundPids.Contains(pid))
            {
                return;
            }

            alreadyFoundPids.Add(pid);

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("Select * From Win32_Process Where ParentProcessID=" + pid))
            {
                // Each query may block for up to 10 seconds; with ReturnImmediately false, Get
                // collects the full result before it is enumerated.
                searcher.Options.Timeout = new TimeSpan(0, 0, 10);
                searcher.Options.ReturnImmediately = false;

                using (ManagementObjectCollection foundObjects = searcher.Get())
                {
                    foreach (ManagementBaseObject inst in foundObjects)
                    {
                        try
                        {
                            // Each WMI object is disposed even when the recursive kill of its
                            // subtree throws.
                            KillProcessTree(Convert.ToInt32(inst["ProcessID"]), alreadyFoundPids);
                        }
                        finally
                        {
                            inst.Dispose();
                        }
                    }
                }
            }

            // First kill childs, eg sub processes
            KillProcess(pid);
        }

        /// <summary>
        /// Kills one process and waits up to 10 seconds for it to exit. The three caught exception
        /// types cover a process that is gone by the time it is looked up or killed; any other
        /// exception propagates to the caller.
        /// </summary>
        private static void KillProcess(int pid)
        {
            try
            {
                Process proc = Process.GetProcessById(pid);
                proc.Kill();
                proc.WaitForExit(10000);
            }
            catch (ArgumentException)
            {
                // Process already exited.
            }
            catch (InvalidOperationException)
            {
                // Process already exited.
            }
            catch (Win32Exception)
            {
                // Process already exited.
            }
        }

        /// <summary>
        /// Interlocked.Read gives an atomic read of the 64-bit flag even in a 32-bit process, where
        /// a plain read of a long could be split into two halves.
        /// </summary>
        private static bool IsCancelled()
        {
            return Interlocked.Read(ref cancelFlag) != 0;
        }

        /// <summary>
        /// Scans TableOutputDirectory for .stdf files whose names end in one of six known suffixes
        /// and adds one document table per suffix, the key. The first file for a key creates the
        /// table; every further file with the same key, such as one written under another prefix,
        /// is appended as rows. Which file creates a table depends on the enumeration order, which
        /// the file system does not guarantee.
        /// </summary>
        private void LoadTables(Document document, out Dictionary<string, DataTable> tables, out DataTable filesDataTable, out DataTable visualizationsDataTable, out DataTable dataTablesDataTable, out DataTable dataColumnsDataTable)
        {
            tables = new Dictionary<string, DataTable>();
            filesDataTable = null;
            visualizationsDataTable = null;
            dataTablesDataTable = null;
            dataColumnsDataTable = null;

            foreach (string file in Directory.EnumerateFiles(TableOutputDirectory, "*.stdf"))
            {
                string name = Path.GetFileNameWithoutExtension(file);
                if (name == null)
                {
                    continue;
                }

                // Other .stdf files in the folder are ignored. EndsWith here is case-sensitive, so
                // a file ending in _files would be skipped.
                if (!name.EndsWith("_Files") &&
                    !name.EndsWith("_Visualizations") &&
                    !name.EndsWith("_DataTables") &&
                    !name.EndsWith("_DataColumns") &&
                    !name.EndsWith("_ColumnMatches") &&
                    !name.EndsWith("_DataRelations"))
                {
                    continue;
                }

                // The key is the text after the last underscore. Example:
                // 'ApplicationProfiler_Files' has its underscore at index 19, giving the key
                // 'Files'. A name whose only underscore is its first character, such as '_Files',
                // gives index 0 and is skipped.
                int underscore = name.LastIndexOf("_", StringComparison.OrdinalIgnoreCase);
                if (underscore < 1 || underscore + 1 == name.Length)
                {
                    continue;
                }

                string key = name.Substring(underscore + 1);
                if (!tables.ContainsKey(key))
                {
                    // The document table gets a unique name built from the current Prefix,
                    // whatever prefix the file name itself carries.
                    tables[key] = document.Data.Tables.Add(document.Data.Tables.CreateUniqueName(Prefix + "_" + key), new StdfFileDataSource(file));
                }
                else
                {
                    // For a key that already has a table, the file's rows are appended using
                    // settings built from that table and the new source.
                    var source = new StdfFileDataSource(file);
                    // If existing table has datafunctions, emtpy before adding new rows. Existing datafunctions will not rerun since
                    // they are input independent.
                    tables[key].AddRows(source, new AddRowsSettings(tables[key], source));
                }

                // The four tables that ShowAnalysis treats specially are also handed back through
                // out parameters; ColumnMatches and DataRelations appear only in the dictionary.
                if (key == "Files")
                {
                    filesDataTable = tables[key];
                }

                if (key == "Visualizations")
                {
                    visualizationsDataTable = tables[key];
                }

                if (key == "DataTables")
                {
                    dataTablesDataTable = tables[key];
                }

                if (key == "DataColumns")
                {
                    dataColumnsDataTable = tables[key];
                }
            }
        }

        /// <summary>
        /// This comparison page contains only cross tables, it will not contain any other visuals.
        /// </summary>
        /// <param name="document">The document the pages should be created for.</param>
        /// <param name="dataColumnsDataTable">The data columns table.</param>
        /// <param name="visualizationsDataTable">The visualizations data table.</param>
        /// <param name="filesDataTable">The files data table.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "There is not much to do to reduce the amount of coupling.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "This recommendation comes from the code analysis tool and is wrong, measures like LOC indicate that this complexity is fairly low compared to the rest.")]
        private void CreateComparisonPage(Document document, DataMarkingSelection marking, DataTable dataColumnsDataTable, DataTable visualizationsDataTable, DataTable filesDataTable)
        {
            DataTable pivotedDataColumnsDataTable = null;
            // Each of the three blocks below builds a version-comparison table only when its
            // source has more than one distinct ProductVersion. A pivot turns each version into
            // its own set of value columns, with one row per identity (here analysis path, table
            // and column name) and the first value per cell, and the result is then related back
            // to its source on all identity columns. Example: DataColumns rows from versions A and
            // B for the same path, table and column collapse into one row holding Valid and
            // HashValue for A and for B.
            if (dataColumnsDataTable != null && dataColumnsDataTable.Columns[ColumnNames.Shared.ProductVersion].DistinctValues.Count > 1)
            {
                // The flow reads from the DataColumns table already loaded in the document, not
                // from the .stdf file.
                DataFlowBuilder flowBuilder = new DataFlowBuilder(new DataTableDataSource(dataColumnsDataTable), new ImportContext(analysisApplication));

                PivotTransformation pivotTransformation = new PivotTransformation();
                pivotTransformation.CategoryColumns = new[] { new DataColumnSignature(ColumnNames.Shared.ProductVersion, ColumnNames.Shared.ProductVersion, null, DataType.String) };
                pivotTransformation.IdentityColumns = new[]
                                                        {
                                                            new DataColumnSignature(ColumnNames.Shared.AnalysisPath, ColumnNames.Shared.AnalysisPath, null, DataType.String),
                                                            new DataColumnSignature(ColumnNames.DataColumns.Table, ColumnNames.DataColumns.Table, null, DataType.String),
                                                            new DataColumnSignature(ColumnNames.DataColumns.Name, ColumnNames.DataColumns.Name, null, DataType.String)
                                                        };
                pivotTransformation.ResultNamingExpression = "%C: %V";
                pivotTransformation.ValueColumns = new[]
                                                        {
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.DataColumns.Valid, ColumnNames.DataColumns.Valid, null, DataType.Boolean), "First"),
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.DataColumns.HashValue, ColumnNames.DataColumns.HashValue, null, DataType.String), "First"),
                                                        };
                flowBuilder.AddTransformation(pivotTransformation);

                // AddFlowBuilderTables is an iterator, and First() pulls only its first yield, so
                // only the table built directly from flowBuilder is added. Its GUID name is
                // temporary and is replaced on the next line by a unique readable one.
                pivotedDataColumnsDataTable = AddFlowBuilderTables(flowBuilder).First();
                pivotedDataColumnsDataTable.Name = document.Data.Tables.CreateUniqueName("Pivot DataColumns");

                String relation = ExpressionUtilities.EscapeQualifiedName(ColumnNames.Shared.AnalysisPath, dataColumnsDataTable.Name) + " = " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.Shared.AnalysisPath, pivotedDataColumnsDataTable.Name) + " AND " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.DataColumns.Table, dataColumnsDataTable.Name) + " = " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.DataColumns.Table, pivotedDataColumnsDataTable.Name) + " AND " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.DataColumns.Name, dataColumnsDataTable.Name) + " = " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.DataColumns.Name, pivotedDataColumnsDataTable.Name);
                analysisApplication.Document.Data.Relations.Add(dataColumnsDataTable, pivotedDataColumnsDataTable, relation);
            }

            DataTable pivotedVisualizationsDataTable = null;
            // Visualizations are pivoted only when the table also has an Image column. The
            // identity is analysis path, page number and visualization number, and the pivot keeps
            // image, rendering time, configuration validity, errors and issues for each version.
            if (visualizationsDataTable != null && visualizationsDataTable.ContainsColumn(ColumnNames.Visualizations.Image) && visualizationsDataTable.Columns[ColumnNames.Shared.ProductVersion].DistinctValues.Count > 1)
            {
                DataFlowBuilder flowBuilder = new DataFlowBuilder(new DataTableDataSource(visualizationsDataTable), new ImportContext(analysisApplication));

                PivotTransformation pivotTransformation = new PivotTransformation();
                pivotTransformation.CategoryColumns = new[] { new DataColumnSignature(ColumnNames.Shared.ProductVersion, ColumnNames.Shared.ProductVersion, null, DataType.String) };
                pivotTransformation.IdentityColumns = new[]
                                                        {
                                                            new DataColumnSignature(ColumnNames.Shared.AnalysisPath, ColumnNames.Shared.AnalysisPath, null, DataType.String),
                                                            new DataColumnSignature(ColumnNames.Visualizations.PageNumber, ColumnNames.Visualizations.PageNumber, null, DataType.Integer),
                                                            new DataColumnSignature(ColumnNames.Visualizations.VisualizationNumber, ColumnNames.Visualizations.VisualizationNumber, null, DataType.Integer)
                                                        };
                pivotTransformation.ResultNamingExpression = "%C: %V";
                pivotTransformation.ValueColumns = new[]
                                                        {
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.Visualizations.Image, ColumnNames.Visualizations.Image, null, DataType.Binary), "First"),
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.Visualizations.RenderingTime, ColumnNames.Visualizations.RenderingTime, null, DataType.TimeSpan), "First"),
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.Visualizations.ConfigurationValid, ColumnNames.Visualizations.ConfigurationValid, null, DataType.Boolean), "First"),
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.Visualizations.Errors, ColumnNames.Visualizations.Errors, null, DataType.String), "First"),
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.Visualizations.Issues, ColumnNames.Visualizations.Issues, null, DataType.String), "First")
                                                        };
                flowBuilder.AddTransformation(pivotTransformation);

                pivotedVisualizationsDataTable = AddFlowBuilderTables(flowBuilder).First();
                pivotedVisualizationsDataTable.Name = document.Data.Tables.CreateUniqueName("Pivot Visualizations");

                String relation = ExpressionUtilities.EscapeQualifiedName(ColumnNames.Shared.AnalysisPath, visualizationsDataTable.Name) + " = " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.Shared.AnalysisPath, pivotedVisualizationsDataTable.Name) + " AND " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.Visualizations.PageNumber, visualizationsDataTable.Name) + " = " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.Visualizations.PageNumber, pivotedVisualizationsDataTable.Name) + " AND " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.Visualizations.VisualizationNumber, visualizationsDataTable.Name) + " = " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.Visualizations.VisualizationNumber, pivotedVisualizationsDataTable.Name);
                analysisApplication.Document.Data.Relations.Add(visualizationsDataTable, pivotedVisualizationsDataTable, relation);
            }

            DataTable pivotedFilesDataTable = null;
            // Files are pivoted on analysis path alone, keeping the load and test exceptions and
            // elapsed times for each version, so one row compares how an analysis fared across
            // versions.
            if (filesDataTable != null && filesDataTable.Columns[ColumnNames.Shared.ProductVersion].DistinctValues.Count > 1)
            {
                DataFlowBuilder flowBuilder = new DataFlowBuilder(new DataTableDataSource(filesDataTable), new ImportContext(analysisApplication));

                PivotTransformation pivotTransformation = new PivotTransformation();
                pivotTransformation.CategoryColumns = new[] { new DataColumnSignature(ColumnNames.Shared.ProductVersion, ColumnNames.Shared.ProductVersion, null, DataType.String) };
                pivotTransformation.IdentityColumns = new[] { new DataColumnSignature(ColumnNames.Shared.AnalysisPath, ColumnNames.Shared.AnalysisPath, null, DataType.String) };
                pivotTransformation.ResultNamingExpression = "%C: %V";
                pivotTransformation.ValueColumns = new[]
                                                        {
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.Files.ExceptionDuringLoad, ColumnNames.Files.ExceptionDuringLoad, null, DataType.String), "First"),
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.Files.ExceptionDuringTest, ColumnNames.Files.ExceptionDuringTest, null, DataType.String), "First"),
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.Files.ElapsedLoadTime, ColumnNames.Files.ElapsedLoadTime, null, DataType.TimeSpan), "First"),
                                                            new ColumnAggregation(new DataColumnSignature(ColumnNames.Files.ElapsedTestTime, ColumnNames.Files.ElapsedTestTime, null, DataType.TimeSpan), "First")
                                                        };
                flowBuilder.AddTransformation(pivotTransformation);

                pivotedFilesDataTable = AddFlowBuilderTables(flowBuilder).First();
                pivotedFilesDataTable.Name = document.Data.Tables.CreateUniqueName("Pivot Files");

                String relation = ExpressionUtilities.EscapeQualifiedName(ColumnNames.Shared.AnalysisPath, filesDataTable.Name) + " = " +
                                  ExpressionUtilities.EscapeQualifiedName(ColumnNames.Shared.AnalysisPath, pivotedFilesDataTable.Name);
                analysisApplication.Document.Data.Relations.Add(filesDataTable, pivotedFilesDataTable, relation);
            }

            // The comparison page is created only if at least one pivot was built. Its tables are
            // stacked in the fixed order Files, Visualizations, DataColumns, and each takes the
            // main page's marking as its own marking.
            if (pivotedVisualizationsDataTable != null || pivotedDataColumnsDataTable != null || pivotedFilesDataTable != null)
            {
                Page overviewPage = CreateNewPage(document, Resources.ApplicationProfilerModel_PageTitle_VersionComparison);

                // All visualizations on the versions page are filtered by input marking values
                LayoutDefinition layout = new LayoutDefinition();
                layout.BeginStackedSection();
                if (pivotedFilesDataTable != null)
                {
                    Visual visual = overviewPage.Visuals.AddNew(VisualTypeIdentifiers.Table);
                    TablePlot tablePlot = visual.As<TablePlot>();
                    tablePlot.Title = Resources.ApplicationProfilerModel_PlotTitle_VersionComparison_Files;
                    tablePlot.Data.DataTableReference = pivotedFilesDataTable;
                    tablePlot.Data.AutoConfigure();
                    tablePlot.AutoConfigure();

                    tablePlot.Data.MarkingReference = marking;
                    tablePlot.AutoAddNewColumns = true;
                    tablePlot.Legend.Visible = false;
                    layout.Add(visual);
                }

                if (pivotedVisualizationsDataTable != null)
                {
                    Visual visual = overviewPage.Visuals.AddNew(VisualTypeIdentifiers.Table);
                    TablePlot tablePlot = visual.As<TablePlot>();
                    tablePlot.Title = Resources.ApplicationProfilerModel_PlotTitle_VersionComparison_Visualizations;
                    tablePlot.Data.DataTableReference = pivotedVisualizationsDataTable;
                    tablePlot.Data.AutoConfigure();
                    tablePlot.AutoConfigure();

                    tablePlot.Data.MarkingReference = marking;
                    tablePlot.AutoAddNewColumns = true;
                    tablePlot.Legend.Visible = false;
                    layout.Add(visual);
                }

                if (pivotedDataColumnsDataTable != null)
                {
                    Visual visual = overviewPage.Visuals.AddNew(VisualTypeIdentifiers.Table);
                    TablePlot tablePlot = visual.As<TablePlot>();
                    tablePlot.Title = Resources.ApplicationProfilerModel_PlotTitle_VersionComparison_DataColumns;
                    tablePlot.Data.DataTableReference = pivotedDataColumnsDataTable;
                    tablePlot.Data.AutoConfigure();
                    tablePlot.AutoConfigure();

                    tablePlot.Data.MarkingReference = marking;
                    tablePlot.AutoAddNewColumns = true;
                    tablePlot.Legend.Visible = false;
                    layout.Add(visual);
                }

                layout.EndSection();
                overviewPage.ApplyLayout(layout);
            }
        }

        /// <summary>
        /// Lays out the files page as two rows: a side-by-side pair of cross tables (outcome by
        /// version, and analysis versions in the latest run) above a full-width detail table. Both
        /// cross tables use the main marking, which the detail table filters by. ShowAnalysis
        /// returns earlier when filesDataTable is null, so it is never null here.
        /// </summary>
        private void CreateFilesOverviewPage(Document document, DataTable filesDataTable, DataMarkingSelection marking)
        {
            Page overviewPage = CreateNewPage(document, Resources.ApplicationProfilerModel_PageTitle_FilesOverview);

            // All visualizations on the files page are filtered by input marking values
            LayoutDefinition layout = new LayoutDefinition();
            layout.BeginStackedSection();
            layout.BeginSideBySideSection();

            CrossTablePlot fileSummaryPlot = CreateFileSummaryPlot(overviewPage, filesDataTable, marking);
            CrossTablePlot fileVersionPlot = CreateFileVersionPlot(overviewPage, filesDataTable, marking);

            layout.Add(fileSummaryPlot.Visual);
            layout.Add(fileVersionPlot.Visual);

            layout.EndSection();

            TablePlot fileDetailsPlot = CreateFileDetailsPlot(overviewPage, filesDataTable, marking);

            layout.Add(fileDetailsPlot.Visual);
            layout.EndSection();

            overviewPage.ApplyLayout(layout);
        }

        /// <summary>
        /// Lays out the visualizations page in two columns: the performance and error cross tables
        /// stacked on the left, and the rendered images on the right.
        /// </summary>
        private void CreateVisualizationsOverviewPage(Document document, DataTable visualizationsDataTable, DataMarkingSelection marking)
        {
            Page overviewPage = CreateNewPage(document, Resources.ApplicationProfilerModel_PageTitle_VisualizationsOverview);

            // All visualizations on the visualizations page are filtered by input marking values
            LayoutDefinition layout = new LayoutDefinition();
            layout.BeginSideBySideSection();
            layout.BeginStackedSection();

            CrossTablePlot performancePlot = CreatePlotPerformancePlot(overviewPage, visualizationsDataTable, marking);
            layout.Add(performancePlot.Visual);

            CrossTablePlot errorsPlot = CreatePlotErrorsPlot(overviewPage, visualizationsDataTable, marking);
            layout.Add(errorsPlot.Visual);

            layout.EndSection();

            TablePlot imagesPlot = CreatePlotImagesPlot(overviewPage, visualizationsDataTable, marking);
            layout.Add(imagesPlot.Visual);

            layout.EndSection();

            overviewPage.ApplyLayout(layout);
        }

        /// <summary>
        /// Builds the monitoring page only when the Files table has StartTime and ProductVersion
        /// columns and more distinct start times than product versions. Example: two versions each
        /// run once give 2 start times against 2 versions and no page; a third run gives 3 against
        /// 2, and the page appears.
        /// </summary>
        private void CreateContinuousMonitoringPage(Document document, DataTable filesDataTable, DataMarkingSelection marking)
        {
            if (filesDataTable == null || !filesDataTable.Columns.Contains(ColumnNames.Shared.StartTime) ||
                !filesDataTable.Columns.Contains(ColumnNames.Shared.ProductVersion) ||
                filesDataTable.Columns[ColumnNames.Shared.StartTime].DistinctValues.Count <= filesDataTable.Columns[ColumnNames.Shared.ProductVersion].DistinctValues.Count)
            {
                return;
            }

            // The heat map fills the top row; the load-time and test-time line charts sit side by
            // side beneath it.
            Page monitoringPage = CreateNewPage(document, Resources.ApplicationProfilerModel_CreateContinuousMonitoringPage_Continuous_Monitoring);

            LayoutDefinition layout = new LayoutDefinition();
            layout.BeginStackedSection();

            HeatMap heatMap = CreateContinuousMonitoringFilesPlot(monitoringPage, filesDataTable, marking);
            layout.Add(heatMap.Visual);

            LineChart loadTimePlot = CreateContinuousMonitoringLoadTimePlot(monitoringPage, filesDataTable, marking);
            LineChart testTimePlot = CreateContinuousMonitoringTestTimePlot(monitoringPage, filesDataTable, marking);

            layout.BeginSideBySideSection();
            layout.Add(loadTimePlot.Visual);
            layout.Add(testTimePlot.Visual);
            layout.EndSection();

            layout.EndSection();

            monitoringPage.ApplyLayout(layout);
        }

        /// <summary>
        /// Heat map of outcome per analysis path (rows) and run start time (columns). The measure
        /// gives each row a label whose leading digit orders severity, so Max over a cell yields
        /// its worst outcome; a cell holding both a success and a timeout shows '1 - Timeout'.
        /// </summary>
        private HeatMap CreateContinuousMonitoringFilesPlot(Page page, DataTable filesDataTable, DataMarkingSelection marking)
        {
            HeatMap heatMapPlot = page.Visuals.AddNew(VisualTypeIdentifiers.HeatMap).As<HeatMap>();
            heatMapPlot.Data.DataTableReference = filesDataTable;
            heatMapPlot.Data.AutoConfigure();
            heatMapPlot.Data.MarkingReference = marking;
            heatMapPlot.Title = Resources.ApplicationProfilerModel_ContinuousMonitoring_TestFailuresOverTime;
            heatMapPlot.Legend.Visible = true;

            heatMapPlot.YAxis.Expression = "<[" + ColumnNames.Shared.AnalysisPath + "]>";
            heatMapPlot.YAxis.Scale.NearSpan = 300;

            heatMapPlot.XAxis.Expression = "<[" + ColumnNames.Shared.StartTime + "]>";

            // A load failure outranks everything. Otherwise an empty test exception means success,
            // and a test exception in which Find locates 'Timeout (' at position 1 counts as a
            // timeout. That prefix matches the message PerformTestUsingSubProcessService builds on
            // timeout, so the two strings have to change together.
            heatMapPlot.MeasureAxis.Expression = "Max(If([" + ColumnNames.Files.ExceptionDuringLoad + "]=\"\",If([" + ColumnNames.Files.ExceptionDuringTest + "]=\"\",\"0 - Success\",If(Find(\"Timeout (\",[" + ColumnNames.Files.ExceptionDuringTest + "])=1,\"1 - Timeout\",\"2 - Test Fail\")),\"3 - Load Fail\")) as [Success/Fail]";

            // The coloring is mapped to the measure's alias Success/Fail, and each category key
            // must equal a label from the measure expression exactly for its fixed color to apply.
            heatMapPlot.ColorCategory = CategoryKey.Empty;
            Coloring coloring = heatMapPlot.Colorings.AddNew("Coloring");
            CategoricalColorRule cateogoricalRule = coloring.AddCategoricalColorRule();
            cateogoricalRule[new CategoryKey("0 - Success")] = Color.FromArgb(65, 197, 114);
            cateogoricalRule[new CategoryKey("1 - Timeout")] = Color.FromArgb(0xF4, 0xD6, 0x46);    // Yellow
            cateogoricalRule[new CategoryKey("2 - Test Fail")] = Color.FromArgb(240, 80, 80);
            cateogoricalRule[new CategoryKey("3 - Load Fail")] = Color.FromArgb(0xA2, 0x3A, 0x3A);  // Dark Red
            heatMapPlot.Colorings.AddMapping(new CategoryKey("Success/Fail"), coloring);

            return heatMapPlot;
        }

        /// <summary>
        /// Average load time per run start, with one line per analysis path and a y axis starting
        /// at zero. CreateContinuousMonitoringTestTimePlot below builds the same chart for the test
        /// time.
        /// </summary>
        private LineChart CreateContinuousMonitoringLoadTimePlot(Page page, DataTable filesDataTable, DataMarkingSelection marking)
        {
            LineChart loadTimePlot = page.Visuals.AddNew(VisualTypeIdentifiers.LineChart).As<LineChart>();
            loadTimePlot.Data.DataTableReference = filesDataTable;
            loadTimePlot.Data.AutoConfigure();
            loadTimePlot.Data.MarkingReference = marking;
            loadTimePlot.Title = Resources.ApplicationProfilerModel_ContinuousMonitoring_AverageAnalysisLoadTimeOverTime;
            loadTimePlot.Legend.Visible = false;

            loadTimePlot.YAxis.Expression = "Avg([" + ColumnNames.Files.ElapsedLoadTime + "])";
            loadTimePlot.YAxis.Range = new AxisRange(0, null);
            loadTimePlot.YAxis.Scale.NearSpan = 120;

            loadTimePlot.XAxis.Expression = "[" + ColumnNames.Shared.StartTime + "]";

            loadTimePlot.ColorAxis.Expression = "<[" + ColumnNames.Shared.AnalysisPath + "]>";

            return loadTimePlot;
        }

        private LineChart CreateContinuousMonitoringTestTimePlot(Page page, DataTable filesDataTable, DataMarkingSelection marking)
        {
            LineChart testTimePlot = page.Visuals.AddNew(VisualTypeIdentifiers.LineChart).As<LineChart>();
            testTimePlot.Data.DataTableReference = filesDataTable;
            testTimePlot.Data.AutoConfigure();
            testTimePlot.Data.MarkingReference = marking;
            testTimePlot.Title = Resources.Resources_ApplicationProfilerModel_ContinuousMonitoring_AverageAnalysisTestTimeOverTime;
            testTimePlot.Legend.Visible = false;

            testTimePlot.YAxis.Expression = "Avg([" + ColumnNames.Files.ElapsedTestTime + "])";
            testTimePlot.YAxis.Range = new AxisRange(0, null);
            testTimePlot.YAxis.Scale.NearSpan = 120;

            testTimePlot.XAxis.Expression = "[" + ColumnNames.Shared.StartTime + "]";

            testTimePlot.ColorAxis.Expression = "<[" + ColumnNames.Shared.AnalysisPath + "]>";

            return testTimePlot;
        }

        /// <summary>
        /// Adds a table built from the flow and, if iteration continues, a second table built from
        /// the cloned source and transformations. The clones at the top are taken when iteration
        /// begins, before the first yield. Every caller in this class takes only First(), so the
        /// second table is never added.
        /// </summary>
        private IEnumerable<DataTable> AddFlowBuilderTables(DataFlowBuilder flowBuilder)
        {
            DataSource ds = flowBuilder.DataSource.Clone();
            var transformations = flowBuilder.ClonedTransformations.Select(t => t.Clone()).ToList();

            DataTableCollection tables = analysisApplication.Document.Data.Tables;
            yield return tables.Add(Guid.NewGuid().ToString(), flowBuilder.Build());
            DataTable table = tables.Add(Guid.NewGuid().ToString(), ds);
            table.AddTransformations(transformations);
            yield return table;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "There is not much to do to reduce the amount of coupling.")]
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", Justification = "Private function, cannot reassign arg.")]
        private CrossTablePlot CreateFileSummaryPlot(Page overviewPage, DataTable filesDataTable, DataMarkingSelection marking)
        {
            // Counts files per outcome (OK, Timeout, Test Fail, Load Fail, decided by the same
            // rules as the heat map labels) for each product version. Resaved is nested under the
            // version only when that column has more than one distinct value, that is, when
            // save/reload passes exist alongside plain ones. The Files table must have a Resaved
            // column.
            CrossTablePlot crossTable = overviewPage.Visuals.AddNew(VisualTypeIdentifiers.CrossTable).As<CrossTablePlot>();
            crossTable.Data.DataTableReference = filesDataTable;
            crossTable.Data.AutoConfigure();
            crossTable.Data.MarkingReference = marking;
            crossTable.Title = Resources.ApplicationProfilerModel_FilesPage_FileSummary;
            crossTable.ShowRowGrandTotal = false;
            crossTable.ShowColumnGrandTotal = false;

            crossTable.RowAxis.Expression = "<If([" + ColumnNames.Files.ExceptionDuringLoad + "]=\"\",If([" + ColumnNames.Files.ExceptionDuringTest + "]=\"\",\"OK\",If(Find(\"Timeout (\",[" + ColumnNames.Files.ExceptionDuringTest + "])=1,\"Timeout\",\"Test Fail\")),\"Load Fail\") as [Result]>";

            if (filesDataTable.Columns[ColumnNames.Files.Resaved].DistinctValues.Count > 1)
            {
                crossTable.ColumnAxis.Expression = "<[" + ColumnNames.Shared.ProductVersion + "] NEST [" + ColumnNames.Files.Resaved + "]>";
            }
            else
            {
                crossTable.ColumnAxis.Expression = "<[" + ColumnNames.Shared.ProductVersion + "]>";
            }

            crossTable.MeasureAxis.Expression = "Count() as [Count]";

            crossTable.Legend.Visible = false;
            return crossTable;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "There is not much to do to reduce the amount of coupling.")]
        private CrossTablePlot CreateFileVersionPlot(Page overviewPage, DataTable filesDataTable, DataMarkingSelection marking)
        {
            // Counts analysis versions among the files of the most recent run, excluding
            // save/reload passes; the empty column axis gives a single count column.
            CrossTablePlot crossTable = overviewPage.Visuals.AddNew(VisualTypeIdentifiers.CrossTable).As<CrossTablePlot>();
            crossTable.Data.DataTableReference = filesDataTable;
            crossTable.Data.AutoConfigure();
            crossTable.Data.MarkingReference = marking;

            // The where clause names the columns by the literal texts Resaved and Start Time, not
            // through the ColumnNames constants used elsewhere.
            crossTable.Data.WhereClauseExpression = "not [Resaved] and [Start Time] = Last([Start Time])";

            crossTable.Title = Resources.Resources_ApplicationProfilerModel_FilesPage_FileVersions;
            crossTable.ShowRowGrandTotal = false;
            crossTable.ShowColumnGrandTotal = false;

            crossTable.RowAxis.Expression = "<[" + ColumnNames.Shared.AnalysisVersion + "]>";
            crossTable.ColumnAxis.Expression = "<>";

            crossTable.MeasureAxis.Expression = "Count() as [Count]";

            crossTable.Colorings.Clear();
            // Existing colorings are cleared and the default coloring is applied, and the first
            // row header is widened to twice its default width.
            crossTable.SetDefaultColoring();
            crossTable.RowHeaderWidths[0] *= 2;
            crossTable.Legend.Visible = false;
            crossTable.ShowAxisSelectors = false;
            return crossTable;
        }

        private TablePlot CreateFileDetailsPlot(Page overviewPage, DataTable filesDataTable, DataMarkingSelection masterMarking)
        {
            // The details table gets its own marking, named uniquely from FileDetailsMarking
            // against the existing marking names, so marking rows here leaves the main marking
            // alone. The table is filtered by the main marking and shows a prompt while that
            // marking is empty.
            TablePlot tablePlot = overviewPage.Visuals.AddNew(VisualTypeIdentifiers.Table).As<TablePlot>();
            tablePlot.Data.DataTableReference = filesDataTable;
            tablePlot.Data.AutoConfigure();

            bool isNameRejected;
            string markingName = NameString.CreateUniqueNameUsingSet("FileDetailsMarking", new HashSet<string>(analysisApplication.Document.Data.Markings.Select(m => m.Name)), out isNameRejected);
            tablePlot.Data.MarkingReference = analysisApplication.Document.Data.Markings.Add(markingName);

            tablePlot.Data.Filterings.Add(masterMarking);

            tablePlot.Title = Resources.ApplicationProfilerModel_FilesPage_FileDetails;

            tablePlot.RowHeight = 2;
            // Five fixed columns in order: analysis path, analysis version, load exception, test
            // exception and actions, each with a set width.
            tablePlot.TableColumns.Add(filesDataTable.Columns[ColumnNames.Shared.AnalysisPath]);
            tablePlot.TableColumns.Last().Width = 400;
            tablePlot.TableColumns.Add(filesDataTable.Columns[ColumnNames.Shared.AnalysisVersion]);
            tablePlot.TableColumns.Last().Width = 120;
            tablePlot.TableColumns.Add(filesDataTable.Columns[ColumnNames.Files.ExceptionDuringLoad]);
            tablePlot.TableColumns.Last().Width = 400;
            tablePlot.TableColumns.Add(filesDataTable.Columns[ColumnNames.Files.ExceptionDuringTest]);
            tablePlot.TableColumns.Last().Width = 400;
            tablePlot.TableColumns.Add(filesDataTable.Columns[ColumnNames.Files.Actions]);
            tablePlot.TableColumns.Last().Width = 400;
            tablePlot.Legend.Visible = false;

            tablePlot.Data.LimitingMarkingsEmptyBehavior = LimitingMarkingsEmptyBehavior.ShowMessage;
            tablePlot.Data.LimitingMarkingsEmptyMessage = Resources.ApplicationProfilerModel_CreateFileDetailsPlot_Mark_in_the_File_Summary_to_view_details_here;

            return tablePlot;
        }

        /// <summary>
        /// Shows the Image column drawn by the bitmap renderer, filtered by the main marking, with
        /// its own uniquely named marking as in the file details table.
        /// </summary>
        private TablePlot CreatePlotImagesPlot(Page overviewPage, DataTable visualizationsDataTable, DataMarkingSelection masterMarking)
        {
            TablePlot tablePlot = overviewPage.Visuals.AddNew(VisualTypeIdentifiers.Table).As<TablePlot>();
            tablePlot.Data.DataTableReference = visualizationsDataTable;
            tablePlot.Data.AutoConfigure();

            bool isNameRejected;
            string markingName = NameString.CreateUniqueNameUsingSet("PlotImagesMarking", new HashSet<string>(analysisApplication.Document.Data.Markings.Select(m => m.Name)), out isNameRejected);
            tablePlot.Data.MarkingReference = analysisApplication.Document.Data.Markings.Add(markingName);

            tablePlot.Title = Resources.ApplicationProfilerModel_VisualizationsPage_PlotImages;
            tablePlot.Data.Filterings.Add(masterMarking);

            tablePlot.TableColumns.Add(visualizationsDataTable.Columns[ColumnNames.Visualizations.Image], ValueRendererTypeIdentifiers.BitmapRenderer);

            tablePlot.RowHeight = 35;
            tablePlot.TableColumns[0].Width = 500;
            tablePlot.Legend.Visible = false;

            return tablePlot;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "There is not much to do to reduce the amount of coupling.")]
        private CrossTablePlot CreatePlotPerformancePlot(Page overviewPage, DataTable visualizationsDataTable, DataMarkingSelection marking)
        {
            // Average rendering time per visualization type and product version, colored on a
            // continuous scale from white at the minimum to blue at the maximum. The coloring
            // mapping key must equal the measure alias.
            CrossTablePlot crossTable = overviewPage.Visuals.AddNew(VisualTypeIdentifiers.CrossTable).As<CrossTablePlot>();
            crossTable.Data.DataTableReference = visualizationsDataTable;
            crossTable.Data.AutoConfigure();
            crossTable.Data.MarkingReference = marking;

            crossTable.Title = Resources.ApplicationProfilerModel_VisualizationsPage_PlotPerformance;
            crossTable.ShowRowGrandTotal = false;
            crossTable.ShowColumnGrandTotal = false;

            crossTable.RowAxis.Expression = "<[" + ColumnNames.Visualizations.VisualizationType + "]>";
            crossTable.RowHeaderWidths[0] *= 2;
            crossTable.ColumnAxis.Expression = "<[" + ColumnNames.Shared.ProductVersion + "]>";

            crossTable.MeasureAxis.Expression = "Avg([" + ColumnNames.Visualizations.RenderingTime + "]) as [Average rendering time]";

            crossTable.Legend.Visible = false;

            // Color
            crossTable.ColorCategory = CategoryKey.Empty;
            Coloring coloring = crossTable.Colorings.AddNew("Color");
            coloring.AddContinuousColorRule(new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, Color.White), new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, Color.Blue));

            crossTable.Colorings.AddMapping(new CategoryKey("Average rendering time"), coloring);

            return crossTable;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "There is not much to do to reduce the amount of coupling.")]
        private CrossTablePlot CreatePlotErrorsPlot(Page overviewPage, DataTable visualizationsDataTable, DataMarkingSelection marking)
        {
            // Counts visualizations per analysis path and product version, split into OK and NOT
            // OK by whether Errors is non-empty. ColorCategory is the Result alias, so the two
            // colorings are mapped to the category values OK and NOT OK. The row headers are three
            // times their default width.
            CrossTablePlot crossTable = overviewPage.Visuals.AddNew(VisualTypeIdentifiers.CrossTable).As<CrossTablePlot>();
            crossTable.Data.DataTableReference = visualizationsDataTable;
            crossTable.Data.AutoConfigure();
            crossTable.Data.MarkingReference = marking;
            crossTable.Title = Resources.ApplicationProfilerModel_VisualizationsPage_PlotErrors;
            crossTable.ShowRowGrandTotal = false;
            crossTable.ShowColumnGrandTotal = false;

            crossTable.RowAxis.Expression = "<[" + ColumnNames.Shared.AnalysisPath + "]>";
            crossTable.RowHeaderWidths[0] *= 3;
            crossTable.ColumnAxis.Expression = "<[" + ColumnNames.Shared.ProductVersion + "] NEST if([" + ColumnNames.Visualizations.Errors + "]!=\"\",\"NOT OK\",\"OK\") AS [Result]>";

            crossTable.MeasureAxis.Expression = "Count() as [Count]";

            crossTable.Legend.Visible = false;

            crossTable.ColorCategory = new CategoryKey("Result");
            Coloring okColoring = crossTable.Colorings.AddNew("OkColor");
            okColoring.DefaultColor = Color.FromArgb(65, 197, 114);
            crossTable.Colorings.AddMapping(new CategoryKey("OK"), okColoring);

            Coloring notOkColoring = crossTable.Colorings.AddNew("NotOkColor");
            notOkColoring.DefaultColor = Color.FromArgb(240, 80, 80);
            crossTable.Colorings.AddMapping(new CategoryKey("NOT OK"), notOkColoring);

            return crossTable;
        }

        /// <summary>
        /// Runs one test pass on a downloaded file in a subprocess and merges its results. It
        /// collects the current login in encrypted form, makes unique temporary paths, writes the
        /// settings, copies the optional scripts, waits for the subprocess and hands its output to
        /// HandleResults. Once the try block is entered, the finally block deletes the settings
        /// file and the output directory on every exit. It returns false only when no assembly
        /// directory can be found; Run does not use the return value.
        /// </summary>
        private bool TestFile(DownloadedFile downloadedFile, bool saveReload, DateTime runStartTime)
        {
            // Both paths are fresh GUID names under TempPath, so concurrent workers do not share a
            // settings file or an output folder.
            string settingsFilePath = Path.Combine(TempPath, Guid.NewGuid().ToString());
            string outputDirectoryPath = Path.Combine(TempPath, Guid.NewGuid().ToString());
            ConnectivityService connectivityService = analysisApplication.GetService<ConnectivityService>();

            string serverUrl = string.Empty;
            string username = string.Empty;
            string password = string.Empty;
            string oAuth2AuthToken = string.Empty;
            string clientCertificateThumbprint = string.Empty;

            // Pass on the current login so the sub process can reach the same server.
            EltenoPrincipal principal = EltenoPrincipal.Current;
            // Login details are passed on only when online, with a known server and a current
            // principal; otherwise they all stay empty strings. Every value placed in the settings
            // is first encrypted with Cryptography.Encrypt.
            if (connectivityService.IsOnline && connectivityService.Server != null && principal != null)
            {
                serverUrl = connectivityService.ServerPublicUri.OriginalString;

                X509Certificate2 clientCertificate;
                // A client certificate configured for the server URI is passed by thumbprint
                // whatever the authentication scheme; the ClientCertificate case below may
                // overwrite it with the identity's own thumbprint.
                if (HttpClient.Instance.Settings.TryGetClientCertificate(connectivityService.ServerPublicUri, out clientCertificate) && !string.IsNullOrEmpty(clientCertificate.Thumbprint))
                {
                    clientCertificateThumbprint = Cryptography.Encrypt(clientCertificate.Thumbprint, Cryptography.ApplicationType.Professional);
                }

                switch (connectivityService.Server.Authentication)
                {
                    // Basic: name and password come from the serializable identity; if the
                    // principal carries another identity type, nothing is sent and a note is
                    // logged.
                    case AuthenticationScheme.Basic:
                        {
                            SerializableIdentity basicIdentity = principal.Identity as SerializableIdentity;
                            if (basicIdentity != null)
                            {
                                username = Cryptography.Encrypt(basicIdentity.Name, Cryptography.ApplicationType.Professional);
                                password = Cryptography.Encrypt(basicIdentity.Password, Cryptography.ApplicationType.Professional);
                            }
                            else
                            {
                                Log.Info("Cannot transfer BASIC login to sub process, no identity.");
                            }

                            break;
                        }

                    // Windows integrated: explicit credentials are sent only when the identity
                    // does not use the default Windows identity; otherwise nothing is sent and
                    // nothing is logged.
                    case AuthenticationScheme.WindowsIntegrated:
                        {
                            WindowsIntegratedIdentity windowsIdentity = principal.Identity as WindowsIntegratedIdentity;
                            if (windowsIdentity != null && !windowsIdentity.UseDefaultWindowsIdentity)
                            {
                                username = Cryptography.Encrypt(windowsIdentity.Name, Cryptography.ApplicationType.Professional);
                                password = Cryptography.Encrypt(windowsIdentity.Password, Cryptography.ApplicationType.Professional);
                            }

                            break;
                        }

                    // For the web and OAuth2 schemes, a new auth token is requested for external
                    // use rather than passing the refresh token on. The user name and that token
                    // are sent only when an OAuth2 identity with a refresh token exists and the
                    // request succeeds.
                    case AuthenticationScheme.Web:
                    case AuthenticationScheme.WebWithClientCertificate:
                    case AuthenticationScheme.OAuth2:
                        {
                            OAuth2Identity oAuth2Identity = principal.Identity as OAuth2Identity;
                            if (oAuth2Identity != null && !string.IsNullOrEmpty(oAuth2Identity.RefreshToken))
                            {
                                if (OAuth2Authenticator.TryGetNewAuthTokenForExternalUsage(connectivityService.Server, analysisApplication, ref oAuth2AuthToken))
                                {
                                    username = Cryptography.Encrypt(oAuth2Identity.Name, Cryptography.ApplicationType.Professional);
                                    oAuth2AuthToken = Cryptography.Encrypt(oAuth2AuthToken, Cryptography.ApplicationType.Professional);
                                }
                                else
                                {
                                    Log.Info("Cannot transfer OAuth2 login to sub process, no refresh token.");
                                }
                            }
                            else
                            {
                                Log.Info("Cannot transfer OAuth2 login to sub process, no OAuth2 identity.");
                            }

                            break;
                        }

                    // Client certificate: the identity's thumbprint replaces any thumbprint found
                    // above.
                    case AuthenticationScheme.ClientCertificate:
                        {
                            ClientCertificateIdentity certificateIdentity = principal.Identity as ClientCertificateIdentity;
                            if (certificateIdentity != null && !string.IsNullOrEmpty(certificateIdentity.Thumbprint))
                            {
                                clientCertificateThumbprint = Cryptography.Encrypt(certificateIdentity.Thumbprint, Cryptography.ApplicationType.Professional);
                            }

                            break;
                        }

                    // Any other scheme only logs its name and sends no credentials.
                    default:
                        Log.InfoFormat("Cannot transfer login to sub process, authentication {0} not supported.", connectivityService.Server.Authentication);
                        break;
                }
            }

            // When no directory can be taken from the assembly location, the test is abandoned
            // before any file is written.
            string assemblyDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            if (assemblyDirectory == null)
            {
                return false;
            }

            // Each configured script gets a GUID-named copy inside the test's output directory, so
            // deleting that directory later removes the copies too. An unset script path maps to
            // an empty string, which is what goes into the settings.
            bool hasDocumentScript = !string.IsNullOrEmpty(GetInputSettings.DocumentScriptPath);
            string tempDocumentScriptPath = hasDocumentScript ? Path.Combine(outputDirectoryPath, Guid.NewGuid().ToString()) : string.Empty;
            bool hasDocumentOutputColumnsScript = !string.IsNullOrEmpty(GetInputSettings.DocumentOutputColumnsScriptPath);
            string tempDocumentOutputColumnsScriptPath = hasDocumentOutputColumnsScript ? Path.Combine(outputDirectoryPath, Guid.NewGuid().ToString()) : string.Empty;
            bool hasVisualScript = !string.IsNullOrEmpty(GetInputSettings.VisualScriptPath);
            string tempVisualScriptPath = hasVisualScript ? Path.Combine(outputDirectoryPath, Guid.NewGuid().ToString()) : string.Empty;
            bool hasVisualOutputColumnsScript = !string.IsNullOrEmpty(GetInputSettings.VisualOutputColumnsScriptPath);
            string tempVisualOutputColumnsScriptPath = hasVisualOutputColumnsScript ? Path.Combine(outputDirectoryPath, Guid.NewGuid().ToString()) : string.Empty;
            bool hasDataTableScript = !string.IsNullOrEmpty(GetInputSettings.DataTableScriptPath);
            string tempDataTableScriptPath = hasDataTableScript ? Path.Combine(outputDirectoryPath, Guid.NewGuid().ToString()) : string.Empty;
            bool hasDataTableOutputColumnsScript = !string.IsNullOrEmpty(GetInputSettings.DataTableOutputColumnsScriptPath);
            string tempDataTableOutputColumnsScriptPath = hasDataTableOutputColumnsScript ? Path.Combine(outputDirectoryPath, Guid.NewGuid().ToString()) : string.Empty;

            // The parent of this assembly's folder is passed to the subprocess as ModuleFolder.
            string moduleFolder = Path.Combine(assemblyDirectory, "..");

            TestSettings settings = CreateSettings(
                downloadedFile.OriginalFilePath,
                downloadedFile.TempFilePath,
                outputDirectoryPath,
                saveReload,
                serverUrl,
                moduleFolder,
                username,
                password,
                oAuth2AuthToken,
                clientCertificateThumbprint,
                tempDocumentScriptPath,
                tempDocumentOutputColumnsScriptPath,
                tempVisualScriptPath,
                tempVisualOutputColumnsScriptPath,
                tempDataTableScriptPath,
                tempDataTableOutputColumnsScriptPath,
                runStartTime);

            try
            {
                // Creating the output directory also creates TempPath, which the settings file
                // written next needs when no local download has created it yet.
                Directory.CreateDirectory(outputDirectoryPath);
                WriteSettingsTempFile(settings, settingsFilePath);

                // The scripts are copied after the settings are written but before the subprocess
                // starts, so it finds each one at its temporary path.
                if (hasDocumentScript)
                {
                    File.Copy(GetInputSettings.DocumentScriptPath, tempDocumentScriptPath);
                }

                if (hasDocumentOutputColumnsScript)
                {
                    File.Copy(GetInputSettings.DocumentOutputColumnsScriptPath, tempDocumentOutputColumnsScriptPath);
                }

                if (hasVisualScript)
                {
                    File.Copy(GetInputSettings.VisualScriptPath, tempVisualScriptPath);
                }

                if (hasVisualOutputColumnsScript)
                {
                    File.Copy(GetInputSettings.VisualOutputColumnsScriptPath, tempVisualOutputColumnsScriptPath);
                }

                if (hasDataTableScript)
                {
                    File.Copy(GetInputSettings.DataTableScriptPath, tempDataTableScriptPath);
                }

                if (hasDataTableOutputColumnsScript)
                {
                    File.Copy(GetInputSettings.DataTableOutputColumnsScriptPath, tempDataTableOutputColumnsScriptPath);
                }

                DateTime startTime = DateTime.Now;
                int timeoutMinutes = GetInputSettings.TimeoutMinutes;
                // A positive TimeoutMinutes sets a deadline counted from now; zero or a negative
                // value disables it through DateTime.MaxValue. With the default of 120, the
                // subprocess is killed at the first poll after 120 minutes.
                DateTime timeout = timeoutMinutes > 0 ? startTime.Add(TimeSpan.FromMinutes(timeoutMinutes)) : DateTime.MaxValue;

                string error;
                string output;
                PerformTestUsingSubProcessService(settingsFilePath, timeout, out error, out output);
                // HandleResults runs even when the subprocess failed, so the failure still
                // produces a Files row.
                HandleResults(settings, error, output, startTime, saveReload);
            }
            catch (ProgressCanceledException)
            {
            }
            finally
            {
                // Cancellation is swallowed above, so the worker ends quietly without merging
                // results. This cleanup still runs on every exit from the try, including other
                // exceptions, which then reach the logging in Run.
                DeleteTempFiles(settingsFilePath, settings);
            }

            return true;
        }

        /// <summary>
        /// Copies every InputSettings value, plus the per-test paths and credentials, into a
        /// TestSettings. The deprecated-renderer flag is the negation of
        /// RenderOriginalVisualizationsUsingNewAsynchAPI, and Key is a fresh GUID, so the plain and
        /// save/reload passes of one file get different keys. A new InputSettings property reaches
        /// the subprocess only if it is also mapped here.
        /// </summary>
        private TestSettings CreateSettings(string analysisOriginalFilePath, string analysisTempFilePath, string outputDirectoryPath, bool saveReload, string serverUrl, string moduleFolder, string username, string password, string oAuth2AuthToken, string clientCertificateThumbprint, string tempDocumentScriptPath, string tempDocumentOutputColumnsScriptPath, string tempVisualScriptPath, string tempVisualOutputColumnsScriptPath, string tempDataTableScriptPath, string tempDataTableOutputColumnsScriptPath, DateTime runStartTime)
        {
            InputSettings inputSettings = GetInputSettings;
            return new TestSettings
                   {
                       InputOriginalAnalysisFilePath = analysisOriginalFilePath,
                       InputTempAnalysisFilePath = analysisTempFilePath,
                       InputApplyBookmarks = inputSettings.ApplyBookmarks,
                       InputMaxBookmarks = inputSettings.MaxBookmarks,
                       InputCreateNewVisualizations = inputSettings.CreateNewVisualizations,
                       InputRenderOriginalVisualizations = inputSettings.RenderOriginalVisualizations,
                       InputRenderOriginalVisualizationsUsingDeprecatedVisualRender = !inputSettings.RenderOriginalVisualizationsUsingNewAsynchAPI,
                       InputInteractWithVisualizations = inputSettings.InteractWithVisualizations,
                       InputPerformFiltering = inputSettings.PerformFiltering,
                       InputMaxFilterings = inputSettings.MaxFilterings,
                       InputRemoveRenameColumns = inputSettings.RemoveRenameColumns,
                       InputMaxRemoveRenameColumns = inputSettings.MaxRemoveRenameColumns,
                       InputRemoveRenameTables = inputSettings.RemoveRenameTables,
                       InputMaxRemoveRenameTables = inputSettings.MaxRemoveRenameTables,
                       InputSaveReload = saveReload,
                       InputOriginalDocumentScriptPath = inputSettings.DocumentScriptPath,
                       InputTempDocumentScriptPath = tempDocumentScriptPath,
                       InputOriginalDocumentOutputColumnsScriptPath = inputSettings.DocumentOutputColumnsScriptPath,
                       InputTempDocumentOutputColumnsScriptPath = tempDocumentOutputColumnsScriptPath,
                       InputOriginalVisualScriptPath = inputSettings.VisualScriptPath,
                       InputTempVisualScriptPath = tempVisualScriptPath,
                       InputOriginalVisualOutputColumnsScriptPath = inputSettings.VisualOutputColumnsScriptPath,
                       InputTempVisualOutputColumnsScriptPath = tempVisualOutputColumnsScriptPath,
                       InputOriginalDataTableScriptPath = inputSettings.DataTableScriptPath,
                       InputTempDataTableScriptPath = tempDataTableScriptPath,
                       InputOriginalDataTableOutputColumnsScriptPath = inputSettings.DataTableOutputColumnsScriptPath,
                       InputTempDataTableOutputColumnsScriptPath = tempDataTableOutputColumnsScriptPath,
                       OutputDirectoryPath = outputDirectoryPath,
                       ServerUrl = serverUrl,
                       ModuleFolder = moduleFolder,
                       Username = username,
                       Password = password,
                       OAuth2AuthToken = oAuth2AuthToken,
                       ClientCertificateThumbprint = clientCertificateThumbprint,
                       Key = Guid.NewGuid().ToString(),
                       RunStartTime = runStartTime,
                       AllowDataFunctionScriptsExecution = inputSettings.AllowDataFunctionScriptsExecution,
                       WaitForAttachedDebugger = inputSettings.WaitForAttachedDebugger
                   };
        }

        /// <summary>
        /// Serializes the settings with BinaryFormatter to the file whose path is the subprocess's
        /// only argument, so both sides must use the same TestSettings type. The path is a new GUID
        /// name, so OpenWrite starts a new empty file.
        /// </summary>
        private void WriteSettingsTempFile(TestSettings settings, string settingsPath)
        {
            using (FileStream stream = File.OpenWrite(settingsPath))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, settings);
            }
        }

        /// <summary>
        /// Starts ApplicationProfilerTestRunner in a subprocess, with the settings path as its
        /// argument, and polls it every 500 ms. On exit it fills error and output from the
        /// redirected streams; on cancellation it kills the process tree and throws
        /// ProgressCanceledException; on the deadline it kills the tree and reports a timeout
        /// message. Start failures and other exceptions end up as text in error; only cancellation
        /// escapes.
        /// </summary>
        private void PerformTestUsingSubProcessService(string settingsFilePath, DateTime timeout, out string error, out string output)
        {
            error = string.Empty;
            output = string.Empty;

            SubprocessService subprocessService = analysisApplication.GetService<SubprocessService>();
            if (!subprocessService.Available)
            {
                error = "Subprocess service is not available!";
                return;
            }

            Type runnerType = typeof(ApplicationProfilerTestRunner);
            List<string> arguments = new List<string>();
            arguments.Add(settingsFilePath);

            try
            {
                using (Subprocess subprocess = subprocessService.StartSubprocess(runnerType, arguments, true, ref error))
                {
                    // A null subprocess means the service did not start it; any reason the service
                    // gave is already in error through the ref parameter.
                    if (subprocess == null)
                    {
                        return;
                    }

                    while (true)
                    {
                        // Exit is checked first, so a process that ends on the same poll as the
                        // deadline is still reported as finished.
                        if (subprocess.HasExited)
                        {
                            error = subprocess.RedirectedStandardError.Trim();
                            output = subprocess.RedirectedStandardOutput.Trim();
                            return;
                        }

                        if (IsCancelled())
                        {
                            KillProcessTree(subprocess.Process.Id, new HashSet<int>());
                            throw new ProgressCanceledException();
                        }

                        if (DateTime.Now > timeout)
                        {
                            KillProcessTree(subprocess.Process.Id, new HashSet<int>());
                            // After the kill, the total time comes from the process's start and
                            // exit times and the CPU time from its processor time, giving a
                            // message such as 'Timeout (CPU time / Total time: 00:42:10 /
                            // 02:00:03)'. Its 'Timeout (' prefix is what the summary and heat map
                            // expressions use to tell a timeout from a test failure. If the
                            // process has not exited yet, reading ExitTime throws, and the catch
                            // below appends that message to error.
                            string totalTime = subprocess.Process.ExitTime.Subtract(subprocess.Process.StartTime).ToString("hh\\:mm\\:ss");
                            string cpuTime = subprocess.Process.TotalProcessorTime.ToString("hh\\:mm\\:ss");
                            error = "Timeout (CPU time / Total time: " + cpuTime + " / " + totalTime + ")";
                            output = subprocess.RedirectedStandardOutput.Trim();
                            return;
                        }

                        Thread.Sleep(500);
                    }
                }
            }
            catch (ProgressCanceledException)
            {
                // Rethrown explicitly so the general catch below does not turn cancellation into
                // an error string.
                throw;
            }
            catch (Exception e)
            {
                // Appends rather than replaces, keeping any message the service already wrote into
                // error.
                error = error + e.Message;
            }
        }

        /// <summary>
        /// Merges one test's output directory into the shared tables under lockObject. Each .stdf
        /// file there maps to Prefix_&lt;its name&gt;.stdf in TableOutputDirectory. A new target
        /// takes the file's own schema and a header; an existing target first has its schema
        /// widened if the file brings columns it lacks, and then the rows are appended. A file that
        /// throws FormatException is skipped, and the rest are still merged.
        /// </summary>
        private void HandleResults(TestSettings settings, string error, string output, DateTime startTime, bool resaved)
        {
            lock (lockObject)
            {
                // Without any results from the sub process, at least report the failure.
                if (!File.Exists(Path.Combine(settings.OutputDirectoryPath, "Done")) && !File.Exists(Path.Combine(settings.OutputDirectoryPath, Prefix + "_Files.stdf")))
                {
                    // With neither the Done marker nor a Files table in the output, a minimal
                    // Files row is written carrying the error, or '(Unknown Error)' when stderr
                    // and exceptions gave no text.
                    error = string.IsNullOrWhiteSpace(error) ? "(Unknown Error)" : error;
                    WriteSimpleFilesTable(settings, error, output, startTime, resaved);
                }

                foreach (string resultFile in Directory.EnumerateFiles(settings.OutputDirectoryPath, "*.stdf"))
                {
                    string tableName = Path.GetFileNameWithoutExtension(resultFile);
                    // Example: with Prefix P, a result file Visualizations.stdf is merged into
                    // P_Visualizations.stdf in TableOutputDirectory.
                    string targetTablePath = Path.Combine(TableOutputDirectory, Prefix + "_" + tableName + ".stdf");
                    bool isNewTable = !File.Exists(targetTablePath);
                    try
                    {
                        using (FileStream stream = File.Open(resultFile, FileMode.Open))
                        using (StreamReader reader = new StreamReader(stream))
                        using (StdfTableReader tableReader = new StdfTableReader(reader))
                        {
                            StdfTableMetadata tableMetadata;
                            if (isNewTable)
                            {
                                tableMetadata = tableReader.TableMetadata;
                            }
                            else if (ShouldAddNewColumns(targetTablePath, tableReader.TableMetadata, out tableMetadata))
                            {
                                // ShouldAddNewColumns always sets tableMetadata to the target's
                                // columns followed by any new ones; the target file is rewritten
                                // only when that list actually grew. In both cases the rows are
                                // then appended with the merged schema.
                                AddNewColumnsWithNullValues(targetTablePath, settings, tableMetadata);
                            }

                            AddRows(targetTablePath, tableReader, tableMetadata, isNewTable);
                        }
                    }
                    catch (FormatException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Appends every remaining row of newTableReader to originalTable, writing the values in
        /// the order of tableMetadata. Each row starts with all target columns null, and values are
        /// read in the source's column order and matched by name ignoring case, so a column the
        /// source lacks stays null. Example: target A,B,C and source C,A write A's value, null,
        /// then C's value. A null read or a FormatException ends the copy, and the partly read row
        /// is dropped.
        /// </summary>
        private void AddRows(string originalTable, StdfTableReader newTableReader, StdfTableMetadata tableMetadata, bool writeHeader)
        {
            // Opened in append mode through RetryableFile, which retries on failure for up to ten
            // minutes; writeHeader is true only for a new target.
            using (FileStream stream = RetryableFile.Open(originalTable, FileMode.Append, FileAccess.Write, FileShare.Read))
            using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
            using (StdfTableWriter tableWriter = new StdfTableWriter(writer, tableMetadata, "2.0", writeHeader))
            {
                while (true)
                {
                    Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    foreach (StdfColumnMetadata column in tableMetadata.Columns)
                    {
                        row.Add(column.Name, null);
                    }

                    try
                    {
                        foreach (StdfColumnMetadata column in newTableReader.TableMetadata.Columns)
                        {
                            object value = newTableReader.ReadValue();
                            row[column.Name] = value;
                            if (value == null)
                            {
                                return;
                            }
                        }
                    }
                    catch (FormatException)
                    {
                        return;
                    }

                    foreach (StdfColumnMetadata column in tableMetadata.Columns)
                    {
                        tableWriter.WriteValue(row[column.Name]);
                    }

                    newTableReader.ReadLine();
                    tableWriter.WriteLine();
                }
            }
        }

        /// <summary>
        /// Builds the merged schema: the target's existing columns in their order, then each source
        /// column whose name, ignoring case, is not yet present, in source order. Returns true when
        /// at least one column was added. Example: existing A,B and new b,C give A,B,C and true.
        /// </summary>
        private bool ShouldAddNewColumns(string originalTable, StdfTableMetadata newTableMetadata, out StdfTableMetadata resultingTableMetadata)
        {
            using (FileStream stream = RetryableFile.Open(originalTable, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (StreamReader reader = new StreamReader(stream))
            using (StdfTableReader tableReader = new StdfTableReader(reader))
            {
                StdfTableMetadataBuilder metadataBuilder = new StdfTableMetadataBuilder();
                HashSet<string> columnNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                bool hasNewColumns = false;

                foreach (StdfColumnMetadata column in tableReader.TableMetadata.Columns)
                {
                    metadataBuilder.AddColumn(column);
                    columnNames.Add(column.Name);
                }

                foreach (StdfColumnMetadata column in newTableMetadata.Columns)
                {
                    if (!columnNames.Contains(column.Name))
                    {
                        columnNames.Add(column.Name);
                        metadataBuilder.AddColumn(column);
                        hasNewColumns = true;
                    }
                }

                resultingTableMetadata = metadataBuilder.Build();
                return hasNewColumns;
            }
        }

        /// <summary>
        /// Rewrites an existing table with the widened schema into a temp file in the test's output
        /// directory, which then replaces the original: each row's existing values are copied, then
        /// one null is written per added column. This relies on the added columns coming after the
        /// existing ones, as ShouldAddNewColumns builds them. Example: 3 existing and 5 merged
        /// columns give 2 nulls per row.
        /// </summary>
        private void AddNewColumnsWithNullValues(string tablePath, TestSettings settings, StdfTableMetadata tableMetadata)
        {
            string tempTablePath = Path.Combine(settings.OutputDirectoryPath, Guid.NewGuid() + ".stdf");

            using (FileStream inputStream = RetryableFile.Open(tablePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (StreamReader reader = new StreamReader(inputStream))
            using (StdfTableReader tableReader = new StdfTableReader(reader))
            using (FileStream outputStream = File.Open(tempTablePath, FileMode.Create))
            using (StreamWriter writer = new StreamWriter(outputStream, Encoding.UTF8))
            using (StdfTableWriter tableWriter = new StdfTableWriter(writer, tableMetadata, "2.0", true))
            {
                // The added columns are counted as the merged count minus the file's own count,
                // which holds because the merged schema starts with the file's own columns.
                int addedColumnCount = tableMetadata.Columns.Count - tableReader.ColumnCount;
                bool endOfTable = false;
                while (true)
                {
                    for (int column = 0; column < tableReader.ColumnCount; column++)
                    {
                        object value = tableReader.ReadValue();
                        if (value == null)
                        {
                            endOfTable = true;
                            break;
                        }

                        tableWriter.WriteValue(value);
                    }

                    if (endOfTable)
                    {
                        break;
                    }

                    for (int column = 0; column < addedColumnCount; column++)
                    {
                        tableWriter.WriteValue(null);
                    }

                    tableReader.ReadLine();
                    tableWriter.WriteLine();

                    // Cancellation is checked after each row because large tables take a while to
                    // rewrite. Throwing here leaves the original table untouched, since it is only
                    // replaced after the loop.
                    if (IsCancelled())
                    {
                        throw new ProgressCanceledException();
                    }
                }
            }

            // The original is replaced by one overwriting copy; the temp file stays in the output
            // directory, and DeleteTempFiles removes it.
            RetryableFile.CopyWithOverwrite(tempTablePath, tablePath);
        }

        /// <summary>
        /// Deletes the settings file and the whole output directory (results, script copies and
        /// widened temp tables) in separate try blocks, so a failure to remove one still lets the
        /// other be attempted. Failures are only written to standard error.
        /// </summary>
        private void DeleteTempFiles(string settingsFilePath, TestSettings settings)
        {
            try
            {
                File.Delete(settingsFilePath);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Unable to delete settingsFilePath: " + settingsFilePath + Environment.NewLine + e.Message);
            }

            try
            {
                Directory.Delete(settings.OutputDirectoryPath, true);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Unable to delete output temp directory: " + settings.OutputDirectoryPath + Environment.NewLine + e.Message);
            }
        }

        /// <summary>
        /// Test options persisted with the Configuration and copied into each TestSettings by
        /// CreateSettings. Every property is a bool, int or string, so Clone copies them all in
        /// full; a new property must be added to Clone as well, or it is lost through
        /// GetClonedConfiguration and ApplyConfiguration.
        /// </summary>
        [DataContract]
        public class InputSettings
        {
            [DataMember]
            public bool RenderOriginalVisualizations { get; set; }

            /// <summary>
            /// Defaults to true in the Configuration constructor; TestSettings receives its
            /// negation as the deprecated-renderer flag.
            /// </summary>
            [DataMember]
            public bool RenderOriginalVisualizationsUsingNewAsynchAPI { get; set; }

            [DataMember]
            public bool InteractWithVisualizations { get; set; }

            [DataMember]
            public bool PerformFiltering { get; set; }

            [DataMember]
            public int MaxFilterings { get; set; }

            [DataMember]
            public bool ApplyBookmarks { get; set; }

            [DataMember]
            public int MaxBookmarks { get; set; }

            [DataMember]
            public bool RemoveRenameColumns { get; set; }

            [DataMember]
            public int MaxRemoveRenameColumns { get; set; }

            [DataMember]
            public bool RemoveRenameTables { get; set; }

            [DataMember]
            public int MaxRemoveRenameTables { get; set; }

            [DataMember]
            public bool CreateNewVisualizations { get; set; }

            /// <summary>
            /// When set, Run tests every file a second time with saveReload true.
            /// </summary>
            [DataMember]
            public bool SaveReload { get; set; }

            /// <summary>
            /// Zero or a negative value disables the per-test timeout in TestFile; the default is
            /// 120.
            /// </summary>
            [DataMember]
            public int TimeoutMinutes { get; set; }

            /// <summary>
            /// Upper bound on the test threads running at once in Run; the default is the processor
            /// count.
            /// </summary>
            [DataMember]
            public int MaxTestThreads { get; set; }

            /// <summary>
            /// The script paths are optional: null or empty means no script. Otherwise the file is
            /// copied into each test's output directory before the subprocess starts, and both the
            /// original and the copy path go into TestSettings.
            /// </summary>
            [DataMember]
            public string DocumentScriptPath { get; set; }

            [DataMember]
            public string DocumentOutputColumnsScriptPath { get; set; }

            [DataMember]
            public string VisualScriptPath { get; set; }

            [DataMember]
            public string VisualOutputColumnsScriptPath { get; set; }

            [DataMember]
            public string DataTableScriptPath { get; set; }

            [DataMember]
            public string DataTableOutputColumnsScriptPath { get; set; }

            [DataMember]
            public bool AllowDataFunctionScriptsExecution { get; set; }

            [DataMember]
            public bool WaitForAttachedDebugger { get; set; }

            internal InputSettings Clone()
            {
                return new InputSettings
                       {
                           RenderOriginalVisualizations = RenderOriginalVisualizations,
                           RenderOriginalVisualizationsUsingNewAsynchAPI = RenderOriginalVisualizationsUsingNewAsynchAPI,
                           InteractWithVisualizations = InteractWithVisualizations,
                           PerformFiltering = PerformFiltering,
                           MaxFilterings = MaxFilterings,
                           ApplyBookmarks = ApplyBookmarks,
                           MaxBookmarks = MaxBookmarks,
                           RemoveRenameColumns = RemoveRenameColumns,
                           MaxRemoveRenameColumns = MaxRemoveRenameColumns,
                           RemoveRenameTables = RemoveRenameTables,
                           MaxRemoveRenameTables = MaxRemoveRenameTables,
                           CreateNewVisualizations = CreateNewVisualizations,
                           SaveReload = SaveReload,
                           TimeoutMinutes = TimeoutMinutes,
                           MaxTestThreads = MaxTestThreads,
                           DocumentScriptPath = DocumentScriptPath,
                           DocumentOutputColumnsScriptPath = DocumentOutputColumnsScriptPath,
                           VisualScriptPath = VisualScriptPath,
                           VisualOutputColumnsScriptPath = VisualOutputColumnsScriptPath,
                           DataTableScriptPath = DataTableScriptPath,
                           DataTableOutputColumnsScriptPath = DataTableOutputColumnsScriptPath,
                           AllowDataFunctionScriptsExecution = AllowDataFunctionScriptsExecution,
                           WaitForAttachedDebugger = WaitForAttachedDebugger
                       };
            }
        }

        /// <summary>
        /// Pairs the original path of an analysis with the local temporary file that tests read.
        /// Dispose deletes that temporary file, including content loaded from the library to a
        /// local path.
        /// </summary>
        public class DownloadedFile : IDisposable
        {
            private readonly string originalFilePath;
            private readonly string tempFilePath;

            public DownloadedFile(string originalFilePath, string tempFilePath)
            {
                this.originalFilePath = originalFilePath;
                this.tempFilePath = tempFilePath;
            }

            public string TempFilePath
            {
                get { return tempFilePath; }
            }

            public string OriginalFilePath
            {
                get { return originalFilePath; }
            }

            /// <summary>
            /// Tries to delete the file up to 11 times, clearing its attributes first so a
            /// read-only file can go, and sleeping 100 ms after every attempt, even a successful
            /// one. Attempt one runs with retries at 0, ++retries lets values 1 to 10 through, and
            /// after the eleventh attempt it reaches 11 and the loop stops. The expected IO errors
            /// are swallowed, so a file that stays locked is left in place.
            /// </summary>
            public void Dispose()
            {
                bool deleted = false;
                int retries = 0;
                do
                {
                    try
                    {
                        File.SetAttributes(tempFilePath, FileAttributes.Normal);
                        File.Delete(tempFilePath);
                        deleted = true;
                    }
                    catch (ArgumentException)
                    {
                    }
                    catch (DirectoryNotFoundException)
                    {
                    }
                    catch (IOException)
                    {
                    }
                    catch (NotSupportedException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }

                    Thread.Sleep(100);
                }
                while (++retries <= 10 && !deleted);
            }
        }

        /// <summary>
        /// Represents a file which may be downloaded to a local destination through a call to <see cref="Download"/>.
        /// </summary>
        /// <remarks>A downloadable file may exist locally already, however.</remarks>
        public abstract class DownloadableFile
        {
            private readonly string originalFilePath;

            protected DownloadableFile(string originalFilePath)
            {
                this.originalFilePath = originalFilePath;
            }

            public string OriginalFilePath
            {
                get { return originalFilePath; }
            }

            /// <summary>
            /// Both shown implementations return null instead of throwing when the file cannot be
            /// made local, and Run skips such files.
            /// </summary>
            public abstract DownloadedFile Download();
        }

        public class DownloadableFileLocal : DownloadableFile
        {
            public DownloadableFileLocal(string originalFilePath)
                : base(originalFilePath)
            {
            }

            /// <summary>
            /// Copies the file into TempPath under a new GUID name with a .dxp extension, so tests
            /// work on the copy and dispose deletes only the copy, not the original.
            /// </summary>
            public override DownloadedFile Download()
            {
                try
                {
                    Directory.CreateDirectory(TempPath);
                    string tempFilePath = Path.Combine(TempPath, Guid.NewGuid() + ".dxp");
                    File.Copy(OriginalFilePath, tempFilePath);
                    return new DownloadedFile(OriginalFilePath, tempFilePath);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public class DownloadableFileLibrary : DownloadableFile
        {
            private readonly Guid guid;
            private readonly InternalLibraryManager internalLibraryManager;

            public DownloadableFileLibrary(InternalLibraryManager internalLibraryManager, string originalFilePath, Guid libraryGuid)
                : base(originalFilePath)
            {
                this.internalLibraryManager = internalLibraryManager;
                guid = libraryGuid;
            }

            /// <summary>
            /// Loads the library entry's content to a local path chosen by the library manager;
            /// that path becomes TempFilePath and is deleted when the DownloadedFile is disposed.
            /// </summary>
            public override DownloadedFile Download()
            {
                try
                {
                    LibraryEntry libraryEntry = internalLibraryManager.GetEntry(guid, LibraryEntry.Fields.All);
                    string path = internalLibraryManager.LoadContent(libraryEntry);

                    return new DownloadedFile(OriginalFilePath, path);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Persistent settings: inputs, output folder, prefix and test options. The KnownType
        /// attributes let DataContractSerializer read and write the concrete InputPathItem
        /// subclasses held in Inputs, so a new subclass needs its own attribute here.
        /// </summary>
        [DataContract]
        [KnownType(typeof(LocalFileItem))]
        [KnownType(typeof(LocalFolderItem))]
        [KnownType(typeof(LibraryFileInputPathItem))]
        [KnownType(typeof(LibraryFolderInputPathItem))]
        [KnownType(typeof(LibrarySearchInputPathItem))]
        internal class Configuration
        {
            /// <summary>
            /// Defaults: output to the desktop, the prefix ApplicationProfiler, no inputs,
            /// MaxTestThreads equal to the processor count, MaxRemoveRenameColumns 15,
            /// TimeoutMinutes 120 and the new asynchronous rendering API. DataContractSerializer
            /// does not run this constructor when loading, so these defaults apply only to new or
            /// reset configurations.
            /// </summary>
            internal Configuration()
            {
                TableOutputDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                Prefix = "ApplicationProfiler";
                Inputs = new HashSet<InputPathItem>();
                InputSettings = new InputSettings
                                {
                                    MaxTestThreads = Environment.ProcessorCount,
                                    MaxRemoveRenameColumns = 15,
                                    TimeoutMinutes = 120
                                };
                // True by default.
                InputSettings.RenderOriginalVisualizationsUsingNewAsynchAPI = true;
            }

            [DataMember]
            internal HashSet<InputPathItem> Inputs { get; set; }

            [DataMember]
            internal InputSettings InputSettings { get; set; }

            [DataMember]
            internal string TableOutputDirectory { get; set; }

            [DataMember]
            internal string Prefix { get; set; }

            internal static Configuration Load(string filePath)
            {
                using (FileStream fileStream = File.OpenRead(filePath))
                {
                    return (Configuration)new DataContractSerializer(typeof(Configuration)).ReadObject(fileStream);
                }
            }

            /// <summary>
            /// File.Create truncates an existing file, so saving replaces any previous
            /// configuration at that path.
            /// </summary>
            internal void Save(string filePath)
            {
                using (FileStream fileStream = File.Create(filePath))
                {
                    new DataContractSerializer(typeof(Configuration)).WriteObject(fileStream, this);
                }
            }

            /// <summary>
            /// Copies the settings and clones each input item, so the new set holds distinct
            /// instances. Because set membership is by reference, items taken from a clone cannot
            /// be removed from the original with RemoveInput.
            /// </summary>
            internal Configuration Clone()
            {
                return new Configuration
                       {
                           TableOutputDirectory = TableOutputDirectory,
                           Prefix = Prefix,
                           InputSettings = InputSettings.Clone(),
                           Inputs = new HashSet<InputPathItem>(Inputs.Select(i => i.Clone()))
                       };
            }
        }

        /// <summary>
        /// Base of every input kind. FileCount should match the number of files GetFiles yields,
        /// since Run uses it only as the progress total; Clone returns a new instance with the same
        /// data; ToString returns the title.
        /// </summary>
        [DataContract]
        public abstract class InputPathItem
        {
            /// <summary>
            /// The title is serialized as a data member even though it is readonly, because
            /// DataContractSerializer sets fields by reflection when loading.
            /// </summary>
            [DataMember]
            private readonly string title;

            protected InputPathItem(string title)
            {
                this.title = title;
            }

            public string Title
            {
                get { return title; }
            }

            public abstract int FileCount(AnalysisApplication context);

            public abstract IEnumerable<DownloadableFile> GetFiles(AnalysisApplication context);

            public abstract InputPathItem Clone();

            public override string ToString()
            {
                return Title;
            }
        }

        [DataContract]
        public class LocalFolderItem : InputPathItem
        {
            public LocalFolderItem(string path)
                : base(path)
            {
            }

            /// <summary>
            /// Lists every .dxp file under the folder, including subfolders. The extra EndsWith
            /// check is needed because a three-letter extension in a search pattern also matches
            /// longer extensions, so '*.dxp' alone would also return a file ending in .dxpx. ToList
            /// fixes the result for a single use, but FileCount and GetFiles each scan the disk
            /// again.
            /// </summary>
            private IEnumerable<string> FilePaths
            {
                get
                {
                    return Directory.EnumerateFiles(Title, "*.dxp", SearchOption.AllDirectories).Where(possibleDxpFile => possibleDxpFile.ToLowerInvariant().EndsWith(".dxp")).ToList();
                }
            }

            public override int FileCount(AnalysisApplication context)
            {
                return FilePaths.Count();
            }

            public override IEnumerable<DownloadableFile> GetFiles(AnalysisApplication context)
            {
                foreach (string path in FilePaths)
                {
                    yield return new DownloadableFileLocal(path);
                }
            }

            public override InputPathItem Clone()
            {
                return new LocalFolderItem(Title);
            }
        }

        [DataContract]
        public class LocalFileItem : InputPathItem
        {
            public LocalFileItem(string path)
                : base(path)
            {
            }

            /// <summary>
            /// A single local file always counts as one; its title is the file path.
            /// </summary>
            public override int FileCount(AnalysisApplication context)
            {
                return 1;
            }

            public override IEnumerable<DownloadableFile> GetFiles(AnalysisApplication context)
            {
                yield return new DownloadableFileLocal(Title);
            }

            public override InputPathItem Clone()
            {
                return new LocalFileItem(Title);
            }
        }

        [DataContract]
        public class LibraryFileInputPathItem : InputPathItem
        {
            [DataMember]
            private readonly Guid guid;

            public LibraryFileInputPathItem(string title, Guid libraryGuid)
                : base(title)
            {
                guid = libraryGuid;
            }

            public override int FileCount(AnalysisApplication context)
            {
                return (1);
            }

            /// <summary>
            /// The library entry is looked up when GetFiles is enumerated, and its library path
            /// becomes the original path shown in progress labels and written into the settings.
            /// </summary>
            public override IEnumerable<DownloadableFile> GetFiles(AnalysisApplication context)
            {
                InternalLibraryManager internalLibraryManager = context.GetService<InternalLibraryManager>();
                LibraryEntry libraryEntry = internalLibraryManager.GetEntry(guid, LibraryEntry.Fields.All);
                yield return new DownloadableFileLibrary(internalLibraryManager, libraryEntry.Path, guid);
            }

            public override InputPathItem Clone()
            {
                return new LibraryFileInputPathItem(Title, guid);
            }
        }

        [DataContract]
        public class LibraryFolderInputPathItem : InputPathItem
        {
            [DataMember]
            private readonly Guid guid;

            public LibraryFolderInputPathItem(string title, Guid libraryGuid)
                : base(title)
            {
                guid = libraryGuid;
            }

            /// <summary>
            /// Counting walks the whole folder tree once, and GetFiles walks it again, so the
            /// library is queried twice for each folder input.
            /// </summary>
            public override int FileCount(AnalysisApplication context)
            {
                return (from id in GetAllAnalysesRecursively(context.GetService<InternalLibraryManager>(), guid)
                        select id).Count();
            }

            public override IEnumerable<DownloadableFile> GetFiles(AnalysisApplication context)
            {
                InternalLibraryManager internalLibraryManager = context.GetService<InternalLibraryManager>();

                foreach (Guid id in GetAllAnalysesRecursively(context.GetService<InternalLibraryManager>(), guid))
                {
                    LibraryEntry libraryEntry = internalLibraryManager.GetEntry(id, LibraryEntry.Fields.All);
                    yield return new DownloadableFileLibrary(internalLibraryManager, libraryEntry.Path, id);
                }
            }

            public override InputPathItem Clone()
            {
                return new LibraryFolderInputPathItem(Title, guid);
            }

            /// <summary>
            /// Depth-first walk over the entries of the types allowed for the analysis-import
            /// operation: folders are descended into, and any entry of the Analysis type is
            /// yielded. The two checks are independent, and the recursion puts the analyses inside
            /// a folder before the entries that follow that folder.
            /// </summary>
            private IEnumerable<Guid> GetAllAnalysesRecursively(InternalLibraryManager internalLibraryManager, Guid id)
            {
                List<LibraryEntry> subs = internalLibraryManager.ListSubItems(id, internalLibraryManager.GetTypesForOperation("client.import.analysis_files"),
                                                                              LibraryEntry.Fields.ItemType);
                foreach (LibraryEntry item in subs)
                {
                    if (item.IsFolder)
                    {
                        foreach (Guid guid1 in GetAllAnalysesRecursively(internalLibraryManager, item.Id))
                        {
                            yield return guid1;
                        }
                    }

                    if (item.ItemType.Equals(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Analysis)))
                    {
                        yield return item.Id;
                    }
                }
            }
        }

        [DataContract]
        public class LibrarySearchInputPathItem : InputPathItem
        {
            [DataMember]
            private readonly string pattern;

            public LibrarySearchInputPathItem(string pattern)
                : base(pattern)
            {
                this.pattern = pattern;
            }

            /// <summary>
            /// The count runs the same search as GetFiles, including hidden items and only Analysis
            /// entries.
            /// </summary>
            public override int FileCount(AnalysisApplication context)
            {
                return (from libraryEntry in GetAnalysisEntries(context.GetService<InternalLibraryManager>())
                        select libraryEntry).Count();
            }

            public override IEnumerable<DownloadableFile> GetFiles(AnalysisApplication context)
            {
                InternalLibraryManager internalLibraryManager = context.GetService<InternalLibraryManager>();
                foreach (LibraryEntry libraryEntry in GetAnalysisEntries(context.GetService<InternalLibraryManager>()))
                {
                    yield return new DownloadableFileLibrary(internalLibraryManager, libraryEntry.Path, libraryEntry.Id);
                }
            }

            public override InputPathItem Clone()
            {
                return new LibrarySearchInputPathItem(pattern);
            }

            /// <summary>
            /// Searches with the stored pattern, restricted to Analysis items and including hidden
            /// ones.
            /// </summary>
            private IEnumerable<LibraryEntry> GetAnalysisEntries(InternalLibraryManager internalLibraryManager)
            {
                SearchParameters searchParameters = new SearchParameters();
                searchParameters.AddItemType(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.Analysis));
                searchParameters.IncludeHiddenItems = true;
                searchParameters.SearchPattern = pattern;
                return internalLibraryManager.Search(searchParameters, LibraryEntry.Fields.All);
            }
        }

        /// <summary>
        /// Handles safe opening/creating/moving of files.
        /// </summary>
        private static class RetryableFile
        {
            /// <summary>
            /// Opens a file with retries; for Create, CreateNew and Append it first creates the
            /// parent folder. The stream variable is assigned only when File.Open succeeds, so a
            /// failed attempt leaves no stream open.
            /// </summary>
            public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share)
            {
                FileStream stream = null;
                Try(() =>
                    {
                        if (mode == FileMode.Create || mode == FileMode.CreateNew || mode == FileMode.Append)
                        {
                            CreateDirectoryIfNeeded(path);
                        }

                        stream = File.Open(path, mode, access, share);
                    });
                    return stream;
            }

            /// <summary>
            /// Copies over destPath with retries, creating its folder first.
            /// </summary>
            public static void CopyWithOverwrite(string sourcePath, string destPath)
            {
                Try(() =>
                    {
                        CreateDirectoryIfNeeded(destPath);
                        File.Copy(sourcePath, destPath, true);
                    });
            }

            /// <summary>
            /// Runs the action until it succeeds or ten minutes have passed, sleeping a random 1 to
            /// 3 seconds after each failure and then checking cancellation, which throws
            /// ProgressCanceledException. A success clears the remembered exception and stops the
            /// loop; if time runs out, the last failure is rethrown. The action may therefore run
            /// many times and must tolerate being repeated.
            /// </summary>
            private static void Try(Action a)
            {
                DateTime giveUp = DateTime.Now + TimeSpan.FromMinutes(10);
                Random rnd = new Random();
                Exception cachedException = null;
                while (DateTime.Now <= giveUp)
                {
                    try
                    {
                        a();
                        cachedException = null;
                    }
                    catch (Exception e)
                    {
                        // Wait for a short while before next try.
                        Thread.Sleep(rnd.Next(1000, 3000));
                        cachedException = e;
                        if (IsCancelled())
                        {
                            throw new ProgressCanceledException();
                        }

                        continue;
                    }

                    break;
                }

                if (cachedException != null)
                {
                    throw cachedException;
                }
            }

            /// <summary>
            /// Path.GetDirectoryName gives an empty string or null for a bare file name or a root,
            /// in which case nothing is created.
            /// </summary>
            private static void CreateDirectoryIfNeeded(string path)
            {
                string localDir = Path.GetDirectoryName(path);
                if (string.IsNullOrWhiteSpace(localDir))
                {
                    return;
                }

                if (!Directory.Exists(localDir))
                {
                    Directory.CreateDirectory(localDir);
                }
            }
        }
    }
}
