using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	/// <summary>
	/// CurrentTime and CurrentUser were added at version 36 and must stay last.
	/// </summary>
	[PersistenceVersion(version: 36, fileReadCompatibilityFromVersion: 0)]
	[PersistenceCompatibilityTypeAdded(typeCompatibilityInclusiveVersion: 33, fileReadCompatibilityFromVersion: 0)]
	[PersistenceCompatibilityEnumValueAdded(typeCompatibilityInclusiveVersion: 36, fileReadCompatibilityFromVersion: 0, enumValueName: "CurrentTime")]
	[PersistenceCompatibilityEnumValueAdded(typeCompatibilityInclusiveVersion: 36, fileReadCompatibilityFromVersion: 0, enumValueName: "CurrentUser")]
	[Serializable]
	internal enum PredefinedMarginTextDecoration
	{
		None,
		CurrentDate,
		PageNumber,
		PageNumberOfTotal,
		PageTitle,
		ReportTitle,
		FilterSettings,
		SectionTitle,
		Repeater,
		FilterRepeater,
		BookmarkRepeater,
		DefaultFooter,
		/// <summary>
		/// New values go at the end so stored values keep their meaning.
		/// </summary>
		CurrentTime,
		CurrentUser
	}
}
