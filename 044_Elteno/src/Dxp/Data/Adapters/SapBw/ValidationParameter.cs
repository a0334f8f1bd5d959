/*
 * Carries a member caption and unique name, turning null, empty or whitespace-only input into null
 * so users need test only for null.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw
{
	internal sealed class ValidationParameter
	{
		public ValidationParameter(string memberCaption, string memberUniqueName)
		{
			this.MemberCaption = string.IsNullOrWhiteSpace(memberCaption) ? null : memberCaption;
			this.MemberUniqueName = string.IsNullOrWhiteSpace(memberUniqueName) ? null : memberUniqueName;
		}

		public string MemberCaption { get; private set; }

		public string MemberUniqueName { get; private set; }
	}
}
