namespace Elteno.Dxp.Framework.SignatureTrust
{
	/// <summary>
	/// Immutable description of the trust in one author as shown to the user.
	/// </summary>
	internal sealed class AuthorTrustInfo
	{
		public AuthorTrustInfo(bool isTrusted, bool canToggleTrust, string detailedMessage, string? canNotToggleTrustMessage)
		{
			IsTrusted = isTrusted;
			CanToggleTrust = canToggleTrust;
			DetailedMessage = detailedMessage;
			CanNotToggleTrustMessage = canNotToggleTrustMessage;
		}

		public bool IsTrusted { get; }

		public bool CanToggleTrust { get; }

		public string DetailedMessage { get; }

		public string? CanNotToggleTrustMessage { get; }
	}
}
