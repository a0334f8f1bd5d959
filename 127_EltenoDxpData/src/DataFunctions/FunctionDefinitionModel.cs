using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Core = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.DataFunctions {
	/// <summary>
	/// This class manages the settings used if your function definition is to be saved to the
	/// Information Link Library.
	/// </summary>
	[EltenoInternal(Justification = "Elteno-internal data function API")]
	public abstract class FunctionDefinitionModel {
		/// <summary>
		/// The keywords list lives on the model and not on the builder, so Clear and Open leave it
		/// untouched.
		/// </summary>
		private readonly ValidatingList<string> keywords;
		/// <summary>
		/// The starting name is kept so that Clear can rebuild a fresh builder with the same
		/// default name.
		/// </summary>
		private readonly string startingName;

		/// <summary>
		/// The builder is replaced wholesale by Clear and Open, so every property reads through
		/// Builder and never caches values from it.
		/// </summary>
		private DataFunctionDefinitionBuilder builder;

		/// <summary>
		/// Run validation on parameter names for input and output parameters.
		/// </summary>
		/// <param name="parameterName">name of the parameter</param>
		/// <param name="errorMessage">error message when validation fails</param>
		/// <returns>true / false depending on the result of validation</returns>
		public abstract bool IsValidParameterName(string parameterName, out string errorMessage);

		/// <summary>
		/// Run validation on the model itself.
		/// </summary>
		/// <param name="errorMessage">error message when validation fails</param>
		/// <returns>true / false depending on the result of validation</returns>
		protected abstract bool ValidateModelCore(out string errorMessage);

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="name">the model name</param>
		/// <param name="serviceType">the service type</param>
		protected FunctionDefinitionModel(string name, TypeIdentifier serviceType) {
			builder = new DataFunctionDefinitionBuilder(name, serviceType);

			keywords = new ValidatingList<string>();
			startingName = name;
		}

		/// <summary>
		/// Options relevant to the import when definining a new function or when
		/// running the dialog.
		/// </summary>
		public ImportContext ImportContext { get; internal set; }

		/// <summary>
		/// The function name.
		/// </summary>
		public string FunctionName {
			get {
				return Builder.FunctionName;
			}
			// While the definition is not yet in the library (an empty identifier), the display
			// name follows the function name. Once it is saved, renaming leaves the display name
			// alone.
			set {
				Builder.FunctionName = value;
				if (Builder.LibraryIdentifier == Guid.Empty)
					Builder.DisplayName = value;
			}
		}

		/// <summary>
		/// The service type.
		/// </summary>
		public TypeIdentifier ServiceType {
			get {
				return Builder.ServiceType;
			}
		}

		/// <summary>
		/// The Elteno User Interface display name.
		/// </summary>
		public string DisplayName {
			get { return Builder.DisplayName; }
			set { Builder.DisplayName = value; }
		}

		/// <summary>
		/// The settings collection.
		/// </summary>
		public IDictionary<string, string> Settings {
			get {
				return Builder.Settings;
			}
		}

		/// <summary>
		/// The input parameters.
		/// </summary>
		public IList<InputParameter> InputParameters {
			get {
				return Builder.InputParameters;
			}
		}

		/// <summary>
		/// The output parameters.
		/// </summary>
		public IList<OutputParameter> OutputParameters {
			get {
				return Builder.OutputParameters;
			}
		}

		/// <summary>
		/// If the function can be used without a document
		/// </summary>
		public bool CanBeUsedWithoutDocument {
			get {
				return Builder.CanBeUsedWithoutDocument;
			}
		}

		/// <summary>
		/// Keywords for Information Link
		/// </summary>
		public IEnumerable<string> KeyWords {
			get {
				return keywords;
			}

			// The incoming sequence is copied into the list, so later changes to the caller's
			// collection are not reflected here.
			set {
				Robustness.ValidateArgumentNotNull("value", value);

				// Clear comes before AddRange so that assigning a model's own KeyWords back to it
				// would empty the list first; CopySettings never does this, since it copies from
				// another model.
				keywords.Clear();
				keywords.AddRange(value);
			}
		}

		/// <summary>
		/// If the definition is saved to the library.
		/// </summary>
		public bool IsSavedToLibrary {
			// An empty library identifier is taken to mean the definition has never been saved.
			get {
				return Builder.LibraryIdentifier != Guid.Empty;
			}
		}

		/// <summary>
		/// Allow caching
		/// </summary>
		public bool AllowCaching {
			get {
				return Builder.AllowCaching;
			}
			set {
				Builder.AllowCaching = value;
			}
		}

		/// <summary>
		/// The Description that appears in the user interface.
		/// </summary>
		public string Description {
			get { return Builder.Description; }
			set { Builder.Description = value; }
		}

		private DataFunctionDefinitionBuilder Builder {
			get {
				return builder;
			}
		}

		/// <summary>
		/// The available data types for input / output parameters.
		/// </summary>
		public static IEnumerable<DataType> AvailableDataTypes { get; } = new DataType[] { 
			DataType.Integer, DataType.Real, DataType.SingleReal, DataType.Currency,
			DataType.String, DataType.Date, DataType.Time, DataType.DateTime,
			DataType.Boolean, DataType.Binary, DataType.LongInteger
		};

		/// <summary>
		/// Clear the fields after saving.
		/// </summary>
		public void Clear() {
			// Only the name and service type survive a clear; settings, parameters, category and
			// icon start fresh, while keywords stay as they were.
			builder = new DataFunctionDefinitionBuilder(startingName, builder.ServiceType);
		}

		/// <summary>
		/// Open a saved data function definition.
		/// </summary>
		/// <param name="dataFunctionDefinition">the data function definition</param>
		public void Open(DataFunctionDefinition dataFunctionDefinition) {
			builder = new DataFunctionDefinitionBuilder(dataFunctionDefinition);
		}

		/// <summary>
		/// Builds the model.
		/// </summary>
		/// <returns>a data function definition</returns>
		public DataFunctionDefinition Build() {
			return Builder.Build();
		}

		/// <summary>
		/// Run the validation engine on the model.
		/// </summary>
		/// <param name="errorMessage"></param>
		/// <returns>true/false dependingon validation</returns>
		public bool ValidateModel(out string errorMessage) {
			// Returns false with an empty message when the builder itself is invalid, so callers
			// cannot rely on the message being non-empty on failure.
			errorMessage = string.Empty;

			if (!Builder.IsValid)
				return false;

			//check for duplicate parameters
			HashSet<string> distinctParameters = new HashSet<string>();
			// Duplicate names are collected across both loops rather than stopping at the first
			// one, so the user sees every duplicate at once. For example, inputs a, b, a give one
			// message, for a.
			foreach (InputParameter ip in InputParameters) {
				if (distinctParameters.Contains(ip.Name))
					errorMessage += Localization.Format(Core.DataFunction_InputParameterDefinedMoreThanOnce + Environment.NewLine, ip.Name);
				else
					distinctParameters.Add(ip.Name);
			}
			// Inputs and outputs are checked in separate sets, so the same name may appear once as
			// an input and once as an output.
			distinctParameters = new HashSet<string>();
			foreach (OutputParameter op in OutputParameters) {
				if (distinctParameters.Contains(op.Name))
					errorMessage += Localization.Format(Core.DataFunction_OutputParameterDefinedMoreThanOnce + Environment.NewLine, op.Name);
				else
					distinctParameters.Add(op.Name);
			}
			// The language-specific checks run only after the duplicate checks pass, and their
			// message replaces the accumulated one.
			if (errorMessage.Length > 0)
				return false;

			return ValidateModelCore(out errorMessage);
		}

		/// <summary>
		/// Provides a string that represents the Function Definition Model
		/// </summary>
		/// <returns></returns>
		public override string ToString() {
			return this.ServiceType.DisplayName;
		}


		#region Internal
		internal DataFunctionCategory Category {
			get {
				return Builder.Category;
			}
			set {
				Builder.Category = value;
			}
		}

		internal void SetCustomIcon(string name, byte[] data) {
			Builder.SetCustomIcon(name, data);
		}

		/// <summary>
		/// DisplayName is assigned after it may already have been derived from FunctionName, so the
		/// copied display name wins.
		/// </summary>
		internal void CopySettings(FunctionDefinitionModel other) {
			DisplayName = other.DisplayName;
			Description = other.Description;
			KeyWords = other.KeyWords;
			AllowCaching = other.AllowCaching;
			// A custom category is carried over by copying the icon, which sets the category
			// itself. Any other category is assigned directly.
			if (other.Category == DataFunctionCategory.Custom)
				Builder.SetCustomIcon(other.Builder.CustomIconName, other.Builder.CustomIcon);
			else
				Builder.Category = other.Category;
		}
		#endregion
	}
}
