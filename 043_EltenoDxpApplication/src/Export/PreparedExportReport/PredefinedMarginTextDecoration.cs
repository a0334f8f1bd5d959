/*
 * Ready-made texts for page margins, such as the date, page numbers, titles, filter settings and
 * repeaters. CurrentTime and CurrentUser come last, so the serialized numbers of earlier members
 * stay unchanged; adding new members at the end preserves this.
 */
using System;

using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Export.PreparedExportReport
{
	[PersistenceVersion(36, 0)]
	[PersistenceCompatibilityTypeAdded(33, 0)]
	[PersistenceCompatibilityEnumValueAdded(36, 0, "CurrentTime")]
	[PersistenceCompatibilityEnumValueAdded(36, 0, "CurrentUser")]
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
		CurrentTime,
		CurrentUser
	}
}
