using System;

namespace Elteno.Dxp.Data.Access {
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Represents an result when validating a SettingsPromptsModel.
	/// </summary>
	///
	/// <remarks>This class is not intended to be implemented by external APIs.</remarks>
	///
	[DataAccessApi]
	public sealed class DataAdapterSettingsValidationResult : EventArgs {
		/// <summary>
		/// Constructor for the ValidationResult
		/// </summary>
		/// <param name="isValid">true if it is valid</param>
		/// <param name="message">message to show if it a message is present</param>
		public DataAdapterSettingsValidationResult(bool isValid, string message) {
			this.IsValid = isValid;
			// A null message is stored as the empty string, so Message is never null.
			this.Message = message ?? string.Empty;
		}

		/// <summary>
		/// Gets the Message.
		/// </summary>
		public string Message { get; }

		/// <summary>
		/// Gets the IsValid flag.
		/// </summary>
		public bool IsValid { get; }
	}
}
