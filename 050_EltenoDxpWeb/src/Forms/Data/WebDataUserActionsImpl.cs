/*
 * Connects the data user actions to the web client. Each add or edit action builds a web dialog
 * view and passes it to ShowDialog. Column deletion becomes a client script call sent through
 * Update, and a data function prompt gets its own web popout. Reloading tables runs as an
 * asynchronous prompting operation on the web analysis. Its callback then either reports the load
 * result, does nothing on cancellation, or shows an error dialog in the client.
 */
using System.Collections.Generic;

using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Web.Forms.Data
{
	internal sealed class WebDataUserActionsImpl : DataUserActionsWebView
	{
		/// <summary>
		/// Runs the reload as a prompting operation that shows the reload progress title and
		/// description.
		/// </summary>
		private readonly IWebAnalysis webAnalysis;

		/// <summary>
		/// Initializes a new instance of the <see cref="WebDataUserActionsImpl"/> class.
		/// </summary>
		/// <param name="dataManager">The data manager.</param>
		/// <param name="addDataEngine">The add data engine.</param>
		/// <param name="webAnalysis">The analysis.</param>
		public WebDataUserActionsImpl(DataManager dataManager, AddDataEngine addDataEngine, IWebAnalysis webAnalysis)
			: base(dataManager, addDataEngine)
		{
			this.webAnalysis = webAnalysis;
		}

    /// <summary>
    /// Adds the calculated column to a table.
    /// </summary>
    /// <param name="table">The table to add the column to.</param>
    /// <param name="allowTableChange">True to allow the table to be changed in the dialog, otherwise false.</param>
		protected override void AddCalculatedColumnCore(DataTable table, bool allowTableChange)
		{
			// The same dialog type serves both adding and editing. Only the factory differs, and
			// allowTableChange applies only to adding.
			var view = CalculatedColumnWebView.CreateAddDialog(this.Model, table, allowTableChange);
			this.ShowDialog(view);
		}

    /// <summary>
    /// Edit the specified calculated column in the specified table.
    /// </summary>
    /// <param name="table">The table.</param>
    /// <param name="column">The calculated column.</param>
		protected override void EditCalculatedColumn(DataTable table, DataColumn column)
		{
			var view = CalculatedColumnWebView.CreateEditDialog(this.Model, table, column);
			this.ShowDialog(view);
		}

		protected override void EditDisplayValuesSettingsCore(DataColumn column)
		{
			var view = new EditDisplayValuesSettingsWebImplWebView(column);
			this.ShowDialog(view);
		}

		protected override void HandleDeleteColumns(JsonBundle args, IList<DataColumn> columns, bool isAnyCalculatedColumnDependentOnColumns, string deleteText)
		{
			// Each value is JSON-serialized before it goes into the script, so the delete text
			// arrives as a quoted, escaped string literal.
			this.Update("Elteno.Data.UserActions.handleDeleteColumnsImpl({0}, {1}, {2});",
				JsonSerializer.Serialize(args), JsonSerializer.Serialize(isAnyCalculatedColumnDependentOnColumns), JsonSerializer.Serialize(deleteText)
			);
		}

		protected override DataFunctionInputWebView CreateFxTuningPopout(DataFunctionInputPromptModel promptModel)
		{
			return new WebDataFunctionInputWebView(promptModel);
		}

		protected override void ReloadDataCore(IEnumerable<DataTable> dataTables, bool reloadStoredSources)
		{
			// Created before the reload starts, so the notifier holds on to the model and can
			// report once the reload has succeeded.
			var notifier = new DataLoadReportNotifier(this.Model);
			webAnalysis.InvokeAsynchronousPromptingOperation(WebControlResources.ReloadProducerProgressTitle, WebControlResources.ReloadProducerProgressDescription,
				() => this.Model.Tables.ReloadSynchronously(dataTables, dt => reloadStoredSources),
				exception =>
				{
					// A null exception means the reload finished, so only then is the load report
					// shown.
					if (exception == null)
					{
						notifier.Report();
						return;
					}

					// A cancelled reload shows no error dialog.
					if (ExceptionHelper.IsOfType(typeof(CanceledException), exception, true))
						return;

					var title = WebControlResources.ReloadProducerProgressTitle;
					// The details use the exception's user message, falling back to its message.
					var args = new JsonBundle { { "Message", WebControlResources.ReloadProducerErrorDialogMessage }, { "Details", ExceptionHelper.GetUserMessageOrMessage(exception) } };
					// The title goes into single quotes in the script as it stands, while the
					// message and details go in as JSON.
					this.Update("Elteno.Framework.ErrorDialog.show('{0}',{1});", title, args.ToJson());
				});
		}
	}
}
