/*
 * Shows a confirmation web view for an external action and runs that action once the user agrees.
 * Create finds the action, picks a consent id and an invocation label, and chains three steps: a
 * trust check, then an executability check, then building this view. Either check can show its own
 * dialog in place of the next step. Once built, the view answers calls from its client script by
 * name. It computes arguments and caches them under a lock, fills two preview grids for each data
 * view input, and on PerformInvoke calls the endpoint, logs the result and notifies the user, then
 * removes itself. Cached arguments that are disposable are disposed along with the view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Text;

using log4net;

using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Application.WebView.Plots;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Export;

namespace Elteno.Dxp.Web.Actions
{
	/// <summary>
	/// Nesting view whose children are the preview grids, a consent grid and a show-all grid for
	/// each data view input; detaching from the parent is left to a callback supplied by the
	/// creator.
	/// </summary>
	internal class InvokeExternalActionWebView : NestingWebView<ExternalAction>
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(InvokeExternalActionWebView));

		/// <summary>
		/// Called on Cancel and at the end of PerformInvoke, so the view removes itself without
		/// holding a reference to its parent.
		/// </summary>
		private readonly Action<InvokeExternalActionWebView> removeFromParentAndDispose;
		/// <summary>
		/// Keyed by data view input name; the consent grid shows only the first rows, the show-all
		/// grid the whole argument. The wrapper stops this class from adding or removing entries.
		/// </summary>
		private readonly ReadOnlyDictionary<string, (ReaderPreviewGridView consentView, ReaderPreviewGridView showAllView)> gridViews;

		/// <summary>
		/// Sent to the client in the settings bundle; Create builds it from the trust hash or
		/// action id, joined with the trigger id.
		/// </summary>
		private readonly string consentId;
		/// <summary>
		/// The access point name of the trigger, or "Flyout"; used only in the logged invocation
		/// origin.
		/// </summary>
		private readonly string invocationType;
		private readonly bool ignoreConsent;
		public string ConsentId => this.consentId;
		public bool IgnoreConsent => this.ignoreConsent;

		/// <summary>
		/// Arguments computed on client request, keyed by input name; read calls and Dispose both
		/// use it, so every access takes a lock on it.
		/// </summary>
		private readonly Dictionary<string, ActionArgument> computedArguments = new Dictionary<string, ActionArgument>();
		/// <summary>
		/// Volatile so that the value written during PerformInvoke is seen by IsInvoking readers on
		/// other threads.
		/// </summary>
		private volatile bool isInvoking = false;
		public bool IsInvoking => this.isInvoking;

		/// <summary>
		/// Pixel height of one grid row; SetTableSize rounds heights to multiples of it.
		/// </summary>
		private const int RowHeight = 18;
		/// <summary>
		/// Number of data rows the consent grid reads from the argument.
		/// </summary>
		private const int RowsToShow = 10;
		private const int HeaderRows = 1;
		/// <summary>
		/// Row cap from preferences, passed to every argument computation; it is read once, so
		/// later preference changes do not reach an open view.
		/// </summary>
		private readonly int dataViewRowLimit;

		protected InvokeExternalActionWebView(ExternalAction model, Action<InvokeExternalActionWebView> removeFromParentAndDispose, Dictionary<string, (ReaderPreviewGridView consentView, ReaderPreviewGridView showAllView)> gridViews, string invocationType, string consentId, bool ignoreConsent) : base(model)
		{
			this.removeFromParentAndDispose = removeFromParentAndDispose;
			this.gridViews = new ReadOnlyDictionary<string, (ReaderPreviewGridView consentView, ReaderPreviewGridView showAllView)>(gridViews);
			this.invocationType = invocationType;
			this.consentId = consentId;
			this.ignoreConsent = ignoreConsent;

			ActionsPreferences actionsPreferences = Model.Context.GetService<PreferenceManager>().GetPreference<ActionsPreferences>();
			this.dataViewRowLimit = actionsPreferences.DataViewParameterRowLimit;
		}

		/// <summary>
		/// Steps are composed inside out: calling third runs the trust check, which calls second,
		/// the verification, which calls first, which builds this view. Linq First throws
		/// InvalidOperationException when no action has the requested id.
		/// </summary>
		public static IWebView Create(ExternalActionCollection externalActions, ActionTriggerCollection actionTriggers, InvokeArgs invokeArgs, Action<IWebView> addToParent, Action<IWebView> removeFromParentAndDispose, Func<ExternalAction, ReviewTrustWebView> createReviewTrustWebView, Func<ActionVerificationResult, ReviewTrustWebView> createDataLeakWebView)
		{
			ExternalAction externalAction = externalActions.First(a => a.DocumentNodeId == invokeArgs.ActionId);

			// A signed action uses its trust hash string; an unsigned one falls back to its action
			// id.
			var consentId = externalAction.ManagedSignedExternalAction.SignedExternalAction?.TrustHash.HashString ?? invokeArgs.ActionId.ToString();
			// The trigger id is appended, e.g. "<hash>-<triggerId>", so each trigger gets its own
			// consent id.
			var consentIdForBlindInvocation = $"{consentId}-{invokeArgs.TriggerId}";

			string invocationType;
			switch (invokeArgs.InvocationMethod)
			{
				case InvocationMethod.Trigger:
					// A null trigger collection and an unknown trigger id throw the same
					// exception.
					if (actionTriggers == null)
					{
						throw new ArgumentException("Attempt to invoke action with a trigger that could not be found");
					}
					ActionTrigger actionTrigger = actionTriggers.FirstOrDefault(t => t.DocumentNodeId == invokeArgs.TriggerId);
					if (actionTrigger == null)
					{
						throw new ArgumentException("Attempt to invoke action with a trigger that could not be found");
					}
					invocationType = actionTrigger.AccessPoint.DisplayName;
					break;
				case InvocationMethod.Flyout:
					invocationType = "Flyout";
					break;
				default:
					throw new ArgumentOutOfRangeException($"Attempt to invoke action with not supported invocationtype: {invokeArgs.InvocationMethod}");
			}

			var first = InvokeExternalAction(addToParent, removeFromParentAndDispose, consentIdForBlindInvocation, invocationType, invokeArgs.ForceConsentDialog);
			var second = VerifyActionCanBeExecuted(addToParent, removeFromParentAndDispose, createDataLeakWebView, first);
			var third = VerifyActionIsTrusted(addToParent, removeFromParentAndDispose, createReviewTrustWebView, second);

			return third(externalAction);
		}

		/// <summary>
		/// Returns a factory rather than a view so it can serve as the last step of the chain.
		/// Dictionary.Add throws if two data view inputs share a name. The view is attached to its
		/// parent before its grids become children and before its initialization script is sent.
		/// </summary>
		public static Func<ExternalAction, InvokeExternalActionWebView> InvokeExternalAction(Action<IWebView> addToParent, Action<IWebView> removeFromParentAndDispose, string consentId, string invocationType, bool ignoreConsent)
		{
			return action =>
			{
				var gridViews = new Dictionary<string, (ReaderPreviewGridView consentView, ReaderPreviewGridView showAllView)>();
				foreach (var dataViewInput in action.Inputs.OfType<DataViewInput>())
				{
					var consentView = ReaderPreviewGridView.CreateInitiallyEmpty(dataViewInput, 100, false, false);
					var showAllView = ReaderPreviewGridView.CreateInitiallyEmpty(dataViewInput, 100, false, false);
					gridViews.Add(dataViewInput.Name, (consentView, showAllView));
				}

				InvokeExternalActionWebView webView = new InvokeExternalActionWebView(action, removeFromParentAndDispose, gridViews, invocationType, consentId, ignoreConsent);
				addToParent(webView);
				foreach ((ReaderPreviewGridView consentView, ReaderPreviewGridView showAllView) in gridViews.Values)
				{
					webView.AddChild(consentView);
					webView.AddChild(showAllView);
				}
				webView.Update(webView.GetInitializationScripts());
				return webView;
			};
		}

		/// <summary>
		/// If verification fails, the warning is logged and a data leak dialog is shown in place of
		/// the next step. Closing that dialog only removes it; the action is not invoked.
		/// </summary>
		public static Func<ExternalAction, IWebView> VerifyActionCanBeExecuted(Action<IWebView> addToParent, Action<IWebView> removeFromParentAndDispose, Func<ActionVerificationResult, ReviewTrustWebView> createDataLeakWebView, Func<ExternalAction, IWebView> nextStep)
		{
			return action =>
			{
				ActionVerificationResult verificationResult = action.Verify();
				if (verificationResult.CanBeExecuted())
				{
					return nextStep(action);
				}
				log.Warn(verificationResult.GetLogMessage());
				var dataLeakWebview = createDataLeakWebView(verificationResult);
				addToParent(dataLeakWebview);
				dataLeakWebview.Init();
				dataLeakWebview.OnClose += (sender, args) =>
				{
					removeFromParentAndDispose(dataLeakWebview);
				};
				return dataLeakWebview;
			};
		}

		/// <summary>
		/// An untrusted action first shows a review dialog. When the dialog closes it is removed,
		/// and the next step runs only if the action has become trusted meanwhile. Its return value
		/// is dropped, since the invoke view has already added itself to the parent.
		/// </summary>
		public static Func<ExternalAction, IWebView> VerifyActionIsTrusted(Action<IWebView> addToParent, Action<IWebView> removeFromParentAndDispose, Func<ExternalAction, ReviewTrustWebView> createReviewTrustWebView, Func<ExternalAction, IWebView> nextStep)
		{
			return action =>
			{
				if (action.IsTrusted())
				{
					return nextStep(action);
				}
				var reviewTrustWebView = createReviewTrustWebView(action);
				addToParent(reviewTrustWebView);
				reviewTrustWebView.Init();
				reviewTrustWebView.OnClose += (sender, args) =>
				{
					removeFromParentAndDispose(reviewTrustWebView);
					if (!action.IsTrusted())
						return;
					nextStep(action);
				};
				return reviewTrustWebView;
			};
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, ExternalAction snapshotNode)
		{
			// Adds nothing when GetInitializeScript returns an empty string for unsigned actions.
			scriptBuilder.Append(GetInitializeScript(Id, snapshotNode, consentId, ignoreConsent));
		}

		/// <summary>
		/// Handles modify calls from the client script by method name; grid calls carry JSON args
		/// with "name" and "width", and the show-all calls also carry "height".
		/// </summary>
		protected override void InvokeModifyImpl(string method, string args)
		{
			if ("Cancel".EqualsOrdinal(method))
            {
                this.removeFromParentAndDispose(this);
            }
            else if ("InitializeConsentGridView".Equals(method, StringComparison.Ordinal))
			{
				var argsBundle = JsonBundle.Deserialize(args);
				var width = argsBundle.GetInt("width", 0);
				var inputName = argsBundle.GetString("name");

				// Nothing is drawn until ComputeArgument has cached a tabular argument for this
				// input, so the client must compute before initializing a grid.
				var gridView = gridViews[inputName].consentView;
				var argument = GetComputedActionTabularArgument(inputName);
				if (argument is null)
					return;

				// rowCount is the full row count of the argument, while the reader below yields at
				// most RowsToShow rows.
				int rowCount = argument.CxxViewResult.RowCount;
				using (DataRowReader cxxViewReader = CxxViewReader.CreateNonOwningReader(argument.CxxViewResult, null))
				using (FirstNRowsReader firstNRowsImpl = new FirstNRowsReader(cxxViewReader, RowsToShow, false))
				{
					ReaderPreviewTableCellMap values = new ReaderPreviewTableCellMap(firstNRowsImpl, PreviewType.Values, null, true);
					gridView.UpdateData(values);

					// rowCount - displayRowCount goes to the script as the count of rows not
					// shown: 25 rows with a grid RowCount of 11 gives 25 - 10 = 15.
					int displayRowCount = gridView.RowCount - 1;

					SetTableSize(gridView, width);
					var gridViewContent = gridView.GetContent();
					var gridViewInitScript = gridView.GetInitializationScripts();
					// Placeholders {5} and {6} take the view id and input name; the grid's own
					// initialization script runs after initConsentGridView.
					var script = "Elteno.Actions.InvokeExternalAction.initConsentGridView('{0}', '{1}', {2}, {3}, '{5}', '{6}'); {4}".FormatInvariant(argument.ViewName, gridView.Id, JsonSerializer.Serialize(gridViewContent), rowCount - displayRowCount, gridViewInitScript, Id, inputName);
					this.Update(script);
				}
			}
			else if ("ResizeConsentGridView".Equals(method, StringComparison.Ordinal))
			{
				var argsBundle = JsonBundle.Deserialize(args);
				var width = argsBundle.GetInt("width", 0);
				var inputName = argsBundle.GetString("name");

				if (!gridViews.ContainsKey(inputName))
					return;
				var gridView = gridViews[inputName].consentView;
				if (GetComputedActionTabularArgument(inputName) is null)
					return;

				SetTableSize(gridView, width);
				gridView.Update();
			}
			else if ("InitializeShowAllGridView".Equals(method, StringComparison.Ordinal))
			{
				var argsBundle = JsonBundle.Deserialize(args);
				var width = argsBundle.GetInt("width", 0);
				var height = argsBundle.GetInt("height", 0);
				var inputName = argsBundle.GetString("name");

				if (!gridViews.ContainsKey(inputName))
					return;
				var gridView = gridViews[inputName].showAllView;
				var argument = GetComputedActionTabularArgument(inputName);
				if (argument is null)
					return;

				// Unlike the consent grid, the show-all grid is built from every row of the
				// computed argument.
				TableCellMapStyling styling = new TableCellMapStyling();
				var values = CxxViewResultTableCellMap.CreateValues(argument.CxxViewResult, styling, true);

				gridView.UpdateData(values, null);
				SetTableSize(gridView, width, height);
				var gridViewContent = gridView.GetContent();
				var gridViewInitScript = gridView.GetInitializationScripts();
				// The height and width passed here are the ones just chosen by SetTableSize.
				var script = "Elteno.Actions.InvokeExternalAction.initShowAllGridView('{0}', {1}, '{2}', '{3}', {5}, {6}); {4}".FormatInvariant(gridView.Id, JsonSerializer.Serialize(gridViewContent), Id, inputName, gridViewInitScript, gridView.Size.Height, gridView.Size.Width);
				this.Update(script);
			}
			else if ("ResizeShowAllGridView".Equals(method, StringComparison.Ordinal))
			{
				var argsBundle = JsonBundle.Deserialize(args);
				var width = argsBundle.GetInt("width", 0);
				var height = argsBundle.GetInt("height", 0);
				var inputName = argsBundle.GetString("name");

				var gridView = gridViews[inputName].showAllView;
				if (GetComputedActionTabularArgument(inputName) is null)
					return;

				SetTableSize(gridView, width, height);
				gridView.Update();
			}
			else if ("exportCertificate".EqualsOrdinal(method))
			{
				// The raw args string is handed directly to the certificate export.
				CertificateExportTool.ExportExternalActionCertificate(this.GetService<Document>(), args);
			}
			else
			{
				base.InvokeModifyImpl(method, args);
			}
		}

		/// <summary>
		/// Returns null when nothing is cached for the name or the cached argument is not tabular.
		/// </summary>
		private ActionTabularArgument GetComputedActionTabularArgument(string inputName)
		{
			lock (this.computedArguments)
			{
				if (this.computedArguments.TryGetValue(inputName, out ActionArgument argument))
				{
					return argument as ActionTabularArgument;
				}
				return null;
			}
		}

		/// <summary>
		/// Width is the smaller of the available width and 200 px per column plus 13 px padding.
		/// Height is the smaller of all rows and the available height rounded down to whole rows.
		/// Example: 3 columns at 500 px gives min(500, 613) = 500, and columns of max(487 / 3, 100)
		/// = 162 px.
		/// </summary>
		private static void SetTableSize(ReaderPreviewGridView gridView, int availableWidth, int availableHeight = 216)
		{
			int totalRows = gridView.RowCount + 1; // + 1 to account for the header row

			int columns = gridView.ColumnCount;

			var pxPerColumn = 200;
			var padding = 13;

			var gridWidth = Math.Min(availableWidth, (columns * pxPerColumn) + padding);
			// Default 216 px fits exactly 12 rows of 18; a RowCount of 11 plus the header gives 12
			// × 18 = 216.
			int prefferedHeight = Math.Min(totalRows * RowHeight, availableHeight - availableHeight % RowHeight);
			gridView.Size = new Size(gridWidth, prefferedHeight);

			// Every column gets the same width, at least 100 px, even when that exceeds the grid
			// width.
			int[] columnWidths = Enumerable.Repeat(Math.Max((gridWidth - padding) / columns, 100), columns).ToArray();

			gridView.SetColumnWidths(columnWidths);
		}

		/// <summary>
		/// The origin is the active visualization type name, a space, then the invocation type.
		/// Service name and path are filled only for MeshActionEndPoint and stay empty otherwise.
		/// The log call is posted to the application thread and does not wait.
		/// </summary>
		private void LogAction(ExternalAction snapshotNode, bool success)
		{
			var application = snapshotNode.GetService<Document>();
			var viztype = application?.ActiveVisualization?.TypeId.Name;
			string externalActionServiceName = string.Empty;
			string servicePath = string.Empty;
			if (snapshotNode.EndPoint is MeshActionEndPoint endPoint)
			{
				externalActionServiceName = endPoint.Title;
				servicePath = endPoint.BaseUrl + endPoint.BasePath + endPoint.Path + "-" + endPoint.Method;
			}
			var invocationOrigin = viztype + " " + this.invocationType;
			ApplicationThread.InvokeAsynchronously(new ApplicationInvocation(() =>
			{
				AnalysisApplication.LogAction(AnalysisAction.RunExternalAction, success, externalActionServiceName, servicePath, invocationOrigin);
			}));
		}

		protected override IReadResult InvokeReadImpl(string method, string args, ExternalAction snapshotNode, ReadContext readContext)
		{
			if ("GetArguments".EqualsOrdinal(method))
			{
				// Computes arguments for all inputs from the prompted values without adding them
				// to the cache.
				return GetArgumentsBundle(snapshotNode, PromptedValues.FromJson(args)).AsReadResult();
			}

			if ("ComputeArgument".EqualsOrdinal(method))
			{
				// Caches the result under its input name, replacing an earlier value for that
				// name, so PerformInvoke and the grid calls reuse it.
				var argument = ComputeArgument(snapshotNode, PromptedValue.FromJson(args), this.dataViewRowLimit);
				
				lock (this.computedArguments)
				{
					this.computedArguments[argument.Name] = argument;
				}

				return argument.ToUiDto().AsReadResult();
			}

			if ("PerformInvoke".EqualsOrdinal(method))
			{
				// Set before arguments are gathered, so IsInvoking is already true while they are
				// computed and the endpoint runs.
				this.isInvoking = true;
				var userInput = ActionUserInputs.FromBundle(PromptedValues.FromJson(args));
				List<ActionArgument> actionArguments = new List<ActionArgument>();
				lock (this.computedArguments)
				{
					// Omitted inputs are skipped. Cached arguments win; other inputs are computed
					// here from the prompted values. The lock is held through those computations.
					foreach (ExternalActionInput actionInput in snapshotNode.Inputs)
					{
						if (!actionInput.OmitInput())
						{
							if (this.computedArguments.TryGetValue(actionInput.Name, out ActionArgument computedArg))
							{
								actionArguments.Add(computedArg);
							}
							else
							{
								actionArguments.Add(actionInput.GetArgument(userInput, true, this.dataViewRowLimit));
							}
						}
					}
				}
				var notificationService = snapshotNode.Context.GetService<NotificationService>();
				ActionArguments ar = new ActionArguments(actionArguments);
				// A failing endpoint does not propagate: it is logged, recorded as a failed action
				// and shown as an error notification with the exception message.
				try
				{
					snapshotNode.EndPoint.Invoke(ar, snapshotNode);
					log.InfoFormat("Successfully invoked external action {0}.", snapshotNode.Name);
					LogAction(snapshotNode, true);
					notificationService?.AddInformationNotification(snapshotNode.Name, WebControlResources.InvokeExternalActionWebView_Success_Message, WebControlResources.InvokeExternalAction_Success_Description);

				}
				catch (Exception e)
				{
					log.ErrorFormat("Error when invoking external action {0}.".FormatInvariant(snapshotNode.Name), e);
					LogAction(snapshotNode, false);
					notificationService?.AddErrorNotification(snapshotNode.Name, WebControlResources.InvokeExternalActionWebView_Fail_Message, e.Message);
				}

				// Runs on success and failure alike, so the view always closes after an invoke
				// attempt.
				this.removeFromParentAndDispose(this);

				return new NullJsonReadResult();
			}

			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		public static GetArgumentsResult GetArgumentsBundle(ExternalAction action, PromptedValues userInputBundle)
		{
			// Returns UI DTOs for all inputs; nothing here is cached.
			var userInput = ActionUserInputs.FromBundle(userInputBundle);

			Elteno.Dxp.Application.Actions.Dto.Argument[] arguments = action.Inputs.GetArguments(userInput)
				.Select(a => a.ToUiDto()).ToArray();

			return new GetArgumentsResult(arguments);
		}

		public static ActionArgument ComputeArgument(ExternalAction action, PromptedValue args, int rowCountLimit)
		{
			// The single prompted value is wrapped as a one-element bundle so the same input
			// parsing is reused.
			var userInput = ActionUserInputs.FromBundle(new PromptedValues(new[] { args }));
			ExternalActionInput itemArg = action.Inputs[args.Name];
			// The null-conditional passes a null input through as a null argument.
			var argument = itemArg?.GetArgument(userInput, true, rowCountLimit);
			return argument;
		}

		public static string GetInitializeScript(Guid webViewId, ExternalAction action, string consentId, bool ignoreConsent)
		{
			// Unsigned actions give a null bundle, and so an empty script.
			var settingsBundle = GetSettingsBundle(action, consentId, ignoreConsent);
			if (settingsBundle == null)
			{
				return string.Empty;
			}

			return $"Elteno.Actions.InvokeExternalAction.initialize('{webViewId}', {settingsBundle.ToJson()});";
		}

		/// <summary>
		/// Returns null for unsigned actions. Card data and endpoint come from the signed content,
		/// while name, description, icon and inputs come from the action itself. Only inputs that
		/// require user input are sent as promptedInputs.
		/// </summary>
		public static JsonBundle GetSettingsBundle(ExternalAction action, string consentId, bool ignoreConsent)
		{
			var service = action.RequireService<SignatureTrustService>();
			var signedAction = action.ManagedSignedExternalAction.SignedExternalAction;
			if (signedAction is null)
				return null;
			var unsignedAction = signedAction.SignedExternalActionArchive.SignedExternalActionContent;

			var signatureBundle = ModDefinition.CreateSignatureBundle(signedAction.SignatureInfo, service);
			IEnumerable<JsonBundle> gridSettings = InformationFlowDiff.Create(unsignedAction.ExternalActionColumnOrigin).CreateGridSettings().Select(c => c.ToBundle());

			var cardData = new JsonBundle()
				.Add("name", action.Name)
				.Add("description", action.Description)
				.Add("icon", action.Icon.Svg)
				.Add("action", unsignedAction.ExternalActionEndPoint.GetCardBundle())
				.Add("signature", signatureBundle)
				.Add("dataFlow", gridSettings.ToArray());

			var settingsBundle = new JsonBundle
			{
				[@"ignoreConsent"] = ignoreConsent,
				["consentId"] = consentId,
				["promptedInputs"] = action.Inputs
					.Where(i => i.RequiresUserInput)
					.Select(i => i.GetPromptedInputBundle())
					.ToArray(),
				["cardData"] = cardData,
				["endPoint"] = unsignedAction.ExternalActionEndPoint.ToBundle(action)
			};

			return settingsBundle;
		}

		/// <summary>
		/// Left empty, so document updates trigger no refresh of this view.
		/// </summary>
		protected override void OnUpdateRequired(bool isStreaming)
		{
		}

		protected override void Dispose(bool disposing)
		{
			// After the base view is disposed, disposable cached arguments are disposed too. The
			// snapshot is taken under the lock, and their Dispose calls run outside it.
			base.Dispose(disposing);
			if(disposing)
			{
				IDisposable[] disposables;
				lock(this.computedArguments)
				{
					disposables = this.computedArguments.Values.OfType<IDisposable>().ToArray();
				}
				foreach(IDisposable disposable in disposables)
				{
					disposable.Dispose();
				}
			}
		}
	}
}
