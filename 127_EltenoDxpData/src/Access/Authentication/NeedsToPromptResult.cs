namespace Elteno.Dxp.Data.Access.Authentication
{
	/// <summary>
	/// Result when checking if any credentials are available without prompting.
	/// </summary>
	internal sealed class NeedsToPromptResult
	{
		/// <summary>
		/// True if the user wants to be prompted with UI.
		/// </summary>
		internal bool NeedsToPrompt { get; }

		/// <summary>
		/// True if this is a consent dialog and the user has consented.
		/// </summary>
		internal bool Consent { get; }

		/// <summary>
		/// Consent defaults to false for ordinary credential prompts.
		/// </summary>
		public NeedsToPromptResult(bool needsToPrompt) : this(needsToPrompt, false)
		{
		}

		public NeedsToPromptResult(bool needsToPrompt, bool consent)
		{
			this.NeedsToPrompt = needsToPrompt;
			this.Consent = consent;
		}
	}
}
