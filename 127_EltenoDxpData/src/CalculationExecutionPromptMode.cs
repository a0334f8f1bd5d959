namespace Elteno.Dxp.Data
{
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Defines whether the user should be prompted when a calculation is executed.
	/// </summary>
	[ApiVersion("2.0")]
	public enum CalculationExecutionPromptMode
	{
		/// <summary>
		/// Always prompt.
		/// </summary>
		[ApiVersion("2.0")]
		Always = 0,

		/// <summary>
		/// Never prompt.
		/// </summary>
		[ApiVersion("2.0")]
		Never = 1
	}
}
