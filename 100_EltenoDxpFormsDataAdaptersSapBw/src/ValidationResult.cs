namespace Elteno.Dxp.Forms.Data.Adapters.SapBw
{
	using System.Collections.Generic;

	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Adapters.SapBw;

	/// <summary>
	/// What the background validation of manually entered member values hands back to a variable
	/// dialog: either the members each entered value matched (by entered value), or the error.
	/// </summary>
	internal sealed class ValidationResult
	{
		public ValidationResult(IDictionary<string, IList<MemberVariableValue>> result)
		{
			this.Result = result;
		}

		public ValidationResult(DataAdapterMethodError error)
		{
			this.Error = error;
		}

		/// <summary>
		/// Gets the matched members by entered value, or null when validation failed.
		/// </summary>
		public IDictionary<string, IList<MemberVariableValue>> Result { get; }

		/// <summary>
		/// Gets the error, or null when validation succeeded.
		/// </summary>
		public DataAdapterMethodError Error { get; }
	}
}
