namespace Elteno.Dxp.Data.Build
{
	/// <summary>
	/// Constants used by the code-analysis suppressions of this assembly.
	/// </summary>
	internal static class Constants
	{
		/// <summary>
		/// The justification given for suppressions that were reviewed and accepted.
		/// </summary>
		internal const string FxCopJustification = "Reviewed and accepted.";
	}
}
