using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Framework.AddIn;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal.Utilities;
using Xunit;

namespace Elteno.Dxp.Data.Adapters.Tests
{
	/// <summary>
	/// Loads an adapter's table into the data of the running application as the adapter library
	/// of the add data page does (<see cref="AdapterLibraryAddDataContext"/>): a new connection to
	/// the adapter that adds the named view, through the application's add data engine. The user's
	/// part is the summary's OK; an error the engine would show fails the test.
	/// </summary>
	internal static class ProgramDataTable
	{
		private const BindingFlags NonPublic = BindingFlags.Instance | BindingFlags.NonPublic;

		/// <summary>The rows of the table the application added to an open analysis, column by column, with the adapter's add-ins loaded.</summary>
		public static object[][] Load(DataAdapter adapter, AdapterCredentialsValue credentials, string view, params IAddIn[] addIns) => Load(true, adapter, credentials, view, addIns);

		/// <summary>The rows of the table the application added, to an open analysis or as a new one with no analysis open.</summary>
		public static object[][] Load(bool toOpenAnalysis, DataAdapter adapter, AdapterCredentialsValue credentials, string view, params IAddIn[] addIns)
		{
			object[][] columns = null;
			AnalysisHost.Run(application =>
			{
				if (toOpenAnalysis)
					Assert.True(application.Open(AnalysisHost.TextSource("A\r\n1\r\n")));
				var page = new Page();
				var engine = new AddDataEngine(new NoPrompts(application), null, application.BeginOpenData, new Controller(), page, () => false, table => false);
				// The flow AdapterLibraryAddDataContext.AddNewConnection starts for the adapter.
				var link = new DataAccessDataSourceLink(adapter, adapter.TypeIdentifier, DataAdapterCredentialsSettings.Create(adapter.AuthenticationMethod), null);
				AdapterCredentials transient = adapter.AuthenticationMethod.Handle(null, () => new BasicAdapterCredentials(credentials.Username, credentials.Password), null, null);
				var flow = NewConnectionAddDataFlow.FromExistingDataSource(engine.ServiceProvider, new DataAccessDataSource(string.Empty, null, link), new[] { view }, transient);

				// AddDataEngine.StartFlow: the flow's start checks the licence to manage data
				// tables, which is refused here; the run begins just behind that check.
				engine.BeginAddData(null);
				Type currentFlow = typeof(AddDataEngine).GetNestedType("CurrentFlow", NonPublic);
				typeof(AddDataEngine).GetField("currentFlow", NonPublic).SetValue(engine, Activator.CreateInstance(currentFlow, NonPublic, null, new object[] { engine.DataManager, flow, null }, null));
				Assert.Throws<ImportException>(() => flow.Start(engine.DataManager, engine.Context, engine.CurrentAddDataInfo));
				var steps = (IEnumerable<AddDataStep>)typeof(AddDataFlow).GetMethod("StartCore", NonPublic).Invoke(flow, null);
				typeof(AddDataFlow).GetField("steps", NonPublic).SetValue(flow, steps.ToList());
				typeof(AddDataEngine).GetMethod("PerformNextStep", NonPublic).Invoke(engine, null);
				// The summary offers the table kept in the database; the user picks importing it.
				page.Summary.ChangeImportMode(0, 0, AddDataInput.ImportMode.Import);
				Assert.True(page.Summary.Finish());

				DataTable added = application.Document.Data.Tables.Last();
				columns = added.Columns.Select(column => Enumerable.Range(0, column.RowValues.Count)
					.Select(row => column.RowValues.GetValue(row).HasValidValue ? column.RowValues.GetValue(row).ValidValue : null).ToArray()).ToArray();
			}, addIns);
			return columns;
		}

		/// <summary>A client that imports and shows no dialog: an error it would show is thrown.</summary>
		private sealed class Controller : AddDataController
		{
			public Controller() : base(new ImmutableSet<AddDataInput.ImportMode>(new[] { AddDataInput.ImportMode.Import })) { }

