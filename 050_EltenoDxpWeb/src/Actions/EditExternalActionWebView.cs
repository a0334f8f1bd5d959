/*
 * Drives a server-side editor for one existing external action. The client calls in by method name
 * to modify or read the model, and the view answers with JavaScript update scripts and JSON
 * bundles. Edits are gathered in an aggregated transaction that is opened or adopted at
 * construction. That transaction is committed after signing on Done, or disposed on Cancel or when
 * the view is disposed while still open. Change triggers registered in the constructor decide
 * whether the client is re-initialized, fully updated or only has its previews refreshed. For each
 * data view input the view keeps child axis tray web views, and a lock-guarded map from node ids
 * to their view ids, which input state reads use to point the client at those children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using log4net;
using Elteno.Dxp.Application.Actions;
using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using static Elteno.Dxp.Web.DataLeakWebView;
using Elteno.Dxp.Web.Forms.Application.Actions.Dto;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Web.Actions
{
	/// <summary>
	/// Server-side web view for editing/external action instances.
	/// </summary>
	internal class EditExternalActionWebView : NestingWebView<ExternalAction>
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(EditExternalActionWebView));
		/// <summary>
		/// Called after Cancel or Done has closed the client view, so the owner can drop this view;
		/// supplied through Create.
		/// </summary>
		private readonly Action<EditExternalActionWebView> removeFromParent;
		private readonly IExternalActionClientSpecifics clientSpecifics;
		/// <summary>
		/// Open from construction until Cancel or Done, then set to null, which tells Dispose there
		/// is nothing left to release.
		/// </summary>
		private AggregatedTransactionHandle aggregatedTransactionHandle;

		/// <summary>
		/// The script that is called to update the client-side rendering of this
		/// web view after a call to <see cref="WebView{TModel}.ScheduleUpdate"/>.
		/// </summary>
		public const string UpdateScript = "Elteno.Actions.EditExternalAction.update();";

		/// <summary>
		/// The script that is called to update the client-side rendering of this
		/// web view after a call to EditExternalActionWebView.UpdatePreview
		/// </summary>
		public const string UpdatePreviewsScript = "Elteno.Actions.EditExternalAction.updatePreviews();";

		/// <summary>
		/// The script that is called when this web view should be closed.
		/// </summary>
		public const string CloseScript = "Elteno.Actions.EditExternalAction.close();";

		#region Construction

		/// <summary>
		/// Private, so instances come from Create, which locates the model and registers the view
		/// with its parent before sending initialization scripts.
		/// </summary>
		private EditExternalActionWebView(
			ExternalAction model,
			Action<EditExternalActionWebView> removeFromParent,
			IExternalActionClientSpecifics clientSpecifics,
			AggregatedTransactionHandle currentTransaction)
			: base(model)
		{
			this.removeFromParent = removeFromParent;
			this.clientSpecifics = clientSpecifics;

			// When the set of inputs changes, the axis tray children are rebuilt first so later
			// input state reads find map entries for new columns; then the client is
			// re-initialized with the live model.
			var triggerA = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(model.Inputs, ExternalActionInputCollection.PropertyNames.Items));
			AddEventHandler(() =>
			{
				UpdatePreviewImpl();
				Update(GetInitializeScript(model));
			}, triggerA);

			// Name and icon type changes only need the regular update script, which ScheduleUpdate
			// reaches through OnUpdateRequired.
			var triggerB = Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(model, ExternalAction.PropertyNames.Name),
				Trigger.CreatePropertyTrigger(model.Icon, ExternalAction.ActionIcon.PropertyNames.IconType));
			AddEventHandler((ExternalEventHandler)ScheduleUpdate, triggerB);

			// The handler does nothing, so a description edit sends no script from here.
			AddEventHandler(() => { }, Trigger.CreatePropertyTrigger(model, ExternalAction.PropertyNames.Description));

			// Changes anywhere below the model to a data view input's implementation, a value
			// input's source or an expression source's implementation only refresh the previews.
			var triggers = Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(model, typeof(DataViewInput), DataViewInput.PropertyNames.Impl),
				Trigger.CreateSubTreeTrigger(model, typeof(ValueInput), ValueInput.PropertyNames.Source),
				Trigger.CreateSubTreeTrigger(model, typeof(ExpressionValueSource), ExpressionValueSource.PropertyNames.Impl));
			AddEventHandler(() => Update(UpdatePreviewsScript), triggers);

			// Builds the initial axis tray children so nodeToAxisTrayWebView is set before the
			// first GetInputState read.
			UpdatePreviewImpl();

			// Adopts a transaction passed in by the caller instead of starting one; either way
			// this view commits or disposes it.
			aggregatedTransactionHandle = currentTransaction ?? Model.Transactions.BeginAggregatedTransaction();
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Update the client-side rendering of this web view.
		/// </summary>
		/// <param name="isStreaming">
		/// A boolean value telling whether this update is initiated in a streaming request
		/// or not.
		/// </param>
		/// <seealso cref="WebView{TModel}.ScheduleUpdate"/> and
		/// <see cref="UpdateScript"/>.
		protected override void OnUpdateRequired(bool isStreaming)
		{
			Update(UpdateScript);
		}

		/// <summary>
		/// Gets the JavaScript needed to initialize a new instance on the client.
		/// </summary>
		/// <param name="scriptBuilder"></param>
		/// <param name="snapshotNode">The model as it was at the time when this method was called.
		/// Read only.</param>
		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, ExternalAction snapshotNode)
		{
			scriptBuilder.Append(GetInitializeScript(snapshotNode));
		}

		public string GetInitializeScript(ExternalAction action)
		{
			// Printf fills in the view id and the settings JSON; the inputs trigger calls this
			// with the live model, while the initialization path passes a snapshot.
			return "Elteno.Actions.EditExternalAction.initialize('{0}', {1}); ".Printf(Id, GetSettingsBundle(action).ToJson());
		}

		#endregion

		#region Modification

		/// <summary>
		/// This is the low-level method for handling modifications coming from the client.
		/// </summary>
		/// <param name="method">The method to invoke.</param>
		/// <param name="args">Method arguments.</param>
		protected override void InvokeModifyImpl(string method, string args)
		{
			// Each branch matches the method name ordinally; names no branch handles go to the
			// base class.
			if (method.EqualsOrdinal("SetInstanceName"))
			{
				SetInstanceName(JsonBundle.Deserialize(args));
			}
			else if (method.EqualsOrdinal("SetDescription"))
			{
				// The description arrives as the raw argument string, not as JSON.
				Model.Description = args;
			}
			else if (method.EqualsOrdinal("SetInstanceIcon"))
			{
				SetInstanceIcon(JsonBundle.Deserialize(args));
			}
			else if (method.EqualsOrdinal("SetInputType"))
			{
				SetInputType(JsonBundle.Deserialize(args));
			}
			else if (method.EqualsOrdinal("SetExpression"))
			{
				// Unknown input names are ignored; a true forceUpdate flag requests a full client
				// update on top of whatever triggers the expression change fires.
				var bundle = JsonBundle.Deserialize(args);
				var inputName = bundle.GetString("inputName");
				var input = Model.Inputs[inputName];
				if (input != null)
				{
					input.SetExpression(bundle);
					if (bundle.GetBool("forceUpdate"))
						ScheduleUpdate();
				}
			}
			else if (method.EqualsOrdinal("RemoveInput"))
			{
				var bundle = JsonBundle.Deserialize(args);
				var inputName = bundle.GetString("inputName");
				var input = Model.Inputs[inputName];
				if (input != null)
				{
					// Removal reuses the SetExpression path with an empty expression.
					bundle.Add("expression", string.Empty);
					input.SetExpression(bundle);
				}
			}
			else if (method.EqualsOrdinal("EditCustomExpression"))
			{
				EditCustomExpression(JsonBundle.Deserialize(args));
			}
			else if (method.EqualsOrdinal("SelectProperty"))
			{
				SelectDocumentProperty(JsonBundle.Deserialize(args));
			}
			else if (method.EqualsOrdinal("Cancel"))
			{
				// Cancel disposes the transaction without Commit, then closes the client and
				// detaches the view; nulling the handle keeps Dispose from releasing it again.
				aggregatedTransactionHandle.Dispose();
				aggregatedTransactionHandle = null;
				Update(CloseScript);
				removeFromParent(this);
			}
			else if (method.EqualsOrdinal("Done"))
			{
				// The model is signed while the aggregated transaction is still open, before
				// Commit.
				Model.Sign(this.RequireService<SignatureTrustService>());
				aggregatedTransactionHandle.Commit();
				aggregatedTransactionHandle.Dispose();
				aggregatedTransactionHandle = null;
				Update(CloseScript);
				removeFromParent(this);
			}
			else if (method.EqualsOrdinal("SetEndPoint"))
			{
				SetEndpoint(JsonBundle.Deserialize(args));
			}
			else if (method.EqualsOrdinal("SetPromptLabel"))
			{
				// Prompt label and description apply only to value inputs; other or unknown inputs
				// are skipped by the null-conditional call.
				var promptLabelModel = SetPromptLabel.FromJson(args);
				var input = Model.Inputs[promptLabelModel.Name] as ValueInput;
				input?.SetPromptLabel(promptLabelModel.Label);
			}
			else if (method.EqualsOrdinal("SetPromptDescription"))
			{
				var promptDescriptionModel = SetPromptDescription.FromJson(args);
				var input = Model.Inputs[promptDescriptionModel.Name] as ValueInput;
				input?.SetPromptDescription(promptDescriptionModel.Description);
			}
			else if (method.EqualsOrdinal("SetPromptBooleanDefaultValue"))
			{
				var valueModel = BooleanDefaultValue.FromJson(args);
				var name = valueModel.Name;
				var isChecked = valueModel.IsChecked;
				// When the named input exists, the call ends here even if it is not a value input;
				// only an unknown name falls through to the base class.
				var input = Model.Inputs[name];
				if (input != null)
				{
					var valueInput = input as ValueInput;
					valueInput?.SetPromptBooleanDefaultValue(isChecked);
					return;
				}
				base.InvokeModifyImpl(method, args);
			}
			else
			{
				base.InvokeModifyImpl(method, args);
			}
		}

		#endregion

		#region Reading

		/// <summary>
		/// Implementation for <see cref="WebView{TModel}.InvokeRead"/>.
		/// </summary>
		protected override IReadResult InvokeReadImpl(
			string method, string args,
			ExternalAction snapshotNode,
			ReadContext readContext)
		{
			// Reads work on the snapshot passed in rather than on Model; an unknown input name
			// yields a null result.
			if (method.EqualsOrdinal("GetInputState"))
			{
				var inputName = args;
				var input = snapshotNode.Inputs[inputName];
				if (input == null)
				{
					return null;
				}
				var inputState = input.GetInputState();
				// Data view inputs also carry column and row axis tray settings, built from the
				// axis tray map.
				if (input is DataViewInput dataViewInput)
				{
					AddInputSpecificInputState(dataViewInput, inputState);
				}

				return inputState.ToBundle().AsReadResult();
			}

			if (method.EqualsOrdinal("GetUiState"))
			{
				return GetUiStateBundle(snapshotNode).AsReadResult();
			}

			if (method.EqualsOrdinal("ValidateValue"))
			{
				var bundle = JsonBundle.Deserialize(args);
				var expressionText = bundle.GetString("value");
				// An empty or missing value clears the expression without any validation.
				if (string.IsNullOrEmpty(expressionText))
				{
					return new JsonBundle { { "expression", string.Empty } }.AsReadResult();
				}
				var inputName = bundle.GetString("inputName");
				// Parsing against the input's data type and then the input's own check must both
				// pass, and the message from whichever fails is returned. If the input is not a
				// value input, nothing returns here and the call reaches the base class after the
				// remaining name checks fail.
				if (snapshotNode.Inputs[inputName] is ValueInput valueInput)
				{
					var type = valueInput.GetDataType();
					if (DataFunctionInputWebView.TryGetValue(expressionText, type, out var value, out var error) &&
					    valueInput.ValidateValue(value, out error))
					{
						var expressionValue = ExpressionUtilities.FormatObjectValue(value);
						return new JsonBundle {{"expression", expressionValue}}.AsReadResult();
					}
					return new JsonBundle { { "error", error } }.AsReadResult();
				}
			}

			if (method.EqualsOrdinal("ValidateCustomExpression"))
			{
				var bundle = JsonBundle.Deserialize(args);
				var inputName = bundle.GetString("inputName");
				// Names are compared ordinally through FirstOrDefault here rather than through the
				// collection indexer.
				var input = snapshotNode.Inputs.FirstOrDefault(i => inputName.EqualsOrdinal(i.Name));
				if (input == null)
				{
					return null;
				}
				var allowedDataTypes = input.GetAllowedDataTypes();
				// The input's allowed data types serve both as the type filter predicate and as
				// the list passed along.
				var result = DataFunctionInputWebView.ValidateCustomExpression(
					bundle,
					snapshotNode.Context.GetService<DataManager>(),
					ParameterType.Value, t => allowedDataTypes.Contains(t),
					allowedDataTypes);
				return result.AsReadResult();
			}

			if (method.EqualsOrdinal("ProvideIntellisense"))
			{
				return DataFunctionInputWebView.ProvideIntellisense(
					snapshotNode.Context.GetService<DataManager>(),
					JsonBundle.Deserialize(args)).AsReadResult();
			}

			if (method.EqualsOrdinal("GetInformationFlowDiffToSign"))
			{
				var jsonBundle = new JsonBundle
				{
					{ "name", snapshotNode.Name },
					{ "description", snapshotNode.Description },
					{ "tciApp", snapshotNode.EndPoint.ToBundle(snapshotNode) }
				};
				// The information flow check supplies both the diff and whether the action can be
				// signed.
				var result = snapshotNode.VerifyInformationFlow();

				var diff = result.InformationFlowDiff;
				if (diff != null)
				{
					var grids = diff.CreateGridSettings()
						.Select(grid => grid.ToBundle());
					// Grids are sent as null when the action has no inputs, even if the diff
					// produced some; with no diff at all, grids and isNew are left out.
					jsonBundle.Add("grids", snapshotNode.HasInputs() ? grids.ToArray() : null);
					jsonBundle.Add("isNew", diff.IsNew);
				}

				jsonBundle.Add("canBeSigned", result.CanBeSigned());
				if (result.TryGetError(out var error))
				{
					jsonBundle.Add("error", ErrorSettings.Create(error).ToBundle());
				}

				return jsonBundle.AsReadResult();
			}

			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		private void AddInputSpecificInputState(DataViewInput dvInput, DataFunctionInputStateBundle inputState)
		{
			// The lock keeps the map read by GetAxisTrayBundle consistent with a concurrent
			// rebuild in UpdatePreviewImpl.
			lock (columnToAxisTrayWebViewLock)
			{
				// For example, two columns and a row axis give a columns array of two bundles,
				// each with its name added, plus one rowAxis bundle.
				var dvInputState = new JsonBundle
				{
					{
						"columns",
						dvInput.Columns
							.Select(c => GetAxisTrayBundle(c).Add("name", c.Name)).ToArray()
					},
					{ "rowAxis", GetAxisTrayBundle(dvInput.RowAxis) }
				};
				inputState.SetDataViewState(dvInputState);
			}
		}

		#endregion

		private void SetEndpoint(JsonBundle bundle)
		{
			// If TryCreate fails, endpoint is null, inputs stays null and error keeps TryCreate's
			// message; otherwise error comes from TryCreateActionInputs.
			var endpoint = MeshActionEndPoint.TryCreate(bundle, out var error);
			var inputs = endpoint?.TryCreateActionInputs(out error);
			if (endpoint != null && inputs != null)
			{
				// Existing input configuration is carried over to the new inputs before they are
				// swapped in.
				ExternalActionEndPoint.CopyConfiguration(Model.Inputs.ToArray(), inputs);
				// Replacing the inputs and the endpoint happens in a single transaction; the input
				// change also fires the inputs trigger, which rebuilds the axis trays.
				Model.Transactions.ExecuteTransaction(() =>
				{
					Model.Inputs.Replace(inputs);
					Model.EndPoint = endpoint;
				});
			}
			else
			{
				// On failure the model is left unchanged; the error is logged with the incoming
				// JSON and shown to the user as a notification.
				log.ErrorFormat("Unexpected error '{0}' when updating an existing  external action. " +
				                "JSON from ASR dialog: {1}{2}", error, Environment.NewLine, bundle.ToJson());
				this.GetService<NotificationService>().AddErrorNotification(
					WebControlResources.EditExternalActionWebView_SetEndpoint_Update_external_action_title,
					WebControlResources.EditExternalActionWebView_SetEndpoint_Update_external_action_summary,
					error);
			}
		}

		private void SelectDocumentProperty(JsonBundle args)
		{
			var inputName = args.GetString("inputName");
			var input = Model.Inputs[inputName] as ValueInput;
			var selectedProperty = args.GetString("propertyName");
			// Non-value or unknown inputs are ignored; when the client cannot select properties,
			// an update is still scheduled.
			if (input == null)
			{
				return;
			}

			if (clientSpecifics.SupportsSelectDocumentProperty)
			{
				clientSpecifics.SelectDocumentProperty(input, selectedProperty);
			}

			ScheduleUpdate();
		}

		private void EditCustomExpression(JsonBundle args)
		{
			var inputName = args.GetString("inputName");
			var input = Model.Inputs[inputName] as ValueInput;
			var expressionSource = input?.Source as ExpressionValueSource;
			// Only value inputs whose source is an expression source can be edited here.
			if (expressionSource == null)
			{
				return;
			}

			var dataManager = Model.Context.GetService<DataManager>();
			// Falls back to the first data table when the source has no table reference; with no
			// tables at all nothing happens.
			var dataTable = expressionSource.DataTableReference ?? dataManager.Tables.FirstOrDefault();
			if (dataTable == null)
			{
				return;
			}

			var isLimitedToExternalDataServiceProvider = args.GetBundle("limiting");
			var expression = expressionSource.Expression ?? string.Empty;
			// Clients that edit expressions themselves get the request directly. Otherwise a
			// dialog is opened in the browser with the expression, table, font and table names,
			// and the limiting bundle is passed through unchanged.
			if (clientSpecifics.SupportsEditCustomExpression)
			{
				clientSpecifics.EditCustomExpression(input, dataTable, expression, isLimitedToExternalDataServiceProvider);
				ScheduleUpdate();
			}
			else
			{
				var fontInfo = this.GetService<ExpressionSettings>().ExpressionFont;
				var editCustomExpressionArgs = new JsonBundle
				{
					{"expression", expression},
					{"tableName", dataTable.Name},
					{ "font", fontInfo.ToCssBundle() },
					{ "tables", dataManager.Tables.Select(dt => dt.Name).ToArray() },
					{ "allowEmptyExpression", false}
				};
				Update("Elteno.Application.DataFunctionInputControl.showCustomExpressionDialog('{0}', '{1}', {2}, {3});",
					Id, inputName, editCustomExpressionArgs.ToJson(),
					isLimitedToExternalDataServiceProvider.ToJson());
			}
		}

		private void SetInstanceName(JsonBundle args)
		{
			Model.Name = args.GetString("name");
		}
		
		private void SetInstanceIcon(JsonBundle args)
		{
			// When the icon name does not parse, TryParse leaves icon at the enum's default value,
			// and that value is then assigned.
			Enum.TryParse(args.GetString("icon"), out IconType icon);
			Model.Icon.Type = icon;
		}

		private void SetInputType(JsonBundle args)
		{
			var inputName = args.GetString("inputName");
			// A missing or unknown input type falls back to None.
			var inputType = args.GetEnumValue("inputType", DataFunctionInputType.None);
			Model.Inputs[inputName]?.SetInputType(inputType);
			// An update is scheduled even when no input has the given name.
			ScheduleUpdate();
		}

		#region Create

		/// <summary>
		/// Gets a new instance of this web view class managing a new action
		/// created by the incoming arguments.
		/// </summary>
		/// <param name="externalActions">The collection of external actions in the document.</param>
		/// <param name="argsBundle">Creation arguments.</param>
		/// <param name="addToParent">Method to call to own this view.</param>
		/// <param name="removeFromParent">Method to call to remove this view.</param>
		/// <param name="clientSpecifics">Use this instance to get
		/// client-specific operations.</param>
		/// <param name="currentTransaction"></param>
		/// <returns>An instance of this web view class.</returns>
		public static EditExternalActionWebView Create(
			ExternalActionCollection externalActions,
			JsonBundle argsBundle,
			Action<EditExternalActionWebView> addToParent,
			Action<EditExternalActionWebView> removeFromParent,
			IExternalActionClientSpecifics clientSpecifics,
			AggregatedTransactionHandle currentTransaction = null)
		{
			// Checked up front because the view later calls clientSpecifics without null checks.
			Robustness.ValidateArgumentNotNull(nameof(clientSpecifics), clientSpecifics);

			if (!argsBundle.TryGetGuid("id", out var id))
			{
				return null; // Bad arguments.
			}

			// First throws if no action in the collection has this id.
			var model = externalActions.First(a => a.DocumentNodeId == id);

			var newWebView = new EditExternalActionWebView(model, removeFromParent, clientSpecifics, currentTransaction);
			// The view is handed to its parent before its initialization scripts are sent to the
			// client.
			addToParent(newWebView);

			newWebView.Update(newWebView.GetInitializationScripts());
			return newWebView;
		}
		#endregion
		
		/// <summary>
		/// Works on whichever model is passed, live or snapshot.
		/// </summary>
		public static JsonBundle GetUiStateBundle(ExternalAction model)
		{
			var previewList = new List<JsonBundle>();
			foreach (var ei in model.Inputs)
			{
				var input = new JsonBundle
				{
					{ "inputName", ei.Name },
					{ "value", ei.GetPreviewBundle() }
				};
				previewList.Add(input);
			}

			// True when every input is validly configured or omitted, and also when there are no
			// inputs at all; numOptionalConfigured below is always sent as 0.
			var allRequiredParametersPresent = model.Inputs.All(el => el.HasValidConfiguration() || el.OmitInput());
			return new JsonBundle
			{
				{ "instanceName", model.Name },
				{ "instanceIcon", model.Icon.Type.ToString() },
				{ "previews", previewList.ToArray() },
				{ "allRequiredParametersPresent", allRequiredParametersPresent },
				{ "numOptionalConfigured", 0 }
			};
		}

		/// <summary>
		/// Collects what the client needs at initialization: table names, filterings and markings
		/// from the DataManager, the action instance and the icon palette.
		/// </summary>
		public static JsonBundle GetSettingsBundle(ExternalAction action)
		{
			var dataManager = action.Context.GetService<DataManager>();

			return new JsonBundle
			{
				{ "tables", dataManager.Tables.Select(t => t.Name).ToArray() },
				{ "filterings", dataManager.Filterings.Select(DataFunctionInputWebView.FilteringToBundle).ToArray() },
				{ "markings", dataManager.Markings.Select(DataFunctionInputWebView.MarkingToBundle).ToArray() },
				{ "actionInstance", GetInstanceBundle(action) },
				{ "iconPalette", GetIconPalette() }
			};
		}

		private static JsonBundle[] GetIconPalette()
		{
			// Holds one palette entry per IconType value, in the order Enum.GetValues returns them
			// (sorted by underlying value), each keyed by its name and carrying its SVG.
			var iconTypeArray = Enum.GetValues(typeof(IconType));
			var iconPalette = new JsonBundle[iconTypeArray.Length];
			var index = 0;
			foreach (var iconType in iconTypeArray)
			{
				iconPalette[index++] = new JsonBundle
				{
					{"key", iconType.ToString()},
					{ "svg", ExternalAction.ActionIcon.IconTypeToSvg((IconType)iconType) }
				};
			}
			return iconPalette;
		}

		public static JsonBundle GetInstanceBundle(ExternalAction model)
		{
			return new JsonBundle
			{
				{ "id", model.DocumentNodeId },
				{ "name", model.Name },
				{ "icon", model.Icon.Type.ToString() },
				{ "displayName", "FakeName" },
				{ "description", model.Description},
				{
					//Exclude the system inputs from the list of inputs.
					"inputs", model.Inputs.Where(i => !i.Name.StartsWith("X-"))
						.Select(i => i.GetInputParameterBundle()).ToArray()
				},
				{ "endPoint", model.EndPoint.ToBundle(model) }
			};
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			// Releases a transaction still open because neither Cancel nor Done ran; base disposal
			// runs first.
			if (disposing && aggregatedTransactionHandle != null)
			{
				aggregatedTransactionHandle.Dispose();
				aggregatedTransactionHandle = null;
			}
		}

		/// <summary>
		/// Guards reads and swaps of nodeToAxisTrayWebView between UpdatePreviewImpl and input
		/// state reads.
		/// </summary>
		private readonly object columnToAxisTrayWebViewLock = new object();
		/// <summary>
		/// Maps each column or row axis node id to the id of its axis tray child view; replaced as
		/// a whole on each rebuild, never edited in place.
		/// </summary>
		private ReadOnlyDictionary<Guid, Guid> nodeToAxisTrayWebView;

		private void UpdatePreviewImpl()
		{
			var webViewList = new List<IWebView>();
			// Descendants are captured before new children are added, so the removal below only
			// sees views from earlier rebuilds.
			ForEachDescendant(webViewList.Add);

			var axisTrayIdDictionary = new Dictionary<Guid, Guid>();
			// For example, one data view input with two columns yields three views: one per column
			// plus one for the row axis. Dictionary.Add throws if two nodes share a node id.
			foreach (var inputColumn in Model.Inputs.OfType<DataViewInput>()
				         .SelectMany(i => i.Columns.Cast<DocumentNode>().Append(i.RowAxis)).Select(c =>
				         {
					         var w = new AxisTrayWebView(c);
					         return w;
				         }))
			{
				axisTrayIdDictionary.Add(inputColumn.Model.DocumentNodeId, inputColumn.Id);
				AddChild(inputColumn);
				// Each child gets a locked dialog container box, this view's image URL generator
				// factory, its event handlers and author mode.
				inputColumn.LiveContainerBox =
					new Box(ContainmentModel.Dialog, (Box)null, (StyleSheet)null);
				inputColumn.LockContainerBox();
				inputColumn.ImageUrlGeneratorFactory = this.ImageUrlGeneratorFactory;
				inputColumn.AttachEventHandlers();
				inputColumn.IsInAuthorMode = true;
			}

			lock (columnToAxisTrayWebViewLock)
			{
				// On the first call the map is null, so nothing is removed; later calls remove and
				// dispose only the children recorded in the previous map.
				var oldAxisTrayWebViewIds = nodeToAxisTrayWebView?.Values?.ToHashSet();
				foreach (var webView in webViewList.OfType<AxisTrayWebView>().Where(w =>
					         oldAxisTrayWebViewIds?.Contains(w.Id) == true))
				{
					RemoveChild(webView);
					webView.Dispose();
				}
				nodeToAxisTrayWebView = new ReadOnlyDictionary<Guid, Guid>(axisTrayIdDictionary);
			}
		}

		private JsonBundle GetAxisTrayBundle(DocumentNode node)
		{
			// The indexer throws if the node has no entry in the current map, so only nodes
			// present at the last rebuild can be asked for.
			var webViewId = nodeToAxisTrayWebView[node.DocumentNodeId];
			var adapter = AxisTrayWebView.CreateExpressionAdapter(node);
			var settings = AxisTrayWebView.CreateSettings(new Box(ContainmentModel.Dialog, null), out _, adapter, true);
			var result = new JsonBundle
			{
				{ "webViewId", webViewId },
				{ "axisTraySettings", settings },
				{ "required", node is DataViewInputColumn { Required: true } }
			};
			return result;
		}
	}
}
