using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
	/// <summary>
	/// Evaluates the parameters for a data source and keeps track of the devices
	/// that collects the parameters interactively.
	/// </summary>
	internal abstract class PromptModelBase
	{
		private List<PromptDeviceBase> promptDevices = new List<PromptDeviceBase>();
		private List<InformationModelElement> elements = new List<InformationModelElement>();
		private readonly IServiceProvider serviceProvider;
		private readonly InternalInformationModelManager internalInformationModelManager;
		private readonly InformationLinkElement informationLink;
		private readonly IList<Parameter> additionalParameters;
		private readonly DataSourcePromptMode promptMode;
		private bool canceled;
		private readonly bool showUseOnDemandButtonInPrompt;

		/// <summary>
		/// Initializes a new instance of the PromptModelBase class.
		/// </summary>
		/// <param name="serviceProvider"></param>
		/// <param name="informationLink">The information link that needs parameter values for evaluation.</param>
		/// <param name="additionalParameters">The parameters are specified by the caller that was used in e.g. Data.Load method.</param>
		/// <param name="defaultParameters">The parameters that have been specified for the data table element.</param>
		/// <param name="promptMode">Specifies what mode the model should be in.</param>
		/// <param name="showUseOnDemandButtonInPrompt">Specifies whether the on demand button should be shown in the prompt dialog.</param>
		[DoNotUseOutsideAssembly]
		internal PromptModelBase(IServiceProvider serviceProvider, InformationLinkElement informationLink, IList<Parameter> additionalParameters, IList<Parameter> defaultParameters, DataSourcePromptMode promptMode, bool showUseOnDemandButtonInPrompt)
		{
			this.serviceProvider = serviceProvider;
			internalInformationModelManager = serviceProvider.GetService<InternalInformationModelManager>();
			this.informationLink = informationLink;
			this.additionalParameters = additionalParameters;
			this.promptMode = promptMode;
			this.showUseOnDemandButtonInPrompt = showUseOnDemandButtonInPrompt;
			UseOnDemandButtonClicked = false;
			// With mode None no devices are created, so NeedsPrompt stays false and the referenced
			// element list stays empty.
			if (promptMode == DataSourcePromptMode.None)
			{
				return;
			}

			// Snapshot of the cached elements, searched linearly by GetReferencedElement when a
			// data type must be inferred.
			elements = new List<InformationModelElement>(informationLink.CachedElements.Values);

			// Prompt devices are created in this order: link filters, pre-procedures, element
			// references, post-procedures. The sequential model steps through them in that order,
			// and each device's dependency parameters come only from the devices before it.
			CreatePrompts(informationLink.PromptableFilters, defaultParameters);

			foreach (Guid ppiId in informationLink.PreProcedureReferences)
			{
				// Indexing CachedElements throws KeyNotFoundException if a referenced id was never
				// cached.
				CreatePrompts(informationLink.CachedElements[ppiId].GetPromptParameters(), defaultParameters);
			}

			foreach (ElementReference ppiRef in informationLink.ElementReferences)
			{
				CreatePrompts(informationLink.CachedElements[ppiRef.ElementId].GetPromptParameters(), defaultParameters);
			}

			foreach (Guid ppiId in informationLink.PostProcedureReferences)
			{
				CreatePrompts(informationLink.CachedElements[ppiId].GetPromptParameters(), defaultParameters);
			}
		}

		/// <summary>
		/// Gets the IServiceProvider.
		/// </summary>
		public IServiceProvider ServiceProvider
		{
			// This returns the service provider passed to the constructor.
			get { return serviceProvider; }
		}

		/// <summary>
		/// Gets or sets whether the request was canceled (i.e, prompting the user for parameter values).
		/// </summary>
		public bool Canceled
		{
			get { return canceled; }
			set { canceled = value; }
		}

		/// <summary>
		/// Gets a list of the lists of prompt devices which are not strictly nested.
		/// </summary>
		public IList<PromptDeviceBase> PromptDevices
		{
			get { return promptDevices; }
		}

		/// <summary>
		/// Gets whether there has been created any prompt devices from the parameters.
		/// </summary>
		public bool NeedsPrompt
		{
			get
			{
				return promptDevices.Count > 0;
			}
		}

		/// <summary>
		/// Gets the information link for the model.
		/// </summary>
		public InformationLinkElement InformationLink
		{
			get { return informationLink; }
		}

		/// <summary>
		/// Gets the referenced information model elements for the information link.
		/// </summary>
		public IList<InformationModelElement> ReferencedElements
		{
			get { return elements; }
		}

		/// <summary>
		/// Gets the additional parameters that were passed to create the model.
		/// </summary>
		public IList<Parameter> AdditionalParameters
		{
			get { return additionalParameters; }
		}

		public bool ShowUseOnDemandButtonInPrompt
		{
			get { return showUseOnDemandButtonInPrompt; }
		}

		public bool UseOnDemandButtonClicked { get; set; }

		/// <summary>
		/// Returns a reference to the information model element with the specified identifier.
		/// </summary>
		/// <param name="elementId">The identifier of the information model element.</param>
		/// <returns>A reference to the information model element, or null if the element could not be found.</returns>
		public InformationModelElement GetReferencedElement(Guid elementId)
		{
			foreach (InformationModelElement element in elements)
			{
				if (element.Id == elementId)
					return element;
			}

			return null;
		}

		/// <summary>
		/// Returns -1 when the element is not among the element references, so all such elements
		/// share group -1 and depend on each other.
		/// </summary>
		protected int GetPromptGroup(Guid elementId)
		{
			foreach (ElementReference ppiRef in informationLink.ElementReferences)
			{
				if (ppiRef.ElementId == elementId)
				{
					return ppiRef.PromptGroup;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns the result parameters of this prompt model.
		/// </summary>
		/// <returns>A list containing all result parameters.</returns>
		public virtual IList<Parameter> GetResultParameters()
		{
			// A canceled prompt yields an empty list, never partial results.
			List<Parameter> results = new List<Parameter>();

			if (Canceled)
				return results;

			foreach (PromptDeviceBase device in PromptDevices)
			{
				if (device.IsValid)
				{
					// Non-filter devices only need to be valid. Filter devices must also form a
					// usable filter, so an empty range or an empty selection without the null
					// option is left out rather than sent.
					if (!device.IsFilterPrompt || device.IsValidFilter)
					{
						results.Add(device.GetResult());
					}
				}
			}
			return results;
		}

		public abstract IList<Parameter> GetDependencyParameters(PromptDeviceBase promptDevice);

		public System.Collections.IList LoadColumnValues(PromptDeviceBase promptDevice)
		{
			return InformationLink.LoadColumnValues(serviceProvider, promptDevice.Definition.ElementId, GetDependencyParameters(promptDevice), AdditionalParameters);
		}

		/// <summary>
		/// A null list is ignored, because elements without prompt parameters may return null.
		/// </summary>
		private void CreatePrompts(IList<Parameter> parameters, IList<Parameter> defaultValues)
		{
			if (parameters == null)
				return;

			foreach (Parameter parameter in parameters)
			{
				CreatePrompt(parameter, defaultValues);
			}
		}

		private void CreatePrompt(Parameter parameterDefinition, IList<Parameter> defaultParameters)
		{
			// The copy is modified by the presets below, so the element's own parameter definition
			// stays unchanged.
			Parameter definition = new Parameter(parameterDefinition);

			// In RequiredOnly mode, a parameter that has a value, is nullable or has a default
			// gets no device at all.
			if (promptMode == DataSourcePromptMode.RequiredOnly && !IsPromptNeeded(definition, defaultParameters))
				return;

			// The matched preset is removed from the caller's list, so each additional parameter
			// is consumed by at most one prompt. This also removes it from the list later sent to
			// LoadColumnValues.
			Parameter preset = Parameter.FindMatchingParameter(definition, additionalParameters);
			if (preset != null)
				additionalParameters.Remove(preset);

			// If the parameter was not specified in the additional parameters, try
			// to find preset information from the parameters that was defined in
			// the parameterDefinitions that was passed to Data.Load
			if (preset == null || !TryCopyParameterValues(preset, definition))
			{
				preset = Parameter.FindMatchingParameter(definition, defaultParameters);
				if (preset != null)
				{
					TryCopyParameterValues(preset, definition);
				}
			}

			// If there is still no values found for the expression, see if the
			// dependency could be resolved from the additionalParameters expression.
			if (preset == null)
			{
				string expression = definition.Value as string;
				// A value that names another parameter is resolved against the remaining
				// additional parameters after its leading marker character is stripped. For
				// example, a value made of a marker followed by "Region" matches the ParameterId
				// "Region".
				if (expression != null && Parameter.IsNamedClientOrServerParameterReference(expression))
				{
					expression = expression.Remove(0, 1);
					foreach (Parameter par in additionalParameters)
					{
						if (par.ParameterId == expression)
						{
							preset = par;
							TryCopyParameterValues(preset, definition);
							break;
						}
					}
				}
			}

			// Unknown types default to String unless a column or procedure parameter supplies the
			// real type. If several procedure parameters share the id, the last one wins.
			if (definition.DataType == ExternalDataType.Undefined)
			{
				definition.DataType = ExternalDataType.String;

				InformationModelElement element = GetReferencedElement(definition.ElementId);
				if (element is ColumnElement)
				{
					definition.DataType = DataTypes.ConvertToDataSourceDataType(((ColumnElement)element).DataType);
				}
				else if (element is ProcedureElement)
				{
					foreach (Parameter param in ((ProcedureElement)element).Parameters)
					{
						if (param.ParameterId.Equals(definition.ParameterId))
						{
							definition.DataType = param.DataType;
						}
					}
				}
			}

			PromptDeviceBase promptDevice = NewPromptDevice(definition.PromptType);
			// A null device only happens when no factories are registered; the parameter is then
			// silently dropped.
			if (promptDevice == null)
				return;

			promptDevice.Initialize(this, definition);
			promptDevices.Add(promptDevice);
		}

		private static bool IsPromptNeeded(Parameter par, IList<Parameter> defaultParameters)
		{
			// Any value in either the definition or the defaults makes the prompt optional in
			// RequiredOnly mode.
			Parameter defPar = Parameter.FindMatchingParameter(par, defaultParameters);

			object[] defValues = defPar == null ? null : defPar.Values;

			return par.ParameterId != null
				&& !par.Nullable
				&& par.Values == null
				&& defValues == null;
		}

		/// <summary>
		/// Tries to copy the values from the fromParameter to the toParameter, but only if the prompt types are compatible.
		/// </summary>
		/// <param name="fromParameter">The source parameter</param>
		/// <param name="toParameter">The target parameter.</param>
		/// <returns>True if the values could be copied, otherwise false.</returns>
		private static bool TryCopyParameterValues(Parameter fromParameter, Parameter toParameter)
		{
			// A parameter with no PromptType is matched by its expression instead, so a preset
			// built from a device result is still recognized.
			string promptTypeOrExpression = fromParameter.PromptType ?? fromParameter.Expression;

			bool ok = false;

			if (promptTypeOrExpression == toParameter.PromptType)
			{
				ok = true;
			}
			else if (IsValuesPromptType(promptTypeOrExpression) && IsValuesPromptType(toParameter.PromptType))
			{
				ok = true;
			}
			else if (IsSingleValuePromptType(promptTypeOrExpression) && IsSingleValuePromptType(toParameter.PromptType))
			{
				ok = true;
			}
			else if (IsSingleValuePromptType(promptTypeOrExpression) && IsValuesPromptType(toParameter.PromptType))
			{
				ok = true;
			}
			else if (IsRangePromptType(promptTypeOrExpression) && IsRangePromptType(toParameter.PromptType))
			{
				ok = true;
			}

			if (ok)
			{
				// Values and expression are assigned by reference, not deep-copied.
				toParameter.Values = fromParameter.Values;
				toParameter.Expression = fromParameter.Expression;
			}

			return ok;
		}


		private static bool IsValuesPromptType(string promptTypeOrExpression)
		{
			return "ValuesFilter" == promptTypeOrExpression
					|| "MultiSelectFilter" == promptTypeOrExpression
					|| "Values" == promptTypeOrExpression
					|| ValuesFilterPromptDevice.SupportsExpression(promptTypeOrExpression)
					|| MultiSelectFilterPromptDevice.SupportsExpression(promptTypeOrExpression);
		}

		private static bool IsSingleValuePromptType(string promptTypeOrExpression)
		{
			return "SingleSelectFilter" == promptTypeOrExpression
					|| "Value" == promptTypeOrExpression
					|| SingleSelectFilterPromptDevice.SupportsExpression(promptTypeOrExpression);
		}

		private static bool IsRangePromptType(string promptTypeOrExpression)
		{
			return "RangeFilter" == promptTypeOrExpression
				|| RangeFilterPromptDevice.SupportsExpression(promptTypeOrExpression);
		}

		private PromptDeviceBase NewPromptDevice(string id)
		{
			IList<PromptDeviceFactoryBase> factoryList = internalInformationModelManager.GetService<InformationModelPromptDeviceRegistry>().PromptDevices;
			if(factoryList == null || factoryList.Count == 0)
				return null;
			foreach (PromptDeviceFactoryBase factory in factoryList)
			{
				if (id.Equals(factory.PromptType))
				{
					return factory.NewPromptDevice();
				}
			}
			// An unknown prompt type falls back to the first registered factory rather than
			// failing. If id is null, the Equals call throws first.
			return factoryList[0].NewPromptDevice();
		}
	}
}
