/*
 * Runs one unattended profiling pass over an analysis file in a headless application and records
 * what it finds as STDF tables in the output directory. The constructor reads serialized
 * TestSettings, optionally applies feature toggles and builds either an authenticated or an
 * offline connectivity service, then runs SetUp, RunTest and TearDown through a
 * HeadlessApplicationThread before writing a "Done" marker and exiting the process. RunTest opens
 * the file, writes the data table, column, relation, column-match and visualization tables, and
 * then exercises bookmarks, marking, highlighting, filtering, column and table removal and
 * renaming, and new visualizations, checking undo and redo counts along the way. Optional Python
 * scripts declare extra output columns and fill their values per document, table or visual. Every
 * stage wraps its failures with the name of the item it was on, and RunTest records them as a load
 * or test exception in Files.stdf.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Scripting;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Formats.Stdf;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.License.Cache;
using static Elteno.Dxp.Framework.Licenses.Administrator.Functions;
using static Elteno.Dxp.Framework.Licenses.EnterprisePlayer.Functions;
using static Elteno.Dxp.Framework.Licenses.Metrics.Functions;
using static Elteno.Dxp.Framework.Licenses.Professional.Functions;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;
using Elteno.Dxp.Web;
using Cryptography = Elteno.Dxp.Internal.Utilities.Cryptography;

namespace Elteno.Dxp.ApplicationProfiler
{
	/// <summary>
	/// All work happens inside the constructor, which ends the process with Environment.Exit, so an
	/// instance is never used after construction.
	/// </summary>
	internal class ApplicationProfilerTestRunner
	{
		/// <summary>
		/// Platform calls used only by DisableDrWatson to keep crashes from raising system dialogs
		/// and to harden the process heap.
		/// </summary>
		private static class NativeMethods
		{
			/// <summary>
			/// Sets the process error mode and returns the previous mode, which the caller ignores.
			/// </summary>
			[DllImport("kernel32.dll", EntryPoint = "SetErrorMode")]
			public static extern uint SetErrorMode(uint uMode);

			/// <summary>
			/// Takes the executable file name, not a full path; SetLastError is set, but the
			/// boolean result is never checked.
			/// </summary>
			[DllImport("faultrep.dll", EntryPoint = "AddERExcludedApplication", CharSet = CharSet.Unicode, SetLastError = true)]
			public static extern bool AddERExcludedApplication(string name);

			/// <summary>
			/// HeapEnableTerminationOnCorruption takes no information buffer, so the caller passes
			/// IntPtr.Zero for both the buffer and its length.
			/// </summary>
			[DllImport("kernel32.dll", EntryPoint = "HeapSetInformation")]
			public static extern bool HeapSetInformation(
				IntPtr HeapHandle,
				int HeapInformationClass,
				IntPtr HeapInformation,
				IntPtr HeapInformationLength);

			[DllImport("kernel32.dll", EntryPoint = "GetProcessHeap")]
			public static extern IntPtr GetProcessHeap();
		}

		/// <summary>
		/// Deserialized once in the constructor; it supplies every input and output path and the
		/// switches and limits for each optional test stage.
		/// </summary>
		private readonly TestSettings settings;

		/// <summary>
		/// The next three registries are created in SetUp in this order, and TearDown disposes them
		/// in the reverse order.
		/// </summary>
		private GlobalServiceRegistry globalServices;
		private UserServiceRegistry userServiceRegistry;
		private TestPromptService testPromptService;
		/// <summary>
		/// Stays null until SetUp runs; RunTest reads its Document, which is null once the document
		/// is closed.
		/// </summary>
		private AnalysisApplication mainApplication;
		/// <summary>
		/// Read by FlushInvocationQueueAndWaitForCompletion to decide when all background work has
		/// drained; assigned in SetUp.
		/// </summary>
		private BackgroundJobTrackerService backgroundJobTrackerService;

		/// <summary>
		/// Service factory for the Player client type that differs from its base only in the
		/// license manager it registers.
		/// </summary>
		private class FrameworkOverrideServiceFactory : FrameworkServiceFactory
		{
			public FrameworkOverrideServiceFactory() : base(Elteno.Dxp.Internal.Utilities.ClientType.Player)
			{
			}

			/// <summary>
			/// Does not call the base method, so the only license manager in the registry is the
			/// one built from the in-memory cache below.
			/// </summary>
			protected override void RegisterLicenseManager(ServiceRegistry serviceRegistry)
			{
				serviceRegistry.Register(CreateLicenseManager());
			}

			/// <summary>
			/// Builds a license cache holding four licenses, each identified only by the ParentId
			/// of a feature from the statically imported Functions classes, and wraps it in a
			/// Player license manager.
			/// </summary>
			private static Elteno.Dxp.Framework.License.LicenseManager CreateLicenseManager()
			{
				var licenseCache = new Elteno.Dxp.Framework.License.Cache.LicenseCache();

				var license1 = new Elteno.Dxp.Framework.License.Cache.License { Id = OpenFileData.ParentId };
				var license2 = new Elteno.Dxp.Framework.License.Cache.License { Id = OpenLinkedData.ParentId };
				var license3 = new Elteno.Dxp.Framework.License.Cache.License { Id = AdvancedAggregationMethods.ParentId };
				var license4 = new Elteno.Dxp.Framework.License.Cache.License { Id = Administrate.ParentId };
				licenseCache.License = new[] { license1, license2, license3, license4 };

				return new Elteno.Dxp.Framework.License.LicenseManager(licenseCache, Elteno.Dxp.Internal.Utilities.ClientType.Player);
			}
		}

		/// <summary>
		/// Stands in for interactive prompts: it answers every prompt with Yes and keeps any
		/// DataLoadReport it is shown, so load problems can be reported instead of blocking the
		/// run.
		/// </summary>
		private class TestPromptService : IPromptUserService
		{
			/// <summary>
			/// The last report received through Prompt or SetLoadReport; Clear resets it to null.
			/// </summary>
			private DataLoadReport loadReport;

			private DataLoadReport DataLoadReport
			{
				get
				{
					return this.loadReport;
				}
			}

			public void SetLoadReport(DataLoadReport loadReport)
			{
				this.loadReport = loadReport;
			}

			public void Clear()
			{
				this.loadReport = null;
			}

			/// <summary>
			/// Returns an empty string when no report is held; otherwise a header line followed by
			/// an errors section and a warnings section, each printed only when its count is above
			/// zero. For example, a report with 2 errors and no warnings gives the header, "There
			/// are 2 error(s):" and two lines indented by four spaces.
			/// </summary>
			public string GetErrorMessage()
			{
				if (this.DataLoadReport == null)
				{
					return string.Empty;
				}

				var errorMessage = new StringBuilder("Problems with linked data:");
				errorMessage.Append(Environment.NewLine);
				if (this.DataLoadReport.Errors.Count > 0)
				{
					errorMessage.AppendLine("There are " + this.DataLoadReport.Errors.Count + " error(s):");
					foreach (var error in this.DataLoadReport.Errors)
					{
						errorMessage.AppendLine("    " + error);
					}
				}

				if (this.DataLoadReport.Warnings.Count > 0)
				{
					errorMessage.AppendLine("There are " + this.DataLoadReport.Warnings.Count + " warnings(s):");
					foreach (var warning in this.DataLoadReport.Warnings)
					{
						errorMessage.AppendLine("    " + warning);
					}
				}

				return errorMessage.ToString();
			}
			#region IPromptUserService implementation

			/// <summary>
			/// The model is stored only when modelType is exactly DataLoadReport, since this is a
			/// type equality check, not an assignability check; the answer is Yes for every model
			/// either way.
			/// </summary>
			public PromptResult Prompt(object promptModel, Type modelType)
			{
				if (modelType == typeof(DataLoadReport))
				{
					this.loadReport = (DataLoadReport)promptModel;
				}

				return PromptResult.Yes;
			}

			public bool IsPromptSupported()
			{
				return true;
			}

			/// <summary>
			/// Only an exact DataLoadReport type is claimed, even though IsPromptSupported always
			/// reports true.
			/// </summary>
			public bool CanPrompt(Type modelType)
			{
				if (modelType == typeof(DataLoadReport))
				{
					return true;
				}

				return false;
			}

			/// <summary>
			/// The test runs unattended, so a custom prompt script runs at once on the calling thread.
			/// </summary>
			public void ExecuteCustomScript(Action action)
			{
				// Any exception thrown by the action propagates straight to the caller.
				action();
			}

			#endregion IPromptUserService implementation
		}

		/// <summary>
		/// args[0] is the path to a serialized TestSettings file and the optional args[1] is a
		/// feature toggles file; on success the constructor never returns, because the process
		/// exits at its end.
		/// </summary>
		public ApplicationProfilerTestRunner(object[] args)
		{
			// Lowers this process's scheduling priority so a long profiling run competes less with
			// other work on the machine.
			Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.BelowNormal;

			// Both steps run before the arguments are checked, so even an argument error occurs
			// with error dialogs suppressed and assert logging in place.
			DisableDrWatson();
			InitializeDebugAssertLogging();

			// Exactly one or two arguments are accepted; anything else throws from the
			// constructor.
			if (args.Length < 1 || args.Length > 2)
			{
				throw new ArgumentException("Wrong number of arguments.");
			}

			this.settings = GetSettings((string)args[0]);
			// Polls every 100 ms with no timeout until a debugger attaches, then breaks into it.
			if (this.settings.WaitForAttachedDebugger)
			{
				while (!Debugger.IsAttached)
				{
					System.Threading.Thread.Sleep(100);
				}

				Debugger.Break();
			}

			// Toggles are applied before any service, module or application object is created.
			if (args.Length > 1)
			{
				var featureTogglesFilePath = (string)args[1];
				this.ApplyFeatureTogglesFromFile(featureTogglesFilePath);
			}

			// Runs on the calling thread before the headless thread starts; it also sets the
			// current principal, either authenticated or offline.
			var connectivityService = this.CreateConnectivityService();

			// SetUp, RunTest and TearDown all run through this runner;
			// FlushInvocationQueueAndWaitForCompletion casts the current application thread to
			// HeadlessApplicationThread and depends on that.
			var runner = new HeadlessApplicationThread();
			runner.AssociateAndImpersonate(() =>
			{
				// SetUp sits outside the try, so if it throws, TearDown is skipped and the
				// exception leaves the constructor before the Done marker is written.
				var analysisView = this.SetUp(connectivityService);
				try
				{
					// Makes the new analysis view current only while RunTest runs; the scope
					// closes before TearDown disposes the application.
					using (AnalysisView.BeginUse(analysisView))
					{
						this.RunTest();
					}
				}
				finally
				{
					// RunTest catches its own exceptions, so this mainly protects against failures
					// in its finally block, such as writing Files.stdf.
					this.TearDown();
				}
			});

			// An empty file named Done is created only when the whole headless run returns
			// normally, so its presence shows that Files.stdf and the other tables were written.
			var outputFilePath = Path.Combine(this.settings.OutputDirectoryPath, "Done");
			File.Create(outputFilePath);

			Environment.Exit(0);
		}

		/// <summary>
		/// Lines look like "ON:name" or "OFF:name"; any other line is ignored, the name is taken as
		/// is without trimming, and a later line for the same name overrides an earlier one. For
		/// example, "ON:A" followed by "OFF:A" leaves A set to false.
		/// </summary>
		private void ApplyFeatureTogglesFromFile(string featureTogglesFilename)
		{
			var featureToggleLines = File.ReadAllLines(featureTogglesFilename);

			var togglesFromFile = new Dictionary<string, bool>();
			foreach (var line in featureToggleLines)
			{
				var name = string.Empty;
				var value = false;

				if (line.StartsWith("ON:"))
				{
					name = line.Substring(3);
					value = true;
				}

				if (line.StartsWith("OFF:"))
				{
					name = line.Substring(4);
				}

				// A bare "ON:" or "OFF:" line produces an empty name and is skipped.
				if (!string.IsNullOrWhiteSpace(name))
				{
					togglesFromFile[name] = value;
				}
			}

			// Walks the toggle menu tree: a node with non-null Children is a group and is recursed
			// into, and only leaf nodes take values. Each matched name is removed from the
			// dictionary, so anything left afterwards was never found.
			void HandleFeatureToggleNodes(IEnumerable<Internal.FeatureToggles.MenuNode> nodes)
			{
				foreach (var node in nodes)
				{
					if (node.Children != null)
					{
						HandleFeatureToggleNodes(node.Children);
					}
					else
					{
						// If two leaves share a name, only the first one visited gets the value,
						// because the entry is removed right after it is used.
						if (togglesFromFile.ContainsKey(node.Name))
						{
							var value = togglesFromFile[node.Name];
							node.Value = value;

							togglesFromFile.Remove(node.Name);
						}
					}
				}
			}

			HandleFeatureToggleNodes(Internal.FeatureToggles.GetMenuNodes());

			// Every leftover name is reported in a single exception, for example "Unknown feature
			// toggles: A, B", which aborts the constructor before any services are built.
			if (togglesFromFile.Any())
			{
				var missing = string.Empty;
				foreach (var unhandled in togglesFromFile)
				{
					if (missing != string.Empty)
					{
						missing += ", ";
					}
					missing += unhandled.Key;
				}
				throw new InvalidOperationException("Unknown feature toggles: " + missing);
			}
		}

		/// <summary>
		/// Writes the file level test results.
		/// </summary>
		/// <param name="settings">The settings.</param>
		/// <param name="startTime">Time when this application instance started</param>
		/// <param name="fileVersion">File version</param>
		/// <param name="exceptionDuringLoad">Empty if there was no exception during loading of the
		/// original analysis file</param>
		/// <param name="exceptionDuringTest">Empty if there was no exception during test</param>
		/// <param name="elapsedLoadTime">Null if loading failed</param>
		/// <param name="elapsedTestTime">Null if the test did not complete</param>
		/// <param name="resaved">True if the original analysis was resaved</param>
		/// <param name="outputColumnsToDataType">Column to test names in the order to be output</param>
		/// <param name="outputColumnsToValue">Column to test names and their values in the order they should be output</param>
		/// <param name="actions">Trace of the actions performed during the test.</param>
		internal static void OutputFilesInfo(TestSettings settings, DateTime startTime, string fileVersion,
			string exceptionDuringLoad, string exceptionDuringTest, TimeSpan? elapsedLoadTime,
			TimeSpan? elapsedTestTime, bool resaved, List<Tuple<string, DataType>> outputColumnsToDataType,
			Dictionary<string, object> outputColumnsToValue, string actions)
		{
			// The metadata below fixes the column order, and the WriteValue calls further down
			// must follow it exactly: the six shared columns, six file columns, then the
			// script-declared columns.
			var builder = new StdfTableMetadataBuilder();
			AddSharedStdfColumnMetadata(builder);

			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Files.Resaved, StdfValueType.Bool));
			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Files.ExceptionDuringLoad, StdfValueType.String));
			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Files.ExceptionDuringTest, StdfValueType.String));
			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Files.ElapsedLoadTime, StdfValueType.TimeSpan));
			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Files.ElapsedTestTime, StdfValueType.TimeSpan));
			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Files.Actions, StdfValueType.String));

			var tuple = outputColumnsToDataType;
			// The script-declared columns come after the fixed ones, in the order the document
			// output-columns script added them.
			foreach (var name in tuple)
			{
				builder.AddColumn(new StdfColumnMetadata(name.Item1, name.Item2.StdfValueType));
			}

			var tableMetadata = builder.Build();

			// The file is overwritten on every run and always holds exactly one row.
			using (var filestream = File.Open(Path.Combine(settings.OutputDirectoryPath, "Files.stdf"), FileMode.Create))
			{
				using (var streamWriter = new StreamWriter(filestream, Encoding.UTF8))
				{
					using (var writer = new StdfTableWriter(streamWriter, tableMetadata))
					{
						WriteSharedStdfColumns(writer, settings, startTime, fileVersion);
						writer.WriteValue(resaved);
						writer.WriteValue(exceptionDuringLoad);
						writer.WriteValue(exceptionDuringTest);
						// A null duration, which means the load failed or the test did not finish,
						// is written as the column type's null marker so the row keeps its full
						// width.
						writer.WriteValue(elapsedLoadTime ?? StdfValueType.TimeSpan.NullValue);
						writer.WriteValue(elapsedTestTime ?? StdfValueType.TimeSpan.NullValue);
						writer.WriteValue(actions);

						// Walks the same list that defined the metadata, so values line up with
						// their columns; a declared column the value script never filled gets
						// null.
						foreach (var name in outputColumnsToDataType)
						{
							if (outputColumnsToValue.TryGetValue(name.Item1, out object value))
							{
								writer.WriteValue(value);
							}
							else
							{
								writer.WriteValue(null);
							}
						}

						// WriteLine ends the single row, and Flush pushes it out before the
						// writers are disposed.
						writer.WriteLine();
						writer.Flush();
					}
				}
			}
		}

		/// <summary>
		/// Adds a LoggingTraceListener to Debug.Listeners only if none is already there, so
		/// repeated calls do not duplicate log output.
		/// </summary>
		private static void InitializeDebugAssertLogging()
		{
			bool loggingTraceHasBeenAdded = false;

			foreach (var listener in Debug.Listeners)
			{
				loggingTraceHasBeenAdded |= listener is LoggingTraceListener;
			}

			if (!loggingTraceHasBeenAdded)
			{
				var loggingTraceListener = new LoggingTraceListener();
				Debug.Listeners.Add(loggingTraceListener);

				// Disable the default behavior, i.e. opening a GUI dialog and halting execution, and instead relying on logging 
				// and termination the process via exit code.
				foreach (var listener in Debug.Listeners)
				{
					if (listener is DefaultTraceListener defaultTraceListener)
					{
						defaultTraceListener.AssertUiEnabled = false;
					}
				}
			}
		}

		/// <summary>
		/// Reads the entire settings file with BinaryFormatter; a missing file throws from
		/// File.OpenRead, and an object of another type throws when cast to TestSettings.
		/// </summary>
		private static TestSettings GetSettings(string settingsFilePath)
		{
			TestSettings settings;
			using (var stream = File.OpenRead(settingsFilePath))
			{
				var bf = new BinaryFormatter();
				settings = (TestSettings)bf.Deserialize(stream);
			}
			return settings;
		}

		/// <summary>
		/// Encodes the bitmap as PNG. MemoryStream.ToArray still returns the written bytes after
		/// Close, so closing the stream first does no harm.
		/// </summary>
		private static byte[] ConvertBitmapToByteArray(SfBitmap bitmap)
		{
			using (var memoryStream = new MemoryStream())
			{
				bitmap.Save(memoryStream, SfImageFormat.Png);
				memoryStream.Close();
				return memoryStream.ToArray();
			}
		}

		/// <summary>
		/// Renders a visual onto a fixed 700 by 550 canvas and reports plot issues through
		/// plotIssues, with each issue formatted as "Title: Message" and issues separated by a
		/// blank line. With useLegacyApi the first-pass bitmap is returned; otherwise a second
		/// render through RenderAsync supplies the image and its error text. The caller owns and
		/// must dispose the returned bitmap.
		/// </summary>
		private static SfBitmap RenderVisualizationAndHighlight(Visual visual, bool useLegacyApi, out string plotIssues)
		{
			var rectangle = new Rectangle(0, 0, 700, 550);
			var bitmap = new SfBitmap(rectangle.Width, rectangle.Height, SfPixelFormat.Format32BPPArgb);
			plotIssues = string.Empty;

			// As returns null when the visual's content is not a trellis visualization, which
			// selects the simpler render path.
			var trellis = visual.As<TrellisVisualization>();
			if (trellis == null)
			{
				var plotVisualization = visual.As<Visualization>();

				// Only plot visualizations can produce plot issues here; any other visual is drawn
				// with plotIssues left empty.
				if (plotVisualization != null)
				{
					var issues = new VisualizationIssueCollection();
					plotVisualization.GeneratePlotIssues(issues);
					// Two issues, such as "A" with message "x" and "B" with message "y", become
					// "A: x", a blank line, then "B: y".
					plotIssues = string.Join(Environment.NewLine + Environment.NewLine, issues.Select(issue => issue.Title + ": " + issue.Message));
				}

				using (var graphics = SfGraphics.FromImage(bitmap))
				{
					visual.RenderObsoleteDoNotUse(graphics, rectangle);
				}
			}
			else
			{
				var defaultFont = FontCache.GetFont(FontGlobals.Arial, 12.4f,
					SfFontStyle.Regular, SfGraphicsUnit.Point);

				// The view context and render context are disposed as soon as this pass ends,
				// after the issues are read from the view context.
				using (var viewContext = CreatePlotViewContext(trellis))
				{
					using (var renderContext = new RenderContext(SfGraphics.FromImage(bitmap), true, rectangle,
						defaultFont, RenderPurpose.Presentation))
					{
						renderContext.Graphics.CompositingQuality = SfCompositingQuality.HighQuality;
						// Layout runs first with the same rectangle, then Render and
						// RenderHighlight draw the plot and its highlight overlay onto the same
						// bitmap.
						trellis.Layout(viewContext, renderContext, rectangle, 0, true);
						trellis.Render(viewContext, renderContext);
						trellis.RenderHighlight(viewContext, renderContext);
						plotIssues = string.Join(Environment.NewLine + Environment.NewLine, viewContext.PlotIssues.Select(issue => issue.Title + ": " + issue.Message));
					}
				}
			}

			// On the legacy path the first-pass bitmap is the result. Otherwise that pass has
			// still run, so its issues and any exceptions it throws are still captured, but its
			// pixels are thrown away.
			if (useLegacyApi)
			{
				return bitmap;
			}

			bitmap.Dispose();
			var renderSettings = new RenderResultSettings(new Size(rectangle.Width, rectangle.Height));
			var visualRenderSettings = new VisualRenderSettings
			{
				ShowAnnotations = Visibility.ShowWhenVisualIsActive,
				ShowAxisLabels = Visibility.ShowWhenSelected,
				ShowLegend = Visibility.ShowWhenVisualIsActive,
				ShowTitle = Visibility.ShowWhenVisualIsActive,
			};
			using (var task = visual.RenderAsync(renderSettings, visualRenderSettings, System.Threading.CancellationToken.None))
			{
				// Blocks until rendering finishes, and a failure surfaces as an AggregateException
				// from Wait.
				task.Wait();

				var image = task.Result.AsInternalImage();
				// A missing result image is replaced with a blank bitmap of the same size, so
				// callers always get something to encode.
				if (image == null)
				{
					image = new SfBitmap(rectangle.Width, rectangle.Height, SfPixelFormat.Format32BPPArgb);
				}

				// A new bitmap built from the result image is returned, rather than the result's
				// own image object.
				var imageCopy = new SfBitmap(image);

				// The render error is appended after the earlier issues, with a blank line only
				// when both are non-blank. For example, "T: m" plus the error "E" gives "T: m", a
				// blank line, then "E".
				string issuesString = task.Result.Error ?? string.Empty;
				if (!string.IsNullOrWhiteSpace(issuesString))
				{
					if (!string.IsNullOrWhiteSpace(plotIssues))
					{
						plotIssues = plotIssues + Environment.NewLine + Environment.NewLine;
					}
					plotIssues = plotIssues + issuesString;
				}

				return imageCopy;
			}
		}

		/// <summary>
		/// Builds the visual content box from the document's style sheet, or from an empty style
		/// sheet when the context has no StyleManager, so view contexts can still be created
		/// without styling services.
		/// </summary>
		private static Box CreateVisualContentBox(DocumentNode plot)
		{
			StyleSheet styleSheet = null;
			var styleManager = plot.Context.GetService<StyleManager>();
			if (styleManager != null)
			{
				styleSheet = styleManager.StyleSheet;
			}
			else
			{
				styleSheet = new StyleSheet(new StyleStatement[0]);
			}

			return Box.CreatePath(ContainmentModel.VisualContent, styleSheet);
		}

		/// <summary>
		/// The cast throws if the visualization returns a view context that is not a
		/// Plot2dViewContext; the caller disposes the result.
		/// </summary>
		private static Plot2dViewContext CreatePlotViewContext(Visualization visualization)
		{
			return (Plot2dViewContext)visualization.CreatePlotViewContext(
				CreateVisualContentBox(visualization));
		}

		/// <summary>
		/// Suppresses system error dialogs, excludes this executable's file name from Windows error
		/// reporting, and makes the process end on heap corruption. Each call's result is ignored,
		/// so a failing call goes unnoticed.
		/// </summary>
		private static void DisableDrWatson()
		{
			NativeMethods.SetErrorMode(uint.MaxValue);
			NativeMethods.AddERExcludedApplication(Path.GetFileName(Assembly.GetExecutingAssembly().Location));

			const int HeapEnableTerminationOnCorruption = 1;
			NativeMethods.HeapSetInformation(NativeMethods.GetProcessHeap(), HeapEnableTerminationOnCorruption, IntPtr.Zero, IntPtr.Zero);
			return;
		}

		/// <summary>
		/// Returns whether the plot configuration is valid and fills plotErrors; a visual that is
		/// not a plot visualization counts as valid with no errors.
		/// </summary>
		private static bool GetPlotErrors(Visual visual, out string plotErrors)
		{
			var errors = new List<string>();

			var plotVisualization = visual.As<Visualization>();
			if (plotVisualization == null)
			{
				plotErrors = string.Empty;
				return true;
			}

			// Data model errors come first, then each view evaluation error as its short message,
			// with its hint on the next line when there is one.
			plotVisualization.PlotDataModel.GetErrors(errors);
			var viewEvaluationErrors = new List<ViewHandleError>();
			plotVisualization.PlotDataModel.GetViewEvaluationErrors(viewEvaluationErrors);
			foreach (var viewEvaluationError in viewEvaluationErrors)
			{
				var displayMessage = viewEvaluationError.GetShortDisplayMessage();
				var hint = viewEvaluationError.GetHint();
				if (!string.IsNullOrEmpty(hint))
				{
					displayMessage = displayMessage + Environment.NewLine + hint;
				}
				errors.Add(displayMessage);
			}

			// Errors are joined with single line breaks, unlike plot issues, which are separated
			// by blank lines.
			plotErrors = string.Join(Environment.NewLine, errors);
			return plotVisualization.IsConfigurationValid();
		}

		/// <summary>
		/// Stacks the visuals, data and framework service factories, all for the Player client
		/// type, with the innermost factory supplying the overridden license manager.
		/// </summary>
		private static ServiceFactory CreateServiceFactory()
		{
			return
				new VisualsServiceFactory(new DataServiceFactory(new FrameworkOverrideServiceFactory(),
					Elteno.Dxp.Internal.Utilities.ClientType.Player), Elteno.Dxp.Internal.Utilities.ClientType.Player);
		}

		/// <summary>
		/// Turns each discovered module into a reference carrying its id, name, version and folder
		/// path.
		/// </summary>
		private static ModuleReferenceCollection CreateModuleReferenceCollection(ClientModuleCollection clientModules)
		{
			var moduleReferenceCollection = new ModuleReferenceCollection();
			foreach (ClientModule clientModule in clientModules)
			{
				moduleReferenceCollection.Add(new ModuleReference(clientModule.Id, clientModule.Name, clientModule.Version,
					clientModule.FolderPath));
			}
			return moduleReferenceCollection;
		}

		/// <summary>
		/// Renders a visual into a throwaway bitmap that is disposed at the end, then probes it
		/// with activation, picking, highlighting and pick navigation. Visuals that are not trellis
		/// visualizations are only drawn once, without any probing and without the filtering-scheme
		/// check.
		/// </summary>
		private static void RenderVisualizationAndHighlightAndPick(Visual visual, DataFilteringSelection filteringScheme = null)
		{
			var rectangle = new Rectangle(0, 0, 700, 550);
			using (var bitmap = new SfBitmap(rectangle.Width, rectangle.Height, SfPixelFormat.Format32BPPArgb))
			{
				var trellis = visual.As<TrellisVisualization>();
				if (trellis == null)
				{
					using (var graphics = SfGraphics.FromImage(bitmap))
					{
						visual.RenderObsoleteDoNotUse(graphics, rectangle);
					}
					return;
				}

				// When a filtering scheme is given, a trellis visual is skipped unless it uses
				// that scheme, either as the page's active filtering or in its own list of
				// filterings.
				if (filteringScheme != null)
				{
					var isFilteringActiveFunctionForVisual = trellis.Data.UseActiveFiltering && visual.GetAncestor<Page>().ActiveFilteringSelectionReference == filteringScheme;
					var visualContainsFilteringScheme = trellis.Data.Filterings.Any(filter => filter == filteringScheme);
					if (!isFilteringActiveFunctionForVisual && !visualContainsFilteringScheme)
					{
						return;
					}
				}

				var defaultFont = FontCache.GetFont(FontGlobals.Arial,
					12.4f, SfFontStyle.Regular,
					SfGraphicsUnit.Point);

				using (var viewContext = CreatePlotViewContext(trellis))
				{
					using (var renderContext = new RenderContext(SfGraphics.FromImage(bitmap), true, rectangle,
						defaultFont, RenderPurpose.Presentation))
					{
						renderContext.Graphics.CompositingQuality = SfCompositingQuality.HighQuality;
						trellis.Layout(viewContext, renderContext, rectangle, 0, true);
						trellis.Render(viewContext, renderContext);
						trellis.RenderHighlight(viewContext, renderContext);

						using (new TraceContext("Pick and highlight"))
						{
							// Probes a 3 by 3 grid of points. With steps of 550/3 = 183 and 700/3
							// = 233, y takes 2, 185 and 368, and x takes 2, 235 and 468, because
							// the next values (551 and 701) pass the 2-pixel margin.
							for (var y = 2; y < rectangle.Height - 2; y += rectangle.Height / 3)
							{
								for (var x = 2; x < rectangle.Width - 2; x += rectangle.Width / 3)
								{
									trellis.Activate(viewContext, renderContext, new Point(x, y));

									var pickInfo = trellis.Pick(viewContext, renderContext, new Point(x, y), 1 + 3, false);
									// Pick returns null when nothing is hit at the point, and only
									// a hit is highlighted.
									if (pickInfo != null)
									{
										trellis.HighlightObject(pickInfo);
									}

									trellis.RenderHighlight(viewContext, renderContext);

									// Moves the pick in each of the five directions from wherever
									// the last pick left it.
									trellis.PickNext(viewContext, renderContext, PickDirection.Down);
									trellis.PickNext(viewContext, renderContext, PickDirection.Up);
									trellis.PickNext(viewContext, renderContext, PickDirection.Left);
									trellis.PickNext(viewContext, renderContext, PickDirection.Right);
									trellis.PickNext(viewContext, renderContext, PickDirection.Along);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// These six columns lead every STDF table; WriteSharedStdfColumns writes their values in
		/// the same order, so the two methods must change together.
		/// </summary>
		private static void AddSharedStdfColumnMetadata(StdfTableMetadataBuilder builder)
		{
			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Shared.Key, StdfValueType.String));
			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Shared.StartTime, StdfValueType.DateTime));
			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Shared.ProductVersion, StdfValueType.String));

			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Shared.AnalysisPath, StdfValueType.String));
			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Shared.AnalysisStartTime, StdfValueType.DateTime));
			builder.AddColumn(new StdfColumnMetadata(ColumnNames.Shared.AnalysisVersion, StdfValueType.String));
		}

		/// <summary>
		/// Writes the run key and run start time from settings, the product build version, the
		/// original analysis path (not the temporary copy that was actually opened), this process's
		/// start time, and the detected file version.
		/// </summary>
		private static void WriteSharedStdfColumns(StdfTableWriter writer, TestSettings settings, DateTime startTime, string fileVersion)
		{
			var buildVersion = Elteno.Dxp.Internal.Utilities.ProductConstants.ProductBuildVersionString;

			writer.WriteValue(settings.Key);
			writer.WriteValue(settings.RunStartTime);
			writer.WriteValue(buildVersion);

			writer.WriteValue(settings.InputOriginalAnalysisFilePath);
			writer.WriteValue(startTime);
			writer.WriteValue(fileVersion);
		}

		/// <summary>
		/// Flushes queued invocations once, then keeps flushing with no delay or timeout while the
		/// background job tracker reports running jobs. The cast throws if the current thread is
		/// not a headless application thread.
		/// </summary>
		private void FlushInvocationQueueAndWaitForCompletion()
		{
			var headlessApplicationThread = (HeadlessApplicationThread)ApplicationThread.ApplicationThreadOfCurrentThread;
			headlessApplicationThread.FlushInvocationsQueue();

			while (this.backgroundJobTrackerService.HasCurrentJobs)
			{
				headlessApplicationThread.FlushInvocationsQueue();
			}
		}

		/// <summary>
		/// Collects every result into locals so the finally block can always write Files.stdf. Load
		/// time covers only the last open, and test time is set only if every stage completes.
		/// </summary>
		private void RunTest()
		{
			var loadSucceeded = false;
			var startTime = DateTime.Now;
			var fileVersion = string.Empty;
			var exceptionDuringLoad = string.Empty;
			var exceptionDuringTest = string.Empty;
			TimeSpan? loadTime = null;
			TimeSpan? testTime = null;
			var outputColumnsToDataType = new List<Tuple<string, DataType>>();
			var outputColumnsToValue = new Dictionary<string, object>();
			try
			{
				var fileLoadStartTime = DateTime.Now;
				// Opens the temporary copy of the analysis, while the shared columns report the
				// original path.
				this.OpenFile(this.settings.InputTempAnalysisFilePath, ref fileVersion);
				// In save-and-reload mode the document is saved under a new GUID name with a .dxp
				// extension in the output directory and reopened, and the load timer restarts so
				// the load time covers only the reload.
				if (this.settings.InputSaveReload)
				{
					var guid = Guid.NewGuid();
					var tempPath = Path.Combine(this.settings.OutputDirectoryPath, guid.ToString() + ".dxp");
					this.mainApplication.SaveAs(tempPath, new DocumentSaveSettings());
					fileLoadStartTime = DateTime.Now;
					this.OpenFile(tempPath, ref fileVersion);
				}
				// From here on, a failure counts as a test exception rather than a load exception.
				loadSucceeded = true;
				loadTime = DateTime.Now - fileLoadStartTime;

				var testStartTime = DateTime.Now;
				// Drains work queued by loading before the document's contents are read.
				this.FlushInvocationQueueAndWaitForCompletion();

				this.OutputDataTablesInfo(startTime, fileVersion);

				this.OutputDataColumnsInfo(startTime, fileVersion);

				this.OutputDataRelationsInfo(startTime, fileVersion);

				this.OutputNonAutomaticColumnMatchesInfo(startTime, fileVersion);

				// Registers every mod definition with the mod content service under its cache key.
				// The ordinal First lookup picks the first definition with that key, so when keys
				// repeat, the first definition is registered each time.
				var manager = this.mainApplication.Document.ModManager;
				var modContentService = manager.Context.GetService<ModContentService>();
				foreach (var newModHash in manager.ModDefinitions.Select(md => md.CacheKey))
				{
					var modDefinition = manager.ModDefinitions.First(md => md.CacheKey.EqualsOrdinal(newModHash));
					modContentService.RegisterModDefinition(newModHash, modDefinition);
				}

				// Document-level scripts: the first declares extra column names and types, the
				// second fills their values, and both end up in the Files row.
				outputColumnsToDataType = this.RunOutputColumnsScript("Document", this.settings.InputOriginalDocumentOutputColumnsScriptPath, this.settings.InputTempDocumentOutputColumnsScriptPath);

				outputColumnsToValue = this.RunScript("Document", this.settings.InputOriginalDocumentScriptPath,
					this.settings.InputTempDocumentScriptPath, new Dictionary<string, object>(), () => { });

				// The stages after this one each return at once when their setting is off, and
				// they run in this fixed order against the same open document.
				this.TestOriginalVisualizations(startTime, fileVersion);

				this.ApplyBookmarks();

				this.InteractWithVisualizations();

				this.PerformFiltering();

				this.RemoveRenameColumns();

				this.RemoveRenameTables();

				this.CreateNewVisualizations();
				this.FlushInvocationQueueAndWaitForCompletion();

				testTime = DateTime.Now - testStartTime;
			}
			catch (DxpFileFormatException exception)
			{
				exceptionDuringLoad = exception.ToString();
				fileVersion = exception.FileVersion;
			}
			catch (Exception exception)
			{
				// Any other exception is filed under load or test depending on whether the file
				// had finished opening.
				if (!loadSucceeded)
				{
					exceptionDuringLoad = exception.ToString();
				}
				else
				{
					exceptionDuringTest = exception.ToString();
				}
			}
			finally
			{
				// Runs in every case, so Files.stdf exists even after a failed load, with null
				// durations and empty script columns.
				OutputFilesInfo(this.settings, startTime, fileVersion, exceptionDuringLoad, exceptionDuringTest,
					loadTime, testTime, this.settings.InputSaveReload, outputColumnsToDataType, outputColumnsToValue,
					TraceContext.TraceString);
				// Document is null when no file was opened, so Close is called only when there is
				// a document to close.
				if (this.mainApplication.Document != null)
				{
					this.mainApplication.Close();
				}
			}
		}

		/// <summary>
		/// Returns an empty list, meaning no extra columns, when no script path is set. The script
		/// receives the list as OutputColumnDataTypes and appends tuples of name and DataType; any
		/// failure is rethrown naming the original script path, although the temporary path is the
		/// one read.
		/// </summary>
		private List<Tuple<string, DataType>> RunOutputColumnsScript(string scriptType, string originalPath, string tempPath)
		{
			var outputColumnsToDataType = new List<Tuple<string, DataType>>();
			if (string.IsNullOrEmpty(tempPath))
			{
				return outputColumnsToDataType;
			}

			try
			{
				var script = File.ReadAllText(tempPath);
				var scope = new Dictionary<string, object> { { "OutputColumnDataTypes", outputColumnsToDataType } };
				this.mainApplication.Document.ScriptManager.ExecuteScript(script, ScriptLanguage.IronPython202, scope);
			}
			catch (Exception e)
			{
				throw new Exception("Failed to execute script to get " + scriptType + " OutputColumnDataTypes: " + originalPath, e);
			}

			return outputColumnsToDataType;
		}

		/// <summary>
		/// Runs a value script with an empty OutputColumns dictionary plus the caller's scope
		/// entries, then runs postScriptAction, and returns what the script put in the dictionary.
		/// An empty tempPath skips both the script and the post action.
		/// </summary>
		private Dictionary<string, object> RunScript(string scriptType, string originalPath, string tempPath, Dictionary<string, object> scope, Action postScriptAction)
		{
			var outputColumnsToValue = new Dictionary<string, object>();
			if (string.IsNullOrEmpty(tempPath))
			{
				return outputColumnsToValue;
			}

			try
			{
				using (new TraceContext("Execute script"))
				{
					var script = File.ReadAllText(tempPath);
					var pythonScope = new Dictionary<string, object> { { "OutputColumns", outputColumnsToValue } };
					foreach (var keyValuePair in scope)
					{
						// Dictionary.Add throws on a duplicate key, so a caller scope containing
						// "OutputColumns" fails here and is reported as a script failure.
						pythonScope.Add(keyValuePair.Key, keyValuePair.Value);
					}
					this.mainApplication.Document.ScriptManager.ExecuteScript(script, ScriptLanguage.IronPython202, pythonScope);
					// The post action runs inside the same try block, so its failures are also
					// wrapped as script failures.
					postScriptAction();
				}
			}
			catch (Exception e)
			{
				throw new Exception("Failed to execute " + scriptType + " script: " + originalPath, e);
			}

			return outputColumnsToValue;
		}

		/// <summary>
		/// Builds the whole service graph in dependency order: global services, then user services,
		/// the application, and analysis services with headless overrides, and finally an
		/// unattached analysis view. It also sets process-wide statics.
		/// </summary>
		private AnalysisView SetUp(ConnectivityService connectivityService)
		{
			var serviceFactory = CreateServiceFactory();
			var clientModules = this.CreateClientModulesUsedByMainAppDomain();
			var modulesService = new ModulesService(clientModules);
			var addinDocumentContents = AddInsHelper.CreateAddInsDocument(clientModules, null);
			var addInManager = new AddInManager(addinDocumentContents, modulesService, null);
			var webServicesServiceFactory = new WebControlsServiceFactory(serviceFactory);
			this.globalServices = new GlobalServiceRegistry(connectivityService, webServicesServiceFactory, addInManager, modulesService);
			var cobrandingService = CobrandingService.Create(modulesService);

			this.globalServices.Register(cobrandingService);

			// The subprocess services are created and registered only when none are registered
			// yet.
			var subprocessService = this.globalServices.GetService<SubprocessServiceGlobal>();
			if (subprocessService == null)
			{
				subprocessService = new SubprocessServiceGlobal(this.globalServices.GetService<ModulesService>());
				this.globalServices.Register(subprocessService);
			}
			if (this.globalServices.GetService<SubprocessService>() == null)
			{
				this.globalServices.Register(new SubprocessService(subprocessService));
			}

			// GlobalServicesCreated runs only after every global registration, and the static
			// provider is then pointed at this registry for the whole process.
			this.globalServices.GlobalServicesCreated(webServicesServiceFactory, addInManager);
			GlobalServicesAccess.GlobalServiceProvider = this.globalServices;

			this.userServiceRegistry = new UserServiceRegistry(this.globalServices, webServicesServiceFactory, addInManager, null);

			this.mainApplication = new RichAnalysisApplication(this.userServiceRegistry, webServicesServiceFactory, addInManager, false, true);

			var analysisServiceRegistry = this.mainApplication.GetService<AnalysisServiceRegistry>();

			// The headless progress service and the test prompt service are registered before
			// AnalysisServicesCreated runs.
			analysisServiceRegistry.RegisterService(typeof(ProgressService), new HeadlessProgressService(false));

			this.testPromptService = new TestPromptService();
			analysisServiceRegistry.RegisterService(typeof(IPromptUserService), this.testPromptService);

			analysisServiceRegistry.AnalysisServicesCreated(webServicesServiceFactory, addInManager);

			this.backgroundJobTrackerService =  this.mainApplication.GetService<BackgroundJobTrackerService>();

			// Static switch: the undo and redo stack is kept in memory instead of a file for the
			// whole process.
			CommandHistory.UseFileForUndoRedoStack = false;

			// A process-wide static: data functions are disabled unless the settings allow them,
			// and they are never re-enabled here.
			if (!this.settings.AllowDataFunctionScriptsExecution)
			{
				DataFunctionExecutorService.GlobalDataFunctionDisable = true;
			}


			// The service registry for the view is created while its document view is in use.
			var analysisView = this.mainApplication.AddUnattachedAnalysisView();
			using (DocumentView.BeginUse(analysisView.DocumentView))
			{
				analysisView.CreateServiceRegistry(analysisServiceRegistry, webServicesServiceFactory, addInManager, null);
			}

			return analysisView;
		}

		/// <summary>
		/// Reads the client modules from the single configured folder, builds references from them,
		/// and reads the folder once more filtered by those references.
		/// </summary>
		private ClientModuleCollection CreateClientModulesUsedByMainAppDomain()
		{
			IList<string> folders = new List<string>();
			folders.Add(this.settings.ModuleFolder);

			ClientModuleCollection discoveredModules;
			ClientModuleCollection.ReadClientModules(folders, null, out discoveredModules);
			var referenceCollection = CreateModuleReferenceCollection(discoveredModules);
			// When the references do not cover every essential module, the folder is read one more
			// time in the same way and the references are rebuilt; the outcome is used whether or
			// not the check then passes.
			if (!referenceCollection.HasReferencesToAllEssentialModulesInTheEltenoDistribution())
			{
				ClientModuleCollection.ReadClientModules(folders, null, out discoveredModules);
				referenceCollection = CreateModuleReferenceCollection(discoveredModules);
			}

			ClientModuleCollection modules;
			ClientModuleCollection.ReadClientModules(folders, referenceCollection, out modules);
			return modules;
		}

		/// <summary>
		/// Returns an online service only when ServerUrl is set, the server manifest can be read
		/// and an identity can be built; every other path leads to an offline principal and
		/// service. The Decrypt helper throws SecurityException when a stored value cannot be
		/// decrypted.
		/// </summary>
		private ConnectivityService CreateConnectivityService()
		{
			string Decrypt(string encryptedText)
			{
				if (!Cryptography.TryDecrypt(encryptedText, Cryptography.ApplicationType.ApplicationProfiler, out var decryptedText, true))
				{
					throw new SecurityException("Failed to decrypt text.");
				}

				return decryptedText;
			}

			if (!string.IsNullOrEmpty(this.settings.ServerUrl))
			{
				var settings = new HttpSettings(HttpClient.ClientType.Analysis);
				// A client certificate, when configured, is attached for the server URI before the
				// HTTP client is created.
				if (!string.IsNullOrEmpty(this.settings.ClientCertificateThumbprint))
				{
					var clientCertificateIdentity = ClientCertificateIdentity.CreateFromThumbprint(Decrypt(this.settings.ClientCertificateThumbprint),
						StoreLocation.CurrentUser, StoreName.My);
					settings.SetClientCertificate(new Uri(this.settings.ServerUrl), clientCertificateIdentity.ClientCertificate);
				}

				HttpClient.Create(settings);
				var serverUri = new Uri(this.settings.ServerUrl);
				var reader = (ManifestReader)null;
				// Retries reading the manifest for up to 10 minutes, waiting a random 1 to 3
				// seconds after each WebException and clearing the cached reader before the next
				// try. Other exceptions propagate, and running out of time leaves reader null,
				// which leads to offline mode.
				var deadline = DateTime.Now + TimeSpan.FromMinutes(10);
				var random = new Random();
				while (DateTime.Now <= deadline)
				{
					try
					{
						reader = ManifestReader.GetReader(serverUri);
					}
					catch (System.Net.WebException)
					{
						System.Threading.Thread.Sleep(random.Next(1000, 3000));
						ManifestReader.ClearReader(serverUri);
						continue;
					}
					break;
				}

				if (reader != null)
				{
					EltenoIdentity identity = null;
					Authenticator authenticator;
					var serverInformation = reader.ServerInformation;
					switch (serverInformation.Authentication)
					{
						case AuthenticationScheme.WindowsIntegrated:
							authenticator = new WindowsIntegratedAuthenticator(serverInformation);
							// Stored credentials are used only when both username and password are
							// present; otherwise an identity for the current Windows user is
							// built, so this scheme always ends up with an identity.
							if (!string.IsNullOrEmpty(this.settings.Username) && !string.IsNullOrEmpty(this.settings.Password))
							{
								identity = new WindowsIntegratedIdentity(Decrypt(this.settings.Username), Decrypt(this.settings.Password));
							}
							else
							{
								identity = new WindowsIntegratedIdentity();
							}
							break;

						case AuthenticationScheme.Basic:
							authenticator = new BasicAuthenticator(serverInformation);
							// Basic authentication builds an identity only when both username and
							// password are present; without them the run falls back to offline.
							if (!string.IsNullOrEmpty(this.settings.Username) && !string.IsNullOrEmpty(this.settings.Password))
							{
								identity = new SerializableIdentity(Decrypt(this.settings.Username), null, Decrypt(this.settings.Password), AuthenticationScheme.Basic);
							}
							break;

						case AuthenticationScheme.OAuth2CodeFlow:
						case AuthenticationScheme.OAuth2PasswordFlow:
						case AuthenticationScheme.OAuth2TokenFlow:
							authenticator = new OAuth2Authenticator(serverInformation);
							// Only the token's presence is checked, but both the username and the
							// token are decrypted.
							if (!string.IsNullOrEmpty(this.settings.OAuth2AuthToken))
							{
								identity = new OAuth2Identity(Decrypt(this.settings.Username), Decrypt(this.settings.OAuth2AuthToken), null,
									false, null, serverInformation.Authentication);
							}
							break;

						case AuthenticationScheme.ClientCertificate:
							authenticator = new ClientCertificateAuthenticator(serverInformation);
							if (!string.IsNullOrEmpty(this.settings.ClientCertificateThumbprint))
							{
								identity = ClientCertificateIdentity.CreateFromThumbprint(Decrypt(this.settings.ClientCertificateThumbprint),
									StoreLocation.CurrentUser, StoreName.My);
							}
							break;

						// An unrecognized scheme throws from the constructor, before any headless
						// work starts.
						default:
							throw new InvalidOperationException(string.Format("Unknown authentication type {0}.", serverInformation.Authentication));
					}

					// The authenticator is initialized even when no identity was built; in that
					// case execution continues to the offline fallback below.
					serverInformation.InitializeAuthenticator(authenticator, true);
					if (identity != null)
					{
						// The authenticated principal becomes current for the process, and the
						// returned service is the unmonitored kind.
						EltenoPrincipal.Current = serverInformation.Authenticator.Authenticate(identity);
						return ConnectivityService.CreateUnMonitoredService(serverInformation);
					}
				}
			}

			EltenoPrincipal.Current = EltenoPrincipal.CreateOfflinePrincipal();
			return ConnectivityService.CreateOfflineService();
		}

		/// <summary>
		/// Disposes in the reverse of the order SetUp created these objects.
		/// </summary>
		private void TearDown()
		{
			this.mainApplication.Dispose();
			this.userServiceRegistry.Dispose();
			this.globalServices.Dispose();
		}

		/// <summary>
		/// Writes one Visualizations row; the five render columns are written only when
		/// InputRenderOriginalVisualizations is set, matching GetVisualizationsTableMetadata, which
		/// adds them under the same flag.
		/// </summary>
		private void OutputVisualizationsInfo(StdfTableWriter visualizationTableWriter, DateTime startTime, string fileVersion, string pageTitle,
			int pageNumber, string visualizationTitle, int visualizationNumber, string visualizationType, bool valid, string plotErrors,
			string plotIssues, TimeSpan renderingTime, SfBitmap image, List<Tuple<string, DataType>> columnToDataType,
			Dictionary<string, object> columnToValue)
		{
			WriteSharedStdfColumns(visualizationTableWriter, this.settings, startTime, fileVersion);
			visualizationTableWriter.WriteValue(pageTitle);
			visualizationTableWriter.WriteValue(pageNumber);
			visualizationTableWriter.WriteValue(visualizationTitle);
			visualizationTableWriter.WriteValue(visualizationNumber);
			visualizationTableWriter.WriteValue(visualizationType);

			if (this.settings.InputRenderOriginalVisualizations)
			{
				visualizationTableWriter.WriteValue(valid);
				visualizationTableWriter.WriteValue(plotErrors);
				visualizationTableWriter.WriteValue(plotIssues);
				visualizationTableWriter.WriteValue(renderingTime);
				// The image is non-null here, because under this flag the caller always renders
				// one.
				visualizationTableWriter.WriteValue(ConvertBitmapToByteArray(image));
			}

			// Declared columns the visual script did not fill are written as null, keeping every
			// row the same width.
			foreach (var name in columnToDataType)
			{
				if (columnToValue.TryGetValue(name.Item1, out object value))
				{
					visualizationTableWriter.WriteValue(value);
				}
				else
				{
					visualizationTableWriter.WriteValue(null);
				}
			}

			visualizationTableWriter.WriteLine();
			visualizationTableWriter.Flush();
		}

		/// <summary>
		/// Reads the file once through the persistence manager only to learn its compatibility
		/// version, then opens it for real. The version is updated only for analysis documents read
		/// as DxpFileReadResult; otherwise the ref value keeps whatever it held before, such as the
		/// version from a previous open.
		/// </summary>
		private void OpenFile(string analysisFilePath, ref string fileVersion)
		{
			var versionInformationTableReader = this.mainApplication.GetService<Elteno.Dxp.Framework.Persistence.UserLevelPersistenceManager>().Open(analysisFilePath);
			// We need to read the document with our copy of the document metadata in order to determining the file version.
			using (IDocumentFile documentFile = versionInformationTableReader)
			{
				var emptyDocument = documentFile.GetDocument(this.mainApplication);
				if (documentFile.DocumentType == DocumentTypes.Analysis)
				{
					if (emptyDocument is DxpFileReadResult dxpFileReadResult)
					{
						fileVersion = dxpFileReadResult.FileMetadata.CompatibilityVersion;
					}
				}
			}

			// A failed open throws, and RunTest records the exception as a load failure.
			if (!this.mainApplication.Open(analysisFilePath))
			{
				throw new InvalidOperationException("Couldn't open " + analysisFilePath);
			}
		}

		/// <summary>
		/// Writes one DataTables row per table. The per-table script runs with the table bound to
		/// "DataTable" before the row is written, so any script values it fills go into that row.
		/// </summary>
		private void OutputDataTablesInfo(DateTime startTime, string fileVersion)
		{
			var outputColumnsToDataType = this.RunOutputColumnsScript("DataTable", this.settings.InputOriginalDataTableOutputColumnsScriptPath, this.settings.InputTempDataTableOutputColumnsScriptPath);
			var tableMetadata = this.GetDataTableTableTableMetadata(outputColumnsToDataType);

			using (var filestream = File.Open(Path.Combine(this.settings.OutputDirectoryPath, "DataTables.stdf"), FileMode.Create))
			{
				using (var streamWriter = new StreamWriter(filestream, Encoding.UTF8))
				{
					using (var writer = new StdfTableWriter(streamWriter, tableMetadata))
					{
						foreach (var dataTable in this.mainApplication.Document.Data.Tables)
						{
							using (new TraceContext("Data table", dataTable.Name))
							{
								var scope = this.RunScript("DataTable", this.settings.InputOriginalDataTableScriptPath,
									this.settings.InputTempDataTableScriptPath,
									new Dictionary<string, object> { { "DataTable", dataTable } }, () => { });

								WriteSharedStdfColumns(writer, this.settings, startTime, fileVersion);
								writer.WriteValue(dataTable.Name);
								writer.WriteValue(dataTable.TableType.ToString());
								// The Linked column is true when the table does not embed all of
								// its source data.
								writer.WriteValue(!dataTable.EmbedAllSourceData());
								writer.WriteValue(dataTable.RowCount);
								writer.WriteValue(dataTable.Columns.Count);
								writer.WriteValue(dataTable.Columns.Count(column => !column.IsValid));
								writer.WriteValue(dataTable.PrimaryKey.Count);

								// The source-information column holds the generated history text,
								// or an empty string when the table has no history.
								var dataHistory = dataTable.GenerateDataHistory();

								var dataHistoryString = string.Empty;
								if (dataHistory != null)
								{
									dataHistoryString = DataHistoryTextGenerator.GenerateHistoryText(dataHistory);
								}

								writer.WriteValue(dataHistoryString);

								// Values are looked up in the dictionary the table script
								// returned, and missing names are written as null.
								foreach (var name in outputColumnsToDataType)
								{
									if (scope.TryGetValue(name.Item1, out object value))
									{
										writer.WriteValue(value);
									}
									else
									{
										writer.WriteValue(null);
									}
								}

								writer.WriteLine();
								writer.Flush();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes one DataColumns row per column of every table. Optional properties become an
		/// empty string when absent, and the hash is left empty for external tables.
		/// </summary>
		private void OutputDataColumnsInfo(DateTime startTime, string fileVersion)
		{
			var dataColumnToTableBuilder = new StdfTableMetadataBuilder();
			AddSharedStdfColumnMetadata(dataColumnToTableBuilder);
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.Table, StdfValueType.String));
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.Name, StdfValueType.String));
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.Valid, StdfValueType.Bool));
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.ColumnType, StdfValueType.String));
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.DataType, StdfValueType.String));
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.ExternalId, StdfValueType.String));
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.ExternalName, StdfValueType.String));
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.Expression, StdfValueType.String));
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.Formatter, StdfValueType.String));
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.Comparer, StdfValueType.String));
			dataColumnToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataColumns.HashValue, StdfValueType.String));
			var tableMetadata = dataColumnToTableBuilder.Build();

			using (var filestream = File.Open(Path.Combine(this.settings.OutputDirectoryPath, "DataColumns.stdf"), FileMode.Create))
			{
				using (var streamWriter = new StreamWriter(filestream, Encoding.UTF8))
				{
					using (var writer = new StdfTableWriter(streamWriter, tableMetadata))
					{
						foreach (var dataTable in this.mainApplication.Document.Data.Tables)
						{
							foreach (var dataColumn in dataTable.Columns)
							{
								WriteSharedStdfColumns(writer, this.settings, startTime, fileVersion);
								writer.WriteValue(dataTable.Name);
								writer.WriteValue(dataColumn.Name);
								writer.WriteValue(dataColumn.IsValid);
								writer.WriteValue(dataColumn.Properties.PropertyExists("ColumnType") ? dataColumn.Properties.ColumnType.ToString() : string.Empty);
								writer.WriteValue(dataColumn.DataType.ToString());
								writer.WriteValue(dataColumn.Properties.PropertyExists("ExternalId") ? dataColumn.Properties.ExternalId : string.Empty);
								writer.WriteValue(dataColumn.Properties.PropertyExists("ExternalName") ? dataColumn.Properties.ExternalName : string.Empty);
								writer.WriteValue(dataColumn.Properties.PropertyExists("Expression") ? dataColumn.Properties.Expression : string.Empty);
								writer.WriteValue(dataColumn.Properties.Formatter.ToString());
								writer.WriteValue(dataColumn.Properties.Comparer.ToString());
								writer.WriteValue(dataTable.IsExternal ? string.Empty : dataColumn.HashValue.AsHexString());
								writer.WriteLine();
								writer.Flush();
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes one row per relation, numbered from 1 in enumeration order.
		/// </summary>
		private void OutputDataRelationsInfo(DateTime startTime, string fileVersion)
		{
			var dataRelationToTableBuilder = new StdfTableMetadataBuilder();
			AddSharedStdfColumnMetadata(dataRelationToTableBuilder);
			dataRelationToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataRelations.Number, StdfValueType.Int));
			dataRelationToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataRelations.Valid, StdfValueType.Bool));
			dataRelationToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataRelations.LeftTable, StdfValueType.String));
			dataRelationToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataRelations.RightTable, StdfValueType.String));
			dataRelationToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.DataRelations.Expression, StdfValueType.String));
			var tableMetadata = dataRelationToTableBuilder.Build();

			using (var filestream = File.Open(Path.Combine(this.settings.OutputDirectoryPath, "DataRelations.stdf"), FileMode.Create))
			{
				using (var streamWriter = new StreamWriter(filestream, Encoding.UTF8))
				{
					using (var writer = new StdfTableWriter(streamWriter, tableMetadata))
					{
						var row = 1;
						foreach (var dataRelation in this.mainApplication.Document.Data.Relations)
						{
							WriteSharedStdfColumns(writer, this.settings, startTime, fileVersion);
							writer.WriteValue(row);
							writer.WriteValue(dataRelation.IsValid);
							writer.WriteValue(dataRelation.LeftTableName);
							writer.WriteValue(dataRelation.RightTableName);
							writer.WriteValue(dataRelation.Expression);
							writer.WriteLine();
							writer.Flush();

							++row;
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes only column matches whose relation type is not Automatic; the number counts only
		/// written rows, so the numbers run 1 to n without gaps.
		/// </summary>
		private void OutputNonAutomaticColumnMatchesInfo(DateTime startTime, string fileVersion)
		{
			var columnRelationToTableBuilder = new StdfTableMetadataBuilder();
			AddSharedStdfColumnMetadata(columnRelationToTableBuilder);
			columnRelationToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.ColumnMatches.Number, StdfValueType.Int));
			columnRelationToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.ColumnMatches.LeftTable, StdfValueType.String));
			columnRelationToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.ColumnMatches.LeftExpression, StdfValueType.String));
			columnRelationToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.ColumnMatches.RightTable, StdfValueType.String));
			columnRelationToTableBuilder.AddColumn(new StdfColumnMetadata(ColumnNames.ColumnMatches.RightExpression, StdfValueType.String));
			var tableMetadata = columnRelationToTableBuilder.Build();

			using (var filestream = File.Open(Path.Combine(this.settings.OutputDirectoryPath, "ColumnMatches.stdf"), FileMode.Create))
			{
				using (var streamWriter = new StreamWriter(filestream, Encoding.UTF8))
				{
					using (var writer = new StdfTableWriter(streamWriter, tableMetadata))
					{
						var row = 1;
						foreach (var columnRelation in this.mainApplication.Document.Data.ColumnRelations)
						{
							if (columnRelation.RelationType != RelationType.Automatic)
							{
								WriteSharedStdfColumns(writer, this.settings, startTime, fileVersion);
								writer.WriteValue(row);
								writer.WriteValue(columnRelation.LeftTableName);
								writer.WriteValue(columnRelation.GetLeftExpression().PrettyPrint());
								writer.WriteValue(columnRelation.RightTableName);
								writer.WriteValue(columnRelation.GetRightExpression().PrettyPrint());
								writer.WriteLine();
								writer.Flush();

								++row;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Makes each visual the active one on its page before rendering it, so
		/// active-visual-dependent behaviour is exercised for every visual. With a scheme, trellis
		/// visuals that do not use it are skipped.
		/// </summary>
		private void RenderAllVisualizationsAndHighlightAndPick(DataFilteringSelection filteringScheme = null)
		{
			foreach (var page in this.mainApplication.Document.Pages)
			{
				using (new TraceContext("Page", page.Title))
				{
					foreach (var visual in page.Visuals)
					{
						using (new TraceContext("Visualization", visual.Title))
						{
							page.ActiveVisualReference = visual;
							RenderVisualizationAndHighlightAndPick(visual, filteringScheme);
						}
					}
				}
			}
		}

		/// <summary>
		/// Applies up to InputMaxBookmarks bookmarks, where 0 means no limit, rendering every
		/// visual after each. When applying a bookmark adds undo steps, it must add exactly one,
		/// which is then undone and checked before everything is rendered again.
		/// </summary>
		private void ApplyBookmarks()
		{
			if (!this.settings.InputApplyBookmarks)
			{
				return;
			}

			var maxCount = (this.settings.InputMaxBookmarks == 0) ? int.MaxValue : this.settings.InputMaxBookmarks;
			var count = 0;
			var bookmarkName = string.Empty;
			try
			{
				var bookmarkManager = this.mainApplication.Document.Context.GetService<BookmarkManager>();
				var bookmarks = bookmarkManager.GetBookmarks();
				if (bookmarks.Count > 0)
				{
					using (new TraceContext("Applying Bookmarks"))
					{
						foreach (var bookmark in bookmarks)
						{
							count++;
							// With a maximum of 2 and five bookmarks, the third bookmark raises
							// count to 3 and ends the method.
							if (count > maxCount)
							{
								return;
							}

							bookmarkName = bookmark.Name;
							var undoStepsBefore = this.mainApplication.Document.CommandHistory.UndoStack.Count;

							using (new TraceContext("Name", bookmarkName))
							{
								bookmarkManager.Apply(bookmark);
								this.RenderAllVisualizationsAndHighlightAndPick();

								var undoStepsAfter = this.mainApplication.Document.CommandHistory.UndoStack.Count;
								// A bookmark that adds no undo step is not undone, so its state
								// carries over to the next bookmark.
								if (undoStepsAfter - undoStepsBefore != 0)
								{
									if (undoStepsAfter - undoStepsBefore != 1)
									{
										throw new InvalidOperationException("Applying pre bookmark should" +
											" have resulted in 1 undo step.");
									}

									// undo and try rendering 
									this.mainApplication.Document.CommandHistory.UndoCommand();
									if (this.mainApplication.Document.CommandHistory.UndoStack.Count != undoStepsBefore)
									{
										throw new InvalidOperationException("Undoing a bookmark-apply operation " +
											"should be possible.");
									}
									this.RenderAllVisualizationsAndHighlightAndPick();
								}
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				// The message names the bookmark that was being processed, or an empty name if the
				// failure happened before the first bookmark.
				throw new Exception("Failed to apply bookmark: " + bookmarkName, exception);
			}
		}

		private StdfTableMetadata GetVisualizationsTableMetadata(List<Tuple<string, DataType>> outputColumnToDataType)
		{
			var outputTable = new StdfTableMetadataBuilder();
			AddSharedStdfColumnMetadata(outputTable);

			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.Visualizations.PageTitle, StdfValueType.String));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.Visualizations.PageNumber, StdfValueType.Int));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.Visualizations.VisualizationTitle, StdfValueType.String));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.Visualizations.VisualizationNumber, StdfValueType.Int));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.Visualizations.VisualizationType, StdfValueType.String));
			if (this.settings.InputRenderOriginalVisualizations)
			{
				outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.Visualizations.ConfigurationValid, StdfValueType.Bool));
				outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.Visualizations.Errors, StdfValueType.String));
				outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.Visualizations.Issues, StdfValueType.String));
				outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.Visualizations.RenderingTime, StdfValueType.TimeSpan));
				var imageColumn = new StdfColumnMetadata(ColumnNames.Visualizations.Image, StdfValueType.Binary);
				imageColumn.AddOrReplaceProperty(new StdfMetadataProperty("ContentType", "image/*"));
				outputTable.AddColumn(imageColumn);
			}

			foreach (var name in outputColumnToDataType)
			{
				outputTable.AddColumn(new StdfColumnMetadata(name.Item1, name.Item2.StdfValueType));
			}

			return outputTable.Build();
		}

		/// <summary>
		/// The column order must match the WriteValue sequence in OutputDataTablesInfo.
		/// </summary>
		private StdfTableMetadata GetDataTableTableTableMetadata(List<Tuple<string, DataType>> outputColumnToDataType)
		{
			var outputTable = new StdfTableMetadataBuilder();
			AddSharedStdfColumnMetadata(outputTable);

			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.DataTables.Name, StdfValueType.String));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.DataTables.Type, StdfValueType.String));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.DataTables.Linked, StdfValueType.Bool));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.DataTables.RowCount, StdfValueType.Int));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.DataTables.ColumnCount, StdfValueType.Int));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.DataTables.InvalidColumnCount, StdfValueType.Int));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.DataTables.PrimaryKeyCount, StdfValueType.Int));
			outputTable.AddColumn(new StdfColumnMetadata(ColumnNames.DataTables.SourceInformation, StdfValueType.String));

			foreach (var name in outputColumnToDataType)
			{
				outputTable.AddColumn(new StdfColumnMetadata(name.Item1, name.Item2.StdfValueType));
			}

			return outputTable.Build();
		}

		/// <summary>
		/// Writes one Visualizations row per visual, with pages and visuals numbered from 1 and
		/// visual numbers restarting on each page. The file is written even when rendering is off;
		/// the rows then lack the render columns.
		/// </summary>
		private void TestOriginalVisualizations(DateTime startTime, string fileVersion)
		{
			var pageAndVisualization = string.Empty;
			try
			{
				var outputColumnToDataType = this.RunOutputColumnsScript("Visual", this.settings.InputOriginalVisualOutputColumnsScriptPath, this.settings.InputTempVisualOutputColumnsScriptPath);

				using (var filestream =
					File.Open(Path.Combine(this.settings.OutputDirectoryPath, "Visualizations.stdf"), FileMode.Create))
				{
					// Unlike the other tables, no encoding is passed, so StreamWriter uses its
					// default UTF-8 without a byte order mark.
					using (var streamWriter = new StreamWriter(filestream))
					{
						using (var writer = new StdfTableWriter(streamWriter, this.GetVisualizationsTableMetadata(outputColumnToDataType))
							)
						{
							var pageNumber = 0;
							foreach (var page in this.mainApplication.Document.Pages)
							{
								using (new TraceContext("Page", page.Title))
								{
									pageNumber++;
									var visualizationNumber = 0;
									foreach (var visual in page.Visuals)
									{
										using (new TraceContext("Visualization", visual.Title))
										{
											visualizationNumber++;
											// Records "Page(n)/Visual(m)" so a failure can name
											// the visual, for example "Sales(2)/Map(1)".
											pageAndVisualization = page.Title + "(" + pageNumber + ")/" + visual.Title + "(" + visualizationNumber + ")";
											var valid = false;
											var plotErrors = string.Empty;
											// Errors and validity are collected only when
											// rendering is on; otherwise valid stays false and
											// errors stay empty.
											if (this.settings.InputRenderOriginalVisualizations)
											{
												valid = GetPlotErrors(visual, out plotErrors);
											}

											var startRenderingTime = DateTime.Now;
											var plotIssues = string.Empty;
											page.ActiveVisualReference = visual;

											// With rendering off, image is null and the using
											// statement simply has nothing to dispose.
											using (var image = this.settings.InputRenderOriginalVisualizations ? 
												RenderVisualizationAndHighlight(visual, this.settings.InputRenderOriginalVisualizationsUsingDeprecatedVisualRender, out plotIssues) : null)
											{
												// Rendering time covers only the first render, since
												// the script and its re-render come after this
												// point.
												var renderingTime = DateTime.Now - startRenderingTime;

												// After the visual script runs, the post action
												// renders the visual again so script changes are
												// drawn; that image is disposed right away.
												var columnToValue = this.RunScript("Visual", this.settings.InputOriginalVisualScriptPath,
													this.settings.InputTempVisualScriptPath,
													new Dictionary<string, object> { { "Visual", visual } }, () =>
													{
														if (this.settings.InputRenderOriginalVisualizations)
														{
															using (RenderVisualizationAndHighlight(visual, this.settings.InputRenderOriginalVisualizationsUsingDeprecatedVisualRender, out _))
															{ }
														}
													});

												var visualizationType = visual.TypeId.Name;
												// Mod visuals get their definition's name, ID,
												// author and hash appended to the type string.
												if (visual.TypeId == VisualTypeIdentifiers.Mod)
												{
													var modVisualization = visual.As<ModVisualization>();
													if (modVisualization != null)
													{
														visualizationType = visualizationType + ": " + modVisualization.ModReference.ModDefinition.Name + " [ID='" + modVisualization.ModReference.ModDefinition.Id + "' Author='" + modVisualization.ModReference.ModDefinition.GetAuthorDisplayName() + "' Hash='" + modVisualization.ModReference.ModDefinition.Hash + "']";
													}
												}

												this.OutputVisualizationsInfo(writer, startTime, fileVersion, page.Title, pageNumber, visual.Title, visualizationNumber,
													visualizationType,
													valid, plotErrors, plotIssues, renderingTime, image, outputColumnToDataType, columnToValue);
											}
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				throw new Exception("Failed to render visualization: " + pageAndVisualization, exception);
			}
		}

		/// <summary>
		/// For each visual (text areas excepted) that has an active data table, it alters every
		/// candidate marking, checks that undo restores it exactly and redoes it, then checks that
		/// highlighting never adds undo steps. Finally it undoes the markings and requires the undo
		/// count to be back where it started.
		/// </summary>
		private void InteractWithVisualizations()
		{
			if (!this.settings.InputInteractWithVisualizations)
			{
				return;
			}

			var pageAndVisualization = string.Empty;
			try
			{
				var pageNumber = 0;
				foreach (var page in this.mainApplication.Document.Pages)
				{
					using (new TraceContext("Page", page.Title))
					{
						pageNumber++;
						var visualizationNumber = 0;
						foreach (var visual in page.Visuals)
						{
							visualizationNumber++;
							if (visual.InternalContent is HtmlTextArea)
							{
								continue;
							}

							using (new TraceContext("Visualization", visual.Title))
							{
								page.ActiveVisualReference = visual;
								var dataTable = this.mainApplication.Document.ActiveDataTableReference;
								pageAndVisualization = page.Title + "(" + pageNumber + ")/" + visual.Title + "(" + visualizationNumber + ")";
								if (dataTable == null)
								{
									continue;
								}

								// The active marking is tried first, followed by every marking the
								// plot uses as a filtering, so the same marking can appear twice.
								var selectionsToTry = new List<DataMarkingSelection>();
								var activeMarking =
									this.mainApplication.Document.ActiveMarkingSelectionReference;
								if (activeMarking != null)
								{
									selectionsToTry.Add(activeMarking);
								}

								var plot = visual.As<Visualization>();
								if (plot != null)
								{
									foreach (var filter in plot.Data.Filterings)
									{
										if (filter is DataMarkingSelection selection)
										{
											selectionsToTry.Add(selection);
										}
									}
								}

								var setSelectionCount = 0;

								var initialUndoCount = this.mainApplication.Document.CommandHistory.UndoStack.Count;

								using (new TraceContext("Mark"))
								{
									foreach (var markingScheme in selectionsToTry)
									{
										var originalSelection = markingScheme.GetSelection(dataTable).AsIndexSet().Clone();
										var originalSelectionCopy = originalSelection.Clone();
										// Capacity is the table's row count, so a table with no
										// rows is skipped.
										if (originalSelection.Capacity <= 0)
										{
											continue;
										}
										using (new TraceContext("Name", markingScheme.Name))
										{
											// Increase pollution by alternating on/off at even rows.
											for (var row = 0; row < originalSelection.Capacity; row += 2)
											{
												originalSelection[row] = !originalSelection[row];
											}

											// An empty result is replaced by marking row 0, so the
											// selection that is set is never empty.
											if (originalSelection.IsEmpty)
											{
												originalSelection[0] = true;
											}

											var rowSelection = new RowSelection(originalSelection);
											markingScheme.SetSelection(rowSelection, dataTable);
											// Undoing right after the set expects the set to be a
											// single undo step, and the check compares the state
											// after undo with the untouched copy.
											this.mainApplication.Document.CommandHistory.UndoCommand();

											if (!markingScheme.GetSelection(dataTable).AsIndexSet().Clone()
												.Equals(originalSelectionCopy))
											{
												throw new InvalidOperationException("Undo of selection failed?");
											}

											// Redo puts the altered marking back for rendering,
											// and it is counted so the final loop can undo it.
											this.mainApplication.Document.CommandHistory.RedoCommand();

											setSelectionCount++;
										}
									}

									RenderVisualizationAndHighlightAndPick(visual);
								}

								var originalHighlight = this.mainApplication.Document.Data.Highlight.GetSelection(dataTable).AsIndexSet()
									.Clone();

								using (new TraceContext("Highlight"))
								{
									// Highlighting is exercised only when the table has rows.
									if (originalHighlight.Capacity > 0)
									{
										// Highlight only the first row.
										var rowHighlight = new RowSelection(originalHighlight.Capacity,
											new[] { 0 });


										// Check that setting highlight doesn't become an undo step
										var undoCountBefore =
											this.mainApplication.Document.CommandHistory.UndoStack.Count;
										this.mainApplication.Document.Data.Highlight.SetSelection(rowHighlight, dataTable);
										if (undoCountBefore != this.mainApplication.Document.CommandHistory.UndoStack.Count)
										{
											throw new InvalidOperationException("Setting highlight should not " +
												"become an undo step.");
										}
										// Check that rendering doesn't pollute any command history
										RenderVisualizationAndHighlightAndPick(visual);
										if (undoCountBefore != this.mainApplication.Document.CommandHistory.UndoStack.Count)
										{
											throw new InvalidOperationException("Rendering should have resulted in no undo steps.");
										}

										// The complement of the original highlight is set next,
										// again without expecting any undo step.
										rowHighlight = new RowSelection(originalHighlight.Not());
										this.mainApplication.Document.Data.Highlight.SetSelection(rowHighlight, dataTable);
										RenderVisualizationAndHighlightAndPick(visual);
									}
								}

								// Now undo all changes made in this visualization
								for (var i = 0; i < setSelectionCount; ++i)
								{
									this.mainApplication.Document.CommandHistory.UndoCommand();
								}

								if (initialUndoCount != this.mainApplication.Document.CommandHistory.UndoStack.Count)
								{
									throw new InvalidOperationException("Should have been back at same undo step as before.");
								}
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				throw new Exception("Failed to render/interact with visualization: " + pageAndVisualization, exception);
			}
		}

		/// <summary>
		/// On a temporary page, creates one visual per plot type and table, binds the table,
		/// auto-configures and renders it, then removes the visual; the page itself is removed at
		/// the end. Visuals that are not plot visualizations are added and removed without
		/// rendering.
		/// </summary>
		private void CreateNewVisualizations()
		{
			if (!this.settings.InputCreateNewVisualizations)
			{
				return;
			}

			var name = string.Empty;
			try
			{
				using (new TraceContext("Page", "(new page)"))
				{
					var page = this.mainApplication.Document.Pages.AddNew();

					using (new TraceContext("Create visualization"))
					{
						foreach (PlotType plotType in Enum.GetValues(typeof(PlotType)))
						{
							using (new TraceContext("Name", plotType.ToString()))
							{
								foreach (var table in this.mainApplication.Document.Data.Tables)
								{
									using (new TraceContext("Name", table.Name))
									{
										name = plotType + "/" + table.Name;
										var visual =
											page.Visuals.AddNew(
												VisualTypeIdentifiers.FromPlotType(plotType));
										var plotVisualization = visual.As<Visualization>();
										if (plotVisualization != null)
										{
											plotVisualization.Data.DataTableReference = table;
											plotVisualization.Data.AutoConfigure();
											plotVisualization.AutoConfigure();
											page.ActiveVisualReference = visual;
											RenderVisualizationAndHighlightAndPick(visual);
										}

										// Each visual is removed right after testing, so the page
										// never holds more than one at a time.
										page.RemoveVisualContent(visual.InternalContent);
									}
								}
							}
						}
					}

					this.mainApplication.Document.Pages.Remove(page);
				}
			}
			catch (Exception exception)
			{
				// The message carries the last "PlotType/Table" pair attempted.
				throw new Exception("Failed to create and render/interact visualization for: " + name,
					exception);
			}
		}

		/// <summary>
		/// Removal, checked against undo, redo and undo again, covers the first
		/// InputMaxRemoveRenameColumns columns of each internal table (0 means all); external
		/// tables are skipped. The rename pass then covers every table and must undo cleanly.
		/// </summary>
		private void RemoveRenameColumns()
		{
			if (!this.settings.InputRemoveRenameColumns)
			{
				return;
			}

			var maxCount = this.settings.InputMaxRemoveRenameColumns == 0 ? int.MaxValue : this.settings.InputMaxRemoveRenameColumns;
			// Holds the qualified name of the column being processed, so a failure can name it.
			var columnName = new QualifiedName(string.Empty, string.Empty);
			try
			{
				using (new TraceContext("Remove column"))
				{
					foreach (var dataTable in this.mainApplication.Document.Data.Tables)
					{
						if (dataTable.IsExternal)
						{
							continue;
						}

						var initialUndoCount = this.mainApplication.Document.CommandHistory.UndoStack.Count;
						var columnCount = dataTable.Columns.Count;
						var count = Math.Min(columnCount, maxCount);
						// The bound is fixed before the loop; each column's final undo restores
						// the count, so indexes stay valid.
						for (var i = 0; i < count; ++i)
						{
							var dataColumn = dataTable.Columns[i];
							using (new TraceContext("Name", dataColumn.QualifiedName.ToString()))
							{
								columnName = dataColumn.QualifiedName;
								dataTable.Columns.Remove(dataColumn);

								if (dataTable.Columns.Count != columnCount - 1)
								{
									throw new InvalidOperationException("Column was not removed.");
								}
								this.RenderAllVisualizationsAndHighlightAndPick();

								this.mainApplication.Document.CommandHistory.UndoCommand();
								if (dataTable.Columns.Count != columnCount)
								{
									throw new InvalidOperationException("Unable to undo \"removal of column\".");
								}
								this.RenderAllVisualizationsAndHighlightAndPick();

								// Redo followed by undo leaves the stack where it was after the
								// first undo, which the undo-count check after the loop relies on.
								this.mainApplication.Document.CommandHistory.RedoCommand();
								if (dataTable.Columns.Count != columnCount - 1)
								{
									throw new InvalidOperationException("Unable to redo \"undo removal of column\".");
								}

								this.mainApplication.Document.CommandHistory.UndoCommand();
								if (dataTable.Columns.Count != columnCount)
								{
									throw new InvalidOperationException("Unable to undo \"redo undo removal of column\".");
								}
							}
						}

						if (initialUndoCount != this.mainApplication.Document.CommandHistory.UndoStack.Count)
						{
							throw new InvalidOperationException("Wrong undo count after removing.");
						}
					}
				}
				using (new TraceContext("Rename column"))
				{
					foreach (var dataTable in this.mainApplication.Document.Data.Tables)
					{
						// We need to keep track of column names to avoid having two columns with the same name
						var columnNames = new HashSet<string>();
						for (var i = 0; i < dataTable.Columns.Count; ++i)
						{
							var columnName2 = dataTable.Columns[i].Name;
							// Names are normalized and lower-cased, so comparisons against this
							// set ignore case.
							columnNames.Add(columnName2.AsNormalizedNameString().ToLower());
						}

						var count = Math.Min(dataTable.Columns.Count, maxCount);
						for (var i = 0; i < count; ++i)
						{
							var dataColumn = dataTable.Columns[i];
							using (new TraceContext("Name",
								dataColumn.QualifiedName.ToString()))
							{
								var oldColumnName = dataColumn.Name;
								columnName = dataColumn.QualifiedName;
								var undoCount = 1;
								var initialUndoCount = this.mainApplication.Document.CommandHistory.UndoStack.Count;
								// The prefixed rename must add exactly one undo step.
								dataColumn.Name = "RENAMED column " + dataColumn.Name;

								if (initialUndoCount + undoCount != this.mainApplication.Document.CommandHistory.UndoStack.Count)
								{
									throw new InvalidOperationException("Renaming column resulted in wrong number of undo steps.");
								}
								this.RenderAllVisualizationsAndHighlightAndPick();

								// Find related columns being part of the current qualified name. The other end will also
								// be updated with the new column name. This is done for each relation.
								var relations = this.mainApplication.Document.Data.Relations.FindRelations(dataTable, false);
								foreach (var relation in relations)
								{
									// Get the table at the other end of the relation
									var otherTable = relation.IsLeftTable(dataTable) ? relation.RightTable : relation.LeftTable;

									// Go through all column names. Only process qualified names in the relation being part of the other table.
									foreach (var columnName1 in relation.ParsedExpression.ColumnNamesQualified)
									{
										if (columnName1.TableName == otherTable.Name)
										{
											// Compare the old column name in the dataTable against the columns in the other table. Observe
											// that equality here means equal on normalized form to force a case insensitive compare.
											var columnNameInOtherTable = columnName1.Name.AsNormalizedNameString().ToLower();
											// The column is renamed to the matching name only when
											// the other table has that column, the name differs
											// from the current one, and no column in this table
											// already uses it ignoring case; each such rename is
											// one more undo step.
											if (otherTable.ContainsColumn(columnName1.Name) && !dataColumn.Name.Equals(columnName1.Name)
													&& !columnNames.Contains(columnNameInOtherTable))
											{
												// Relation with same name found in the other table, update with new column name
												dataColumn.Name = columnName1.Name;
												this.RenderAllVisualizationsAndHighlightAndPick();
												++undoCount;

												if (initialUndoCount + undoCount != this.mainApplication.Document.CommandHistory.UndoStack.Count)
												{
													throw new InvalidOperationException("Renaming column resulted in wrong number of undo steps.");
												}
											}
										}
									}
								}

								// Undoes every rename step made for this column and then requires
								// the original name to be back.
								for (var j = 0; j < undoCount; j++)
								{
									this.mainApplication.Document.CommandHistory.UndoCommand();
								}

								if (oldColumnName != dataColumn.Name)
								{
									throw new InvalidOperationException("The old column name was not restored when undoing.");
								}
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				throw new Exception("Failed to remove/rename column: " + columnName, exception);
			}
		}

		/// <summary>
		/// Table names are captured before any change and the tables are looked up by name, so the
		/// loops do not depend on the collection's order while tables are removed and restored.
		/// Removal runs only when there is more than one table; the rename pass always runs, for
		/// the same number of tables.
		/// </summary>
		private void RemoveRenameTables()
		{
			if (!this.settings.InputRemoveRenameTables)
			{
				return;
			}

			var maxCount = this.settings.InputMaxRemoveRenameTables == 0 ? int.MaxValue : this.settings.InputMaxRemoveRenameTables;
			var tableName = string.Empty;
			var tableNames =
				new List<string>(
					this.mainApplication.Document.Data.Tables.Select(table => table.Name));
			var tableCount = this.mainApplication.Document.Data.Tables.Count;
			// InputMaxRemoveRenameTables of 0 means every table is processed.
			var count = Math.Min(tableCount, maxCount);
			try
			{
				if (tableCount > 1)
				{
					using (new TraceContext("Remove table"))
					{
						for (var i = 0; i < count; ++i)
						{
							tableName = tableNames[i];
							using (new TraceContext("Name", tableName))
							{
								var dataTable = this.mainApplication.Document.Data.Tables[tableName];
								this.mainApplication.Document.Data.Tables.Remove(dataTable);

								if (this.mainApplication.Document.Data.Tables.Count != tableCount - 1)
								{
									throw new InvalidOperationException("Table was not removed.");
								}

								this.RenderAllVisualizationsAndHighlightAndPick();

								this.mainApplication.Document.CommandHistory.UndoCommand();
								if (this.mainApplication.Document.Data.Tables.Count != tableCount)
								{
									throw new InvalidOperationException("Unable to undo \"removal of table\".");
								}
								this.RenderAllVisualizationsAndHighlightAndPick();

								this.mainApplication.Document.CommandHistory.RedoCommand();
								if (this.mainApplication.Document.Data.Tables.Count != tableCount - 1)
								{
									throw new InvalidOperationException("Unable to redo \"undo removal of table\".");
								}

								this.mainApplication.Document.CommandHistory.UndoCommand();
								if (this.mainApplication.Document.Data.Tables.Count != tableCount)
								{
									throw new InvalidOperationException("Unable to undo \"redo undo removal of table\".");
								}
							}
						}
					}
				}
				using (new TraceContext("Rename table"))
				{
					for (var i = 0; i < count; ++i)
					{
						var dataTable = this.mainApplication.Document.Data.Tables[tableNames[i]];
						tableName = dataTable.Name;
						using (new TraceContext("Name", tableName))
						{
							// The new name must look up to the same table object, which proves the
							// name index was updated.
							var newTableName = "RENAMED_" + tableName;
							dataTable.Name = newTableName;
							var dataTableCopy = this.mainApplication.Document.Data.Tables[newTableName];
							if (dataTable != dataTableCopy)
							{
								throw new InvalidOperationException("Table was not renamed");
							}

							this.RenderAllVisualizationsAndHighlightAndPick();

							this.mainApplication.Document.CommandHistory.UndoCommand();
							if (dataTable.Name != tableName)
							{
								throw new InvalidOperationException("Unable to undo \"rename of table\".");
							}
							this.RenderAllVisualizationsAndHighlightAndPick();

							this.mainApplication.Document.CommandHistory.RedoCommand();
							if (dataTable.Name != newTableName)
							{
								throw new InvalidOperationException("Unable to redo \"undo rename of table\".");
							}

							this.mainApplication.Document.CommandHistory.UndoCommand();
							if (dataTable.Name != tableName)
							{
								throw new InvalidOperationException("Unable to undo \"redo undo rename of table\".");
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				throw new Exception("Failed to remove/rename table: " + tableName, exception);
			}
		}

		/// <summary>
		/// Tests at most one filter for each combination of filter type and column data type,
		/// limited to InputMaxFilterings tested filters (0 means no limit). Each filter's changes
		/// happen inside an aggregated transaction named "Filtering", and exceeding the limit ends
		/// the whole method.
		/// </summary>
		private void PerformFiltering()
		{
			if (!this.settings.InputPerformFiltering)
			{
				return;
			}

			var maxCount = this.settings.InputMaxFilterings == 0 ? int.MaxValue : this.settings.InputMaxFilterings;
			var count = 0;
			var types = new HashSet<Tuple<string, string>>();
			var filteringScheme = string.Empty;
			var filterName = string.Empty;
			var type = string.Empty;
			try
			{
				foreach (var filteringScheme1 in this.mainApplication.Document.FilteringSchemes)
				{
					filteringScheme = filteringScheme1.FilteringSelectionReference.Name;
					using (new TraceContext("Filtering scheme", filteringScheme))
					{
						foreach (var filterPanelElement in filteringScheme1)
						{
							foreach (var filter in filterPanelElement)
							{
								// The transaction is disposed at the end of each iteration,
								// including when continue or return leaves it.
								using (this.mainApplication.Document.BeginAggregatedTransaction("Filtering"))
								{
									filterName = filter.Name;
									type = filter.TypeId.DisplayName;
									var filterDataType = new Tuple<string, string>(type, filter.DataColumnReference.DataType.Name);
									// For example, a second check box filter on another Integer
									// column is skipped.
									if (!types.Add(filterDataType))
									{
										continue;
									}

									count++;
									if (count > maxCount)
									{
										return;
									}

									using (new TraceContext("Filter", filter.Name + " " + filterDataType))
									{
										if (filter.As<CheckBoxFilter>() != null)
										{
											this.PerformCheckBoxFiltering((CheckBoxFilter)filter.FilterBase,
												filteringScheme1.FilteringSelectionReference);
										}
										else if (filter.As<CheckBoxHierarchyFilter>() != null)
										{
											this.PerformCheckBoxHierarchyFiltering((CheckBoxHierarchyFilter)filter.FilterBase,
												filteringScheme1.FilteringSelectionReference);
										}
										else if (filter.As<ItemFilter>() != null)
										{
											this.PerformSingleValueColumnFiltering((ItemFilter)filter.FilterBase,
												filteringScheme1.FilteringSelectionReference);
										}
										else if (filter.As<ListBoxFilter>() != null)
										{
											this.PerformListBoxFiltering((ListBoxFilter)filter.FilterBase,
												filteringScheme1.FilteringSelectionReference);
										}
										else if (filter.As<RadioButtonFilter>() != null)
										{
											this.PerformSingleValueColumnFiltering((RadioButtonFilter)filter.FilterBase,
												filteringScheme1.FilteringSelectionReference);
										}
										else if (filter.As<RangeFilter>() != null)
										{
											this.PerformRangeFiltering((RangeFilter)filter.FilterBase,
												filteringScheme1.FilteringSelectionReference);
										}
										else if (filter.As<TextFilter>() != null)
										{
											this.PerformTextFiltering((TextFilter)filter.FilterBase,
												filteringScheme1.FilteringSelectionReference);
										}
										else
										{
											// An unhandled filter kind has already used up one of
											// the allowed tests and reserved its type combination.
											continue;
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception exception)
			{
				throw new Exception("Failed to perform filtering: " + filteringScheme + "/" + filterName + "(" + type + ")", exception);
			}
		}

		/// <summary>
		/// Toggles the first five values that other filters leave available, rendering the affected
		/// visuals after each toggle; the toggles are not reverted.
		/// </summary>
		private void PerformCheckBoxFiltering(CheckBoxFilter filter, DataFilteringSelection filteringScheme)
		{
			var availableValues = filter.FilteredByOthers.IncludedValues;
			var setFilterCount = 0;
			foreach (var value in availableValues)
			{
				if (filter.IsChecked(value))
				{
					filter.Uncheck(value);
				}
				else
				{
					filter.Check(value);
				}

				this.RenderAllVisualizationsAndHighlightAndPick(filteringScheme);

				setFilterCount++;
				if (setFilterCount == 5)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Used for item and radio button filters: sets the filter to each of up to five values
		/// still available under the other filters.
		/// </summary>
		private void PerformSingleValueColumnFiltering(SingleValueColumnFilter filter, DataFilteringSelection filteringScheme)
		{
			var availableValues = filter.ValuesSelectedByOthers.DistinctValues;
			var setFilterCount = 0;
			foreach (var index in availableValues)
			{
				filter.Value = filter.Values[index];
				this.RenderAllVisualizationsAndHighlightAndPick(filteringScheme);

				setFilterCount++;
				if (setFilterCount == 5)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Takes the first available leaf's path values, toggles the whole path, then repeatedly
		/// drops the last value and toggles again; for a path A, B, C that is A B C, then A B, then
		/// A. When no leaf is available, nothing is done.
		/// </summary>
		private void PerformCheckBoxHierarchyFiltering(CheckBoxHierarchyFilter filter, DataFilteringSelection filteringScheme)
		{
			var indexSet = filter.CxxDataHierarchy.Leaves;
			var availableValues = IndexSet.And(filter.NodeIndexesFilteredByOthers, indexSet);
			if (availableValues.IsEmpty)
			{
				return;
			}

			var selectedValues = filter.CxxDataHierarchy.GetNodePathValues(availableValues).First().Select(o => new DistinctDataValue(o)).ToList();
			while (selectedValues.Count > 0)
			{
				if (filter.IsChecked(selectedValues))
				{
					filter.UnCheck(selectedValues);
				}
				else
				{
					filter.Check(selectedValues);
				}

				this.RenderAllVisualizationsAndHighlightAndPick(filteringScheme);
				selectedValues.RemoveAt(selectedValues.Count - 1);
			}
		}

		/// <summary>
		/// Selects each of up to five nodes alone, using an index set sized to the available set's
		/// capacity.
		/// </summary>
		private void PerformListBoxFiltering(ListBoxFilter filter, DataFilteringSelection filteringScheme)
		{
			var availableValues = filter.FilteredNodesByOthers;
			var setFilterCount = 0;
			foreach (var value in availableValues)
			{
				var set = new IndexSet(availableValues.Capacity);
				set[value] = true;
				filter.SetSelection(set);
				this.RenderAllVisualizationsAndHighlightAndPick(filteringScheme);

				setFilterCount++;
				if (setFilterCount == 5)
				{
					break;
				}
			}
		}

		/// <summary>
		/// Flips whether empty values are included, renders, then resets the filter and renders
		/// again.
		/// </summary>
		private void PerformRangeFiltering(RangeFilter filter, DataFilteringSelection filteringScheme)
		{
			filter.IncludeEmpty = !filter.IncludeEmpty;
			this.RenderAllVisualizationsAndHighlightAndPick(filteringScheme);

			filter.Reset();
			this.RenderAllVisualizationsAndHighlightAndPick(filteringScheme);
		}

		/// <summary>
		/// Runs only when the column supports distinct values, entering up to five distinct values
		/// as text.
		/// </summary>
		private void PerformTextFiltering(TextFilter filter, DataFilteringSelection filteringScheme)
		{
			if (filter.DataColumnValues.SupportsDistinctValues)
			{
				var values = (from object value in filter.DataColumnReference.DistinctValues
							  select value).ToList();

				var setFilterCount = 0;
				foreach (var panelSelectionValue in values)
				{
					filter.Value = panelSelectionValue.ToString();
					this.RenderAllVisualizationsAndHighlightAndPick(filteringScheme);

					setFilterCount++;
					if (setFilterCount == 5)
					{
						break;
					}
				}
			}
		}
	}
}
