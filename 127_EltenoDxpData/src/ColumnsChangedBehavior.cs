namespace Elteno.Dxp.Data
{
	using System;

	/// <summary>
	/// Describes how product should respond when data changes and there are
	/// columns in the resulting result-set that were not predicted.
	/// </summary>
	[Flags]
	internal enum ColumnsChangedBehavior
	{
		/// <summary>
		/// No change.
		/// </summary>
		None = 0,

		/// <summary>
		/// Extra columns in the new result set should be renamed to match the predicted columns.
		/// </summary>
		RenameColumnsToMatchProducer = 1,

		/// <summary>
		/// Reorders the columns to match the prediction.
		/// </summary>
		ReorderColumnsToMatchProducer = 2,

		/// <summary>
		/// Prompt for behavior if we cannot match the new columns.
		/// </summary>
		PromptForMatchIfNeeded = 4,
	}
}