			public override IEnumerable<InternalLibraryItemType.KnownType> SupportedLibraryTypes => new InternalLibraryItemType.KnownType[0];

			public override void AddDataFromUploadedFiles(AddDataEngine addDataEngine, IReadOnlyCollection<string> fileUploadIds) => throw new NotSupportedException();

			public override void BrowseLocalFiles(AddDataEngine addDataEngine) => throw new NotSupportedException();

			public override bool EditOnDemandSettings(DataOnDemand dataOnDemand, DataManager dataManager, DataTableRefreshMode refreshMode, Action<DataTableRefreshMode> setRefreshMode,
				IDataOnDemandDistinctValuesLoader distinctValuesLoader, DataOnDemandMetadata metadata, out Action rollback) => throw new NotSupportedException();

			public override DataSourcePromptMode GetDataSourcePromptMode(DataSource dataSource) => DataSourcePromptMode.None;

			public override IReadOnlyCollection<IFileHandle> GetFileHandlesFromFilePaths(IReadOnlyCollection<string> filePaths) => throw new NotSupportedException();

			public override FileOpenSettings GetFileOpenSettings(AddDataEngine addDataEngine) => throw new NotSupportedException();

			public override void InvokePromptingOperation(string title, string description, AddDataPromptingOperation operation, Action<Exception> onFinished) => throw new NotSupportedException();

			public override void OpenNewDocumentFromLibraryEntry(LibraryEntry libraryEntry) => throw new NotSupportedException();

			public override bool SupportsAuthoring(DataSourceFactory factory) => false;

			public override bool CanShowErrorDetails() => true;

			public override void ShowErrorDialog(string title, string message, string details, ErrorDialogPromptModel.Severity severity) => throw new InvalidOperationException(message + " " + details);

			public override void ValidateNumberOfInputs(int inputCount) { }

			protected override void OpenNewDocumentFromFile(IFileHandle fileHandle) => throw new NotSupportedException();

			protected override void ShowErrorDialog(ErrorDialogPromptModel promptModel) => throw new InvalidOperationException(promptModel.Message, promptModel.Exception);
		}

		/// <summary>The application's services with the prompting of a client that shows no prompts.</summary>
		private sealed class NoPrompts : IPromptUserService, IServiceProvider
		{
			private readonly IServiceProvider application;

			public NoPrompts(IServiceProvider application) => this.application = application;

			public object GetService(Type serviceType) => serviceType == typeof(IPromptUserService) ? this : this.application.GetService(serviceType);

			public PromptResult Prompt(object promptModel, Type modelType) => throw new InvalidOperationException("Unexpected prompt " + promptModel);

			public bool IsPromptSupported() => false;

			public bool CanPrompt(Type modelType) => false;

			public void ExecuteCustomScript(Action action) => action();
		}

		/// <summary>The add data page: it shows the summary, whose OK the user clicks, and fails on any other view.</summary>
		private sealed class Page : IAddDataViewHandler
		{
			public AddDataSummary Summary { get; private set; }

			public void ShowView(PromptRequest promptRequest, AddDataStep previousStep, Action success, Action back, Action<Exception> failure, Action beforeShowView)
			{
				if (promptRequest.PromptModel is AddDataSummary summary)
					Summary = summary;
				else
					failure(new InvalidOperationException("Unexpected view " + promptRequest.PromptModel));
			}

			public void CancelCurrentView() { }

			public bool HasCurrentView => false;

			public void EnterModalState() { }

			public void ExitModalState(bool showDataPanel) { }

			public void OnAddDataFlowStarted() { }

			public void OnAddDataFlowEnded(bool resetContentBrowser) { }

			public void OnAddDataStarted(AddDataInfo addDataInfo) { }

			public EventHandler<EventArgs<Tuple<AddDataEngine.AddDataResult, bool>>> OnAddDataEnded => delegate { };

			public void SetEnabled(bool enabled) { }
		}
	}
}
