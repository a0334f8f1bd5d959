/*
 * Collects, for each data function implementation, cloned transformations, optional
 * adapt-to-selection inputs and excluded output parameters from add-data output configurations,
 * and computes a context for each function before any output is produced. Create walks the
 * included outputs first, then the excluded ones, and calculates the contexts at the end.
 * HandleResults is then called once per produced output to record its view and notifications.
 * Finish, which may run only once and blocks later HandleResults calls, removes excluded
 * parameters, applies update behaviors and pushes the recorded entries into each implementation.
 * Views recorded by HandleResults belong to the provider and are released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.DataRecommendations
{
	internal class DataFunctionContextProvider : IDisposable
	{
		/// <summary>
		/// Keyed by reference identity, so two distinct implementation objects that compare equal
		/// still get separate entries.
		/// </summary>
		private readonly Dictionary<DataFunctionImpl, DataFunctionContextProvider.ImplSpecifics> dataFunctions;

		/// <summary>
		/// Set by Finish. Checked by HandleResults and Finish so that neither runs after finishing.
		/// </summary>
		private bool hasFinishedBeenCalled;

		/// <summary>
		/// Holds the cloned view results recorded by HandleResults until Dispose, which sets this
		/// field to null.
		/// </summary>
		private DisposableCollection toDispose;

		/// <summary>
		/// Holds the last UpdateAutomatically value seen per implementation. Excluded outputs are
		/// processed after included ones, so for a function in both lists the value from the
		/// excluded input is the one kept.
		/// </summary>
		private readonly Dictionary<DataFunctionImpl, bool> updateAutomatically;

		private DataFunctionContextProvider()
		{
			dataFunctions = new Dictionary<DataFunctionImpl, DataFunctionContextProvider.ImplSpecifics>(ReferenceEqualityComparer<DataFunctionImpl>.Default);
			updateAutomatically = new Dictionary<DataFunctionImpl, bool>(ReferenceEqualityComparer<DataFunctionImpl>.Default);
			toDispose = new DisposableCollection();
		}

		/// <summary>
		/// Inputs that are not IDataFunctionAddDataInput are skipped in both loops. A function that
		/// appears only among excluded outputs still gets an ImplSpecifics, and its context is
		/// calculated from an empty transformation map.
		/// </summary>
		internal static DataFunctionContextProvider Create(List<AddDataOutputConfiguration> outputsToAdd, List<AddDataOutputConfiguration> excludedOutputs)
		{
			DataFunctionContextProvider dataFunctionContextProvider = new DataFunctionContextProvider();
			foreach (AddDataOutputConfiguration addDataOutputConfiguration in outputsToAdd)
			{
				foreach (AddDataOutputConfiguration.ConfigurationItem configurationItem in addDataOutputConfiguration.ConfigurationItems)
				{
					IDataFunctionAddDataInput dataFunctionAddDataInput = configurationItem.Input as IDataFunctionAddDataInput;
					if (dataFunctionAddDataInput != null)
					{
						InputParameter inputToAdaptSelectionsFrom;
						// The transformations come from the input's current loading view. The
						// adapt-selection input is passed only when the output action supplies
						// one; otherwise null is passed.
						dataFunctionContextProvider.CloneAndSetTransformations(dataFunctionAddDataInput.Implementation, dataFunctionAddDataInput.OutputParameter, configurationItem.Input.GetLoadingView().GetTransformations().Select((TransformationLoadingView lv) => lv.Transformation), configurationItem.OutputAction.TryGetInputToAdaptSelectionsFrom(out inputToAdaptSelectionsFrom) ? inputToAdaptSelectionsFrom : null);
						dataFunctionContextProvider.updateAutomatically[dataFunctionAddDataInput.Implementation] = dataFunctionAddDataInput.UpdateAutomatically;
					}
				}
			}
			foreach (AddDataOutputConfiguration addDataOutputConfiguration2 in excludedOutputs)
			{
				foreach (AddDataOutputConfiguration.ConfigurationItem configurationItem2 in addDataOutputConfiguration2.ConfigurationItems)
				{
					IDataFunctionAddDataInput dataFunctionAddDataInput2 = configurationItem2.Input as IDataFunctionAddDataInput;
					if (dataFunctionAddDataInput2 != null)
					{
						// The remover is bound to this input, so it is the input that finally
						// drops the excluded parameters when Finish runs.
						dataFunctionContextProvider.SetExcludedOutput(dataFunctionAddDataInput2.Implementation, dataFunctionAddDataInput2.OutputParameter, new Action<IEnumerable<OutputParameter>>(dataFunctionAddDataInput2.RemoveExcludedParameters));
						dataFunctionContextProvider.updateAutomatically[dataFunctionAddDataInput2.Implementation] = dataFunctionAddDataInput2.UpdateAutomatically;
					}
				}
			}
			dataFunctionContextProvider.CalculateDataFunctionContexts();
			return dataFunctionContextProvider;
		}

		/// <summary>
		/// Looks up the transformations cloned in Create for this output; the dictionary indexers
		/// throw if the function or output was never registered there. The count check rejects a
		/// result whose cloned transformations differ in number from the stored clones, which
		/// exclude the adapt-to-selection step.
		/// </summary>
		internal void HandleResults(IDataFunctionAddDataInput input, ProducerReadyResult result, DataFunctionOutputImpl outputMappingImpl)
		{
			Robustness.Validate(!hasFinishedBeenCalled, "Should not be called after finish.");
			DataFunctionImpl implementation = input.Implementation;
			OutputParameter outputParameter = input.OutputParameter;
			List<DataTransformation> transformations = dataFunctions[implementation].GetTransformations(outputParameter);
			Robustness.Validate(transformations.Count == result.GetClonedTransformations().Count, "Unexpected number of transformations");
			outputMappingImpl.UpdateTransformations(transformations, result.TransformationExecutionInfo);
			CxxViewResult cxxViewResult = result.GetClonedView();
			// The provider owns the cloned view from here on, and Dispose releases it together
			// with the other recorded views.
			toDispose.Add(cxxViewResult);
			dataFunctions[implementation].SetOutputEntry(outputParameter, cxxViewResult, outputMappingImpl.TransformationNotifications);
		}

		/// <summary>
		/// Order matters: excluded parameters are removed first, then update behaviors are set, and
		/// the contexts are pushed last with the entries gathered by HandleResults.
		/// </summary>
		internal void Finish()
		{
			Robustness.Validate(!hasFinishedBeenCalled, "Should not call finish twice.");
			hasFinishedBeenCalled = true;
			RemoveExcludedOutputParameters();
			SetUpdateBehavior();
			UpdateContextsAndAddToCacheIfApplicable();
		}

		private void RemoveExcludedOutputParameters()
		{
			foreach (KeyValuePair<DataFunctionImpl, DataFunctionContextProvider.ImplSpecifics> p in dataFunctions)
			{
				p.Value.RemoveExcludedOutputParameters();
			}
		}

		private void SetUpdateBehavior()
		{
			foreach (KeyValuePair<DataFunctionImpl, bool> p in updateAutomatically)
			{
				// True maps to Automatic and false to Manual, and the behavior is applied without
				// running the function.
				p.Key.SetUpdateBehaviorWithoutExecution(p.Value ? DataFunctionUpdateBehavior.Automatic : DataFunctionUpdateBehavior.Manual);
			}
		}

		private void UpdateContextsAndAddToCacheIfApplicable()
		{
			foreach (KeyValuePair<DataFunctionImpl, DataFunctionContextProvider.ImplSpecifics> p in dataFunctions)
			{
				p.Value.UpdateContextAndAddToCacheIfApplicable(p.Key);
			}
		}

		/// <summary>
		/// Returns false with both outs null when the function is unknown or the output has no
		/// recorded adapt-selection input.
		/// </summary>
		internal bool TryGetInputToAdaptSelectionsFrom(DataFunctionImpl dataFunction, OutputParameter output, out InputParameter input, out AdaptToSelectionTransformation transformation)
		{
			DataFunctionContextProvider.ImplSpecifics implSpecifics;
			if (dataFunctions.TryGetValue(dataFunction, out implSpecifics) && implSpecifics.TryGetInputToAdaptSelectionsFrom(output, out input, out transformation))
			{
				return true;
			}
			input = null;
			transformation = null;
			return false;
		}

		/// <summary>
		/// Gets or creates the per-function state, then delegates to it.
		/// </summary>
		private void CloneAndSetTransformations(DataFunctionImpl dataFunction, OutputParameter parameter, IEnumerable<DataTransformation> transformations, InputParameter inputToAdaptSelectionsFrom)
		{
			DataFunctionContextProvider.ImplSpecifics implSpecifics;
			if (!dataFunctions.TryGetValue(dataFunction, out implSpecifics))
			{
				implSpecifics = new DataFunctionContextProvider.ImplSpecifics();
				dataFunctions[dataFunction] = implSpecifics;
			}
			implSpecifics.CloneAndSetTransformations(dataFunction, parameter, transformations, inputToAdaptSelectionsFrom);
		}

		private void SetExcludedOutput(DataFunctionImpl dataFunction, OutputParameter parameter, Action<IEnumerable<OutputParameter>> outputParameterRemover)
		{
			DataFunctionContextProvider.ImplSpecifics implSpecifics;
			if (!dataFunctions.TryGetValue(dataFunction, out implSpecifics))
			{
				implSpecifics = new DataFunctionContextProvider.ImplSpecifics();
				dataFunctions[dataFunction] = implSpecifics;
			}
			implSpecifics.SetExcludedOutput(parameter, outputParameterRemover);
		}

		private void CalculateDataFunctionContexts()
		{
			foreach (KeyValuePair<DataFunctionImpl, DataFunctionContextProvider.ImplSpecifics> p in dataFunctions)
			{
				p.Value.CalculateDataFunctionContext(p.Key);
			}
		}

		/// <summary>
		/// A second call does nothing, because the collection field is null after the first.
		/// </summary>
		public void Dispose()
		{
			DisposableCollection disposableCollection = this.toDispose;
			if (disposableCollection != null)
			{
				disposableCollection.Dispose();
			}
			this.toDispose = null;
		}

		/// <summary>
		/// Per-function state, with every map and set keyed by output parameter reference identity.
		/// </summary>
		private class ImplSpecifics
		{
			private readonly Dictionary<OutputParameter, List<DataTransformation>> parameterToTransformations;

			private readonly Dictionary<OutputParameter, Pair<InputParameter, AdaptToSelectionTransformation>> parameterToAdaptSelectionFrom;

			private readonly Dictionary<OutputParameter, DataFunctionOutputEntry> parameterToOutputEntries;

			private readonly HashSet<OutputParameter> excludedParameters;

			private DataFunctionContext context;

			/// <summary>
			/// Only the last remover passed to SetExcludedOutput is kept, and it receives all of
			/// this function's excluded parameters at once.
			/// </summary>
			private Action<IEnumerable<OutputParameter>> excludedParametersRemover;

			internal ImplSpecifics()
			{
				parameterToTransformations = new Dictionary<OutputParameter, List<DataTransformation>>(ReferenceEqualityComparer<OutputParameter>.Default);
				parameterToOutputEntries = new Dictionary<OutputParameter, DataFunctionOutputEntry>(ReferenceEqualityComparer<OutputParameter>.Default);
				parameterToAdaptSelectionFrom = new Dictionary<OutputParameter, Pair<InputParameter, AdaptToSelectionTransformation>>(ReferenceEqualityComparer<OutputParameter>.Default);
				excludedParameters = new HashSet<OutputParameter>(ReferenceEqualityComparer<OutputParameter>.Default);
			}

			internal void CloneAndSetTransformations(DataFunctionImpl impl, OutputParameter parameter, IEnumerable<DataTransformation> transformations, InputParameter inputToAdaptSelectionsFrom)
			{
				// Replaces any earlier list for the same parameter with fresh clones, so the
				// loading view's own transformation objects are never stored here.
				parameterToTransformations[parameter] = transformations.Select((DataTransformation t) => t.Clone()).ToList<DataTransformation>();
				DataFunctionInputImpl dataFunctionInputImpl;
				// An adapt record is made only when the input belongs to this implementation and
				// has at least one selection reference and a table reference. If the check fails,
				// an earlier record for the parameter stays in place.
				if (inputToAdaptSelectionsFrom != null && impl.InputsImpl.TryGetValue(inputToAdaptSelectionsFrom, out dataFunctionInputImpl) && dataFunctionInputImpl.SelectionReferences.Count > 0 && dataFunctionInputImpl.TableReference != null)
				{
					AdaptToSelectionTransformation second = new AdaptToSelectionTransformation(dataFunctionInputImpl.SelectionReferences, dataFunctionInputImpl.TableReference);
					Pair<InputParameter, AdaptToSelectionTransformation> value = new Pair<InputParameter, AdaptToSelectionTransformation>(inputToAdaptSelectionsFrom, second);
					parameterToAdaptSelectionFrom[parameter] = value;
				}
			}

			internal void SetExcludedOutput(OutputParameter parameter, Action<IEnumerable<OutputParameter>> excludedParametersRemover)
			{
				this.excludedParametersRemover = excludedParametersRemover;
				this.excludedParameters.Add(parameter);
			}

			internal List<DataTransformation> GetTransformations(OutputParameter parameter)
			{
				return parameterToTransformations[parameter];
			}

			internal void SetOutputEntry(OutputParameter parameter, CxxViewResult viewResult, Dictionary<Guid, DataExecutionInfo> transformationNotifications)
			{
				parameterToOutputEntries[parameter] = new DataFunctionOutputEntry(viewResult, transformationNotifications);
			}

			internal bool TryGetInputToAdaptSelectionsFrom(OutputParameter output, out InputParameter input, out AdaptToSelectionTransformation transformation)
			{
				Pair<InputParameter, AdaptToSelectionTransformation> pair;
				if (parameterToAdaptSelectionFrom.TryGetValue(output, out pair))
				{
					input = pair.First;
					transformation = pair.Second;
					return true;
				}
				input = null;
				transformation = null;
				return false;
			}

			/// <summary>
			/// Builds a copy of each transformation list and appends the adapt-to-selection step
			/// last, leaving the stored lists unchanged. For example, an output with two cloned
			/// transformations and an adapt input is passed as three here, while HandleResults
			/// still expects two.
			/// </summary>
			internal void CalculateDataFunctionContext(DataFunctionImpl impl)
			{
				Dictionary<OutputParameter, List<DataTransformation>> dictionary = new Dictionary<OutputParameter, List<DataTransformation>>();
				foreach (KeyValuePair<OutputParameter, List<DataTransformation>> keyValuePair in this.parameterToTransformations)
				{
					List<DataTransformation> list = new List<DataTransformation>(keyValuePair.Value);
					AdaptToSelectionTransformation item;
					InputParameter key;
					if (this.TryGetInputToAdaptSelectionsFrom(keyValuePair.Key, out key, out item))
					{
						list.Add(item);
					}
					dictionary[keyValuePair.Key] = list;
				}
				this.context = DataFunctionImpl.DataFunctionWorkItemState.CalculateContextForFutureOutputs(impl, dictionary);
			}

			internal void UpdateContextAndAddToCacheIfApplicable(DataFunctionImpl impl)
			{
				// Outputs that never reached HandleResults are absent from this map.
				Dictionary<string, DataFunctionOutputEntry> dictionary = new Dictionary<string, DataFunctionOutputEntry>();
				foreach (KeyValuePair<OutputParameter, DataFunctionOutputEntry> keyValuePair in parameterToOutputEntries)
				{
					// Entries are re-keyed by parameter name; Dictionary.Add throws if two
					// recorded parameters share a name.
					dictionary.Add(keyValuePair.Key.Name, keyValuePair.Value);
				}
				impl.UpdateContextAndAddToCacheIfApplicable(this.context, dictionary);
			}

			internal void RemoveExcludedOutputParameters()
			{
				// Nothing happens when no excluded output was registered for this function.
				if (this.excludedParametersRemover != null)
				{
					this.excludedParametersRemover(this.excludedParameters);
				}
			}
		}
	}
}
