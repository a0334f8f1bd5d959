namespace Elteno.Dxp.Shared
{
	/// <summary>
	/// The review status of a member that a modification may call, as given to
	/// <see cref="ActionModsApiAttribute"/>. Only <see cref="Approved"/>,
	/// <see cref="AutoApprovedType"/> and <see cref="AutoApprovedSerialization"/> approve (from the
	/// attribute's version on), <see cref="Removed"/> approves up to the removal version, and the
	/// rejecting statuses never approve.
	/// </summary>
	public enum ActionModsApproval
	{
		Approved,
		AutoApprovedType,
		AutoApprovedSerialization,
		Removed,
		Rejected,
		NotApplicable,
		BaseTypeBlackListed,
		AutoRejectedBlackList,
		Investigate,
		AllowedAsIs,
		ApiApproved,
		Beta,
		Default,
		Deprecated,
		Excluded,
		InternalOnly,
		ModifiesContext,
		NeedsReview,
		NotAllowed,
		NotApproved,
		NotExposedToScripting,
		NotRequired,
		Partial,
		Prohibited,
		Recalculation,
		Restricted,
		SameAsType,
		Scripting,
		Unclassified,
		Unreviewed,
		Unsafe,
		WebPlayerCompatible
	}
}
