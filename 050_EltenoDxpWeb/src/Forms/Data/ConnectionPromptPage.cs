/*
 * Serves one prompt of a ConnectionPromptModel to a client as JSON settings, with subclasses
 * providing hierarchical or flat item handling. CreatePromptPage picks the subclass from the
 * prompt type, and every member reads the same model, prompt index and definition.
 * LoadDataForPrompt fetches values through the model, hands them to the subclass's
 * InitializeWithDataForPrompt and sets showData. CreateSettings depends on showData, so its output
 * differs depending on whether a load has succeeded. Selected values are set through the model
 * with TrySetValues.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.Modeling.Prompting;
using Elteno.Dxp.Json;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.Hierarchy;
using Elteno.Dxp.Data.Access.Modeling.Olap;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data
{
	/// <summary>
	/// Base class for different prompt types.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class ConnectionPromptPage
	{
		private readonly PromptDefinition promptDefinition;
		private readonly int promptIndex;
		private readonly ConnectionPromptModel promptModel;
		private readonly CancellationToken cancellationToken;

		/// <summary>
		/// Becomes true only after LoadDataForPrompt receives at least one child value. Once true,
		/// CreateSettings leaves out the current values unless the prompt is a range.
		/// </summary>
		private bool showData;

		public abstract int TotalItemCount { get; }

		public abstract JsonBundle GetVisibleItems(JsonBundle argsBundle, bool initial = false);

		public abstract string SelectValues(JsonBundle argsBundle);

		public abstract string ToggleExpand(JsonBundle bundle);

		protected abstract void InitializeWithDataForPrompt(ValuesNode adapterResult);

		protected ConnectionPromptPage(ConnectionPromptModel promptModel, int promptIndex, CancellationToken cancellationToken)
		{
			this.promptModel = promptModel;
			this.promptIndex = promptIndex;
			this.cancellationToken = cancellationToken;

			// promptIndex must address an entry of PromptDefinitions, and every member reuses this
			// one definition.
			promptDefinition = promptModel.PromptDefinitions[promptIndex];
		}

		protected bool IsSelect => promptDefinition.SelectedPromptType == PromptType.Single
		                           || promptDefinition.SelectedPromptType == PromptType.Multiple
		                           || promptDefinition.SelectedPromptType == PromptType.Hierarchical;

		protected bool IsRange => promptDefinition.SelectedPromptType == PromptType.Range;

		protected ConnectionPromptModel PromptModel => promptModel;

		protected CancellationToken CancellationToken => cancellationToken;

		protected int PromptIndex => promptIndex;

		protected PromptDefinition PromptDefinition => promptDefinition;

		/// <summary>
		/// The smaller of the two limits, with int.MaxValue meaning no limit. For example, a
		/// definition limit of 50 and a model limit of 20 give 20; if both are null the result is
		/// int.MaxValue.
		/// </summary>
		protected int MaxSelectionCount =>
			Math.Min(promptDefinition.MaxSelectionCount ?? int.MaxValue,
				promptModel.MaximumMarkingInQuerySize ?? int.MaxValue);

		public static ConnectionPromptPage CreatePromptPage(ConnectionPromptModel promptModel, int promptIndex,
			CancellationToken cancellationToken)
		{
			// Only Hierarchical gets HierarchicalPage; every other type, Range included, gets
			// NonHierarchicalPage.
			return promptModel.PromptDefinitions[promptIndex].SelectedPromptType == PromptType.Hierarchical ?
				(ConnectionPromptPage)new HierarchicalPage(promptModel, promptIndex, cancellationToken) :
				new NonHierarchicalPage(promptModel, promptIndex, cancellationToken);
		}

		public JsonBundle CreateSettings()
		{
			var settings = new JsonBundle();
			settings["name"] = promptDefinition.DisplayName;
			settings["description"] = promptDefinition.Description;
			settings["type"] = promptDefinition.SelectedPromptType.ToString();

			var allowSelectLoading = promptDefinition.CanLoadData;
			// Range prompts also require external value parsing. For example, CanLoadData true
			// with ExternalValueParsing false yields canLoadData false.
			if (IsRange)
			{
				allowSelectLoading = allowSelectLoading && promptDefinition.ExternalValueParsing;
			}

			settings["canLoadData"] = allowSelectLoading;
			settings["showData"] = showData;

			settings["externalValueParsing"] = promptDefinition.ExternalValueParsing;

			var dataTypeSettings = new JsonBundle();
			dataTypeSettings["name"] = promptDefinition.ValueType.TypeName;
			dataTypeSettings["isNumeric"] = promptDefinition.ValueType.IsNumeric;
			dataTypeSettings["isTime"] = promptDefinition.ValueType.IsTime;
			settings["dataType"] = dataTypeSettings;

			settings["minSelection"] = promptDefinition.MinSelectionCount;
			var maxSelectionCount = this.MaxSelectionCount;
			// int.MaxValue stands for no limit, so the client receives null instead.
			settings["maxSelection"] = maxSelectionCount == int.MaxValue ? (int?)null : maxSelectionCount;

			// Only Int and Long prompts get value bounds; other types send none.
			if (promptDefinition.ValueType == DataValueType.Int)
			{
				dataTypeSettings["minValue"] = int.MinValue;
				dataTypeSettings["maxValue"] = int.MaxValue;
			}
			else if (promptDefinition.ValueType == DataValueType.Long)
			{
				dataTypeSettings["minValue"] = long.MinValue;
				dataTypeSettings["maxValue"] = long.MaxValue;
			}

			if (!showData || this.IsRange)
			{
				AddValuesToSettings(settings);
			}

			var selectedValues = promptModel.GetPromptValues(promptIndex);
			if (IsSelect)
			{
				settings["totalItemCount"] = TotalItemCount;
				// Validity is checked against the definition's own maximum, not the combined
				// MaxSelectionCount. For example, min 1, max 3 and two selected values give true.
				settings["isValid"] = selectedValues.Count >= promptDefinition.MinSelectionCount && selectedValues.Count <= promptDefinition.MaxSelectionCount.GetValueOrDefault(int.MaxValue);
			}
			else
			{
				// Non-select prompts, such as ranges, are valid as soon as any value is set.
				settings["isValid"] = selectedValues.Any();
			}

			return settings;
		}

		public JsonBundle CreateErrorPage()
		{
			var settings = CreateSettings();
			settings["type"] = "Error";
			// Error pages always carry the current values, whether or not data was loaded.
			AddValuesToSettings(settings);
			return settings;
		}

		public bool TrySetValues(IReadOnlyList<JsonBundle> rawValues, CancellationToken cancellationToken,
			out IReadOnlyList<string> errorMessages)
		{
			return promptModel.TrySetPromptValues(promptIndex, rawValues, cancellationToken, out errorMessages);
		}

		public DataAdapterError LoadDataForPrompt(bool forceLoadData)
		{
			// Null means either nothing was requested or the load succeeded.
			if (!this.PromptDefinition.LoadDataAutomatically && !forceLoadData)
			{
				return null;
			}
			var adapterResult = this.PromptModel.GetDataForPrompt(this.PromptIndex, this.cancellationToken, null);
			if (!adapterResult.Successful)
			{
				return adapterResult.Error;
			}
			// An empty result becomes a known error, and showData stays false.
			if (adapterResult.Content.Children.Count == 0)
			{
				return DataAdapterMethodError.CreateKnownRuntimeError(WebControlResources.Prompt_NoFoundValues);
			}
			else
			{
				this.InitializeWithDataForPrompt(adapterResult.Content);
				this.showData = true;
				return null;
			}
		}

		private void AddValuesToSettings(JsonBundle settings)
		{
			var selectedValues = this.promptModel.GetPromptValues(this.promptIndex);
			var pd = this.promptDefinition;
			// Numeric types, and types the model says need formatting, go through FormatValues;
			// all others are serialized with ToJson.
			if (pd.ValueType.IsNumeric || ConnectionPromptModel.ValueNeedsFormattingForJson(pd.ValueType))
			{
				settings["values"] = this.promptModel.FormatValues(this.promptIndex, selectedValues);
			}
			else
			{
				settings["values"] = selectedValues.Select(v => v.ToJson());
			}
		}
	}
}
