using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Data.InformationModel.Prompts
{
	/// <summary>
	/// Evaluates the parameters for a data source and keeps track of the devices
	/// that collects the parameters interactively.
	/// </summary>
	internal class SequentialPromptModel : PromptModelBase
	{
		private int currentStep;

		internal SequentialPromptModel(IServiceProvider serviceProvider, InformationLinkElement informationLink, IList<Parameter> presetParameters, IList<Parameter> defaultParameters
			, DataSourcePromptMode promptMode, bool showUseOnDemandButtonInPrompt)
			: base(serviceProvider, informationLink, presetParameters, defaultParameters, promptMode, showUseOnDemandButtonInPrompt)
		{

		}

		/// <summary>
		/// Gets the number of steps required for this prompt.
		/// </summary>
		public int StepCount
		{
			get
			{
				return PromptDevices.Count;
			}
		}

		/// <summary>
		/// Gets the index of the current step.
		/// </summary>
		public int CurrentStep
		{
			get { return currentStep; }
		}

		/// <summary>
		/// Returns true if the there are more steps in the prompt.
		/// </summary>
		public bool HasNext
		{
			// Zero devices give -1 here, so HasNext is false and StepCount is 0.
			get { return currentStep < PromptDevices.Count - 1; }
		}

		/// <summary>
		/// Returns true if the current step is not the first step.
		/// </summary>
		public bool HasPrevious
		{
			get { return currentStep > 0; }
		}

		/// <summary>
		/// Goes to the next step of the prompt. Will throw an exception if there
		/// is no next step.
		/// </summary>
		public void Next()
		{
			if (!HasNext)
				throw new InvalidOperationException("There is no next step from current step.");
			currentStep++;
			// Refreshing on arrival reloads the values that depend on earlier steps' current
			// answers.
			PromptDevices[currentStep].Refresh();
		}

		/// <summary>
		/// Goes to the previous step of the prompt. Will throw an exception if there
		/// is no previous step.
		/// </summary>
		public void Previous()
		{
			if (!HasPrevious)
				throw new InvalidOperationException("There is no previous step from current step.");
			currentStep--;
			PromptDevices[currentStep].Refresh();
		}


		/// <summary>
		/// Only valid devices ahead of this one in the same prompt group contribute. Order in
		/// PromptDevices defines dependency direction.
		/// </summary>
		public override IList<Parameter> GetDependencyParameters(PromptDeviceBase promptDevice)
		{
			List<Parameter> results = new List<Parameter>();
			int promptGroup = GetPromptGroup(promptDevice.Definition.ElementId);
			foreach (PromptDeviceBase d in PromptDevices)
			{
				if (d == promptDevice)
					break;

				if (d.IsValid)
				{
					if (!d.IsFilterPrompt || d.IsValidFilter)
					{
						if (GetPromptGroup(d.Definition.ElementId) == promptGroup)
							results.Add(d.GetResult());
					}
				}
			}
			return results;
		}
	}
}
