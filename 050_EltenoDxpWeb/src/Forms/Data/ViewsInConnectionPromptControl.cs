/*
 * Shows a web view in a compact prompt dialog and answers the client script's requests to list
 * source tables, list existing virtual join views and create a view. The prompt control passes its
 * initialize, modify and read calls to a web view built from the model, and feeds that view's
 * Updated values to the prompt's Update. The flyout web view keeps the table identifiers from its
 * last successful GetSourceTables read. CreateView looks up its table name in those identifiers,
 * so it depends on that earlier read.
 */
namespace Elteno.Dxp.Web.Forms.Data
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using System.Text;
	using Elteno.Dxp.Application.WebView;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Access.Modeling;
	using Elteno.Dxp.Data.Access.QueryExecution;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Web;

	/// <summary>
	/// A prompt control that hosts the views in connection web view.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ViewsInConnectionPromptControl : PromptControl2
	{
		private readonly ViewsInConnectionWebViewBase webView;
		
		public ViewsInConnectionPromptControl(VirtualJoinViewsModel model)
		{
			// Each Updated value from the web view goes straight to the prompt's Update; the
			// handler is attached before Register is called.
			webView = ViewsInConnectionWebViewBase.Create(model);
			webView.Updated +=
				(sender, args) => this.Update(args.Value);
			
			this.webView.Register();
		}

		public override string Title => this.webView.Title;

		public override PromptDialogType DialogType => PromptDialogType.Compact;
		
		public override Size? InitialSize => new Size(900, 604);
		
		public override Size? MinSize => new Size(524, 450);
		
		/// <summary>
		/// The script builder is not used here; the web view is initialized from the view id alone.
		/// </summary>
		public override void Initialize(System.Guid viewId, StringBuilder scriptBuilder)
		{
			this.webView.InitializePrompt(viewId);
		}
		
		public override void Modify(string method, string args)
		{
			this.webView.InvokeModify(method, args);
		}

		public override object Read(string method, string args)
		{
			return this.webView.InvokeReadOnBackgroundThread(method, args);
		}
		
		protected override void Dispose(bool disposing)
		{
			// The web view is disposed whether or not disposing is true.
			this.webView.Dispose();
			base.Dispose(disposing);
		}
	}
	
	internal sealed class ViewsInConnectionFlyoutWebView : NonDocumentWebView, IFlyoutWebView
	{
		private readonly VirtualJoinViewsModel model;
		/// <summary>
		/// Starts empty and is replaced only after a successful GetSourceTables read.
		/// </summary>
		private TableIdentifierCollection tableIdentifiers;

		public ViewsInConnectionFlyoutWebView(VirtualJoinViewsModel model)
			: base(model.ExecutionContext)
		{
			this.model = model;
			 this.tableIdentifiers = new TableIdentifierCollection();
		}

		public event EventHandler Succeeded;
		public event EventHandler Canceled;
		public event EventHandler Back;
		
		public bool CanGoBack { get; set; }
		/// <summary>
		/// Returns the feature toggle; the model argument is not consulted.
		/// </summary>
		public static bool SupportsModel(VirtualJoinViewsModel model)
		{
			return FeatureToggles.EnableViewsInConnectionFlyout;
		}
		
		public void Cancel()
		{
			this.Canceled?.Invoke(this, EventArgs.Empty);
		}

		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			// The view id is quoted as a string and CanGoBack is written as a JSON boolean, for
			// example true.
			scriptBuilder.AppendFormat(
				"Elteno.Data.Access.ViewsInConnectionControl.create('{0}', {1});",
				this.Id,
				JsonSerializer.Serialize(this.CanGoBack));
		}

		protected override void InvokeModifyCore(string method, string args)
		{
			// Any method other than Back or Cancel, including an unknown name, raises Succeeded;
			// args is ignored.
			if ("Back".EqualsOrdinal(method))
			{
				this.Back?.Invoke(this, EventArgs.Empty);
			}
			else if ("Cancel".EqualsOrdinal(method))
			{
				this.Cancel();
			}
			else
			{
				this.Succeeded?.Invoke(this, EventArgs.Empty);
			}
		}

		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			if ("GetSourceTables".EqualsOrdinal(method))
			{
				DataAdapterMethodResult<IReadOnlyList<TableIdentifier>> sourceTables =
					this.model.DataSource.DataSourceLink.GetTables(this.model.ExecutionContext, this.model.TransientCredentials);

				// On failure the previous identifiers are kept and the error is returned to the
				// client.
				if (sourceTables.Successful)
				{
					this.tableIdentifiers = new TableIdentifierCollection(sourceTables.Content);
				}

				return ReadResult(sourceTables, ToReadResult);
			}
			
			if ("GetViews".EqualsOrdinal(method))
			{
				var viewBuilders = this.model.ModellingBuilder.VirtualJoinViewBuilders;
				// Schemas are keyed by table name so each view builder can be paired with the
				// schema of its base table.
				var schemas = this.model.DataSchema.Tables.ToDictionary(t => t.Name);

				return ToReadResult(viewBuilders, schemas);
			}

			if ("CreateView".EqualsOrdinal(method))
			{
				var bundle = JsonBundle.Deserialize(args);
				var tableName = bundle.GetString("tableName", null);
				var viewName = bundle.GetString("viewName", null);

				// The identifier is read from the collection filled by GetSourceTables, so that
				// read must already have succeeded for this table name.
				var schemaResult = this.model.DataSource.DataSourceLink.GetTableSchemas(
					this.model.ExecutionContext,
					this.model.TransientCredentials,
					null,
					new TableIdentifier[]
						{ this.tableIdentifiers[tableName] });

				// Only when the schema fetch succeeds is it merged into the model and a builder
				// for the new view, over the named base table, added.
				if (schemaResult.Successful)
				{
					this.model.MergeIntoSchema(schemaResult.Content);

					var schemaBuilder = new VirtualJoinViewBuilder(tableName, viewName, null);
					this.model.ModellingBuilder.VirtualJoinViewBuilders.Add(schemaBuilder);
				}

				return ReadResult(schemaResult, ToReadResult);
			}
			
			// Unrecognized read methods return null.
			return null;
		}
		
		private static IReadResult ReadResult<T>(DataAdapterMethodResult<T> result, Func<T, IReadResult> serialize)
			where T : class
		{
			// A successful result goes through the given serializer; a failed one becomes a bundle
			// holding the error's short message and details.
			return result.Successful
				? serialize(result.Content)
				: new JsonBundle
					{
						["shortMessage"] = result.Error.GetShortDisplayMessage(),
						["details"] = result.Error.GetErrorDetails()
					}
					.AsReadResult();
		}
		
		private static IReadResult ToReadResult(IReadOnlyList<TableIdentifier> sourceTables)
		{
			return sourceTables
				.Select(t =>
					new JsonBundle
					{
						["name"] = t.Name,
						["displayName"] = t.DisplayName,
						["displayGroup"] = t.DisplayGroup
					})
				.AsReadResult();
		}

		private static IReadResult ToReadResult(IReadOnlyList<VirtualJoinViewBuilder> sourceTables, Dictionary<string, MutableDataTableSchema> sourceSchemas)
		{
			return sourceTables
				.Select(t =>
					new JsonBundle
					{
						["name"] = t.Name,
						["sourceSchema"] = sourceSchemas[t.BaseTableName]
					})
				.AsReadResult();
		}

		/// <summary>
		/// Each schema is sent with its columns as name, display name and the value type's name.
		/// </summary>
		private static IReadResult ToReadResult(IReadOnlyList<DataTableSchema> sourceSchemas)
		{
			return sourceSchemas
				.Select(t =>
					new JsonBundle
					{
						["name"] = t.Name,
						["displayName"] = t.DisplayName,
						["columns"] = t.Columns
							.Select(c => new
							{
								name = c.Name,
								displayName = c.DisplayName,
								valueType = c.ValueType.ToString()
							})
					})
				.AsReadResult();
		}
	}
}
