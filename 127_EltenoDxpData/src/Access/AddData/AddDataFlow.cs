/*
 * Drives a multi-step add-data wizard. Start stores the data manager, context and destination
 * info, checks the table-management license, and then builds the step list from the subclass's
 * StartCore. Callers walk the steps with GetNextStep and GetPreviousStep, call Commit with the
 * last step to get the inputs, and then call OnCompleted. Steps, DataManager, Context and Info
 * throw through ValidateStarted until Start has set them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using log4net;
using Elteno.Dxp.Data.DataRecommendations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal abstract class AddDataFlow
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(AddDataFlow));

		/// <summary>
		/// Stays null until Start runs. It is materialized with ToList so that navigation compares
		/// against the same step instances on every call.
		/// </summary>
		private IReadOnlyList<AddDataStep> steps;

		public IReadOnlyList<AddDataStep> Steps
		{
			get
			{
				ValidateStarted(steps, "Steps");
				return steps;
			}
		}

		public bool ExpectsNoInputs { get; private set; }

		protected void SetExpectsNoInputs()
		{
			ExpectsNoInputs = true;
		}

		protected abstract IEnumerable<AddDataStep> StartCore();
		public abstract IEnumerable<AddDataInput> Commit(AddDataStep lastStep);

		private DataManager dataManager;
		private AddDataFlowContext context;
		private AddDataInfo info;

		public AddDataStep GetNextStep(AddDataStep previousStep)
		{
			// A null previous step means the wizard is starting, so the first step is returned
			// without calling Complete or Init. An empty step list gives null.
			if (previousStep == null) return Steps.FirstOrDefault();

			previousStep.Complete();
			// Steps are matched by reference. If previousStep is not in the list, SkipWhile
			// consumes everything and null is returned, after Complete has already run.
			AddDataStep nextStep = Steps.SkipWhile(s => s != previousStep).Skip(1).FirstOrDefault();

			if (nextStep != null)
			{
				nextStep.Init(previousStep);
			}

			return nextStep;
		}

		public AddDataStep GetPreviousStep(AddDataStep currentStep)
		{
			// Walks the list backwards from currentStep. It gives null at the first step or for an
			// unknown step, and never calls Complete or Init.
			return Steps.Reverse().SkipWhile(s => s != currentStep).Skip(1).FirstOrDefault();
		}

		protected DataManager DataManager
		{
			get
			{
				ValidateStarted(this.dataManager, "DataManager");
				return this.dataManager;
			}
			private set { this.dataManager = value; }
		}

		protected AddDataFlowContext Context
		{
			get
			{
				ValidateStarted(this.context, "Context");
				return this.context;
			}
			private set { this.context = value; }
		}

		protected AddDataInfo Info
		{
			get
			{
				ValidateStarted(this.info, "Info");
				return this.info;
			}
			private set { this.info = value; }
		}

		public void Start(DataManager dataManager, AddDataFlowContext context, AddDataInfo info)
		{
			DataManager = dataManager;
			Context = context;
			Info = info;

			// The fields must be set first because the instance overload reads
			// context.LicenseManager. The check runs before StartCore, so a failure leaves steps
			// null and no steps are built.
			ValidateHasLicenses(LicensedFeatures.ManageDataTables);
			steps = StartCore().ToList();
		}

		protected void ValidateHasLicenses(params ILicensedFeature[] licensedFeatures)
		{
			ValidateHasLicenses(GetType().Name, this.context.LicenseManager, licensedFeatures);
		}

		protected static void ValidateHasLicenses(string addDataFlowName, LicenseManager licenseManager, params ILicensedFeature[] licensedFeatures)
		{
			ValidateHasLicenses(addDataFlowName, licenseManager, (IEnumerable<ILicensedFeature>) licensedFeatures);
		}

		protected static void ValidateHasLicenses(string addDataFlowName, LicenseManager licenseManager, IEnumerable<ILicensedFeature> licensedFeatures)
		{
			// Duplicate features are reported once. The log gets invariant text, while the user
			// sees localized wording, singular or plural according to the count.
			var missingFeatures = licensedFeatures
				.Distinct()
				.Where(li => !li.IsEnabled(licenseManager))
				.Select(li => li.GetDisplayString(licenseManager))
				.ToList();

			if (missingFeatures.Any())
			{
				string logMessage = Localization.FormatInvariant("Attempt to start '{0}' without required license(s): {1}.", addDataFlowName, string.Join(", ", missingFeatures));
				Logger.Debug(logMessage);

				string message = Localization.Format(missingFeatures.Count == 1 ? Resources.AddData_MissingLicenseFunction : Resources.AddData_MissingLicenseFunctions, string.Join(Environment.NewLine, missingFeatures));
				throw ExceptionHelper.SetUserMessage(new ImportException(logMessage), message, true);
			}
		}

		public void OnCompleted()
		{
			if (Context.MRUListService != null) AddMruEntries(Context.MRUListService);
			OnCompletedCore();
		}

		protected virtual void OnCompletedCore()
		{
		}

		protected virtual void AddMruEntries(MRUListService mruListService)
		{
		}

		[AssertionMethod]
		private static void ValidateStarted([AssertionCondition(AssertionConditionType.IS_NOT_NULL)] object propertyValue, [CallerMemberName] string propertyName = null)
		{
			Robustness.Validate(propertyValue != null, "AddDataFlow.Start() must be called before accessing '" + propertyName + "'.");
		}
	}
}
