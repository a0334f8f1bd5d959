using System;

namespace Elteno.Dxp.Data.Access {
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents the settings of a DataAdapter as editable.
	/// </summary>
	///
	/// <remarks>This class is not intended to be implemented by external APIs.</remarks>
	///
	[DataAccessApi]
	public abstract class DataAdapterSettingsPromptModel {
		/// <summary>
		/// Occurs when the selected values has been changed.
		/// </summary>
		public event EventHandler SelectedValuesChanged;

		/// <summary>
		///	Occurs when the attributes has been changed.
		/// </summary>
		public event EventHandler AttributesChanged;

		/// <summary>
		///	Validates the SelectedValues.
		/// </summary>
		/// <returns>A result, containing a boolean telling if it is valid or not, and a message if it is invalid.</returns>
		public virtual DataAdapterSettingsValidationResult Validate() {
			// The base class returns null, not a valid result, so callers must handle a null
			// result.
			return null;
		}

		/// <summary>
		/// Called when selected values has been changed i.e. the SelectedValuesChanged event is about to be raised.
		/// </summary>
		///
		/// <param name="e">The event data.</param>
		///
		protected virtual void OnSelectedValuesChanged(EventArgs e) {
			// The ?. operator skips raising the event when nobody has subscribed.
			this.SelectedValuesChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Called when selected attributes has been changed i.e. the AttributesChanged event is about to be raised.
		/// </summary>
		///
		/// <param name="e">The event data.</param>
		///
		protected virtual void OnAttributesChanged(EventArgs e) {
			this.AttributesChanged?.Invoke(this, e);
		}

		/// <summary>
		/// Gets the SelectedValues.
		/// </summary>
		public abstract NamedValues SelectedValues { get; }

		/// <summary>
		///	Gets the attributes of the PromptsModel.
		/// </summary>
		public abstract ReadOnlyAttributes Attributes { get; }
	}
}
