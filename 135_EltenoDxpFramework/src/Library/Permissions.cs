/*
 * Library permission bits with named levels, and a combinable feature set.
 */
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Framework.Library
{
	[Flags]
	enum Permissions
	{
		None = 0,
		Read = 0x1,
		Write = 0x2,
		Owner = 0x4,
		Execute = 0x8,

		/// <summary>Levels the library dialogs grant; each level holds the one below it.</summary>
		View = Read,
		AccessRead = Read,
		Browse = Read | Execute,
		Modify = Browse | Write,
		/// <summary>
		/// Full is Read | Execute | Write | Owner, which is 0xF.
		/// </summary>
		Full = Modify | Owner,
		/// <summary>
		/// Administer is Owner alone, 0x4.
		/// </summary>
		Administer = Owner,
	}

	/// <summary>
	/// Ten single-bit flags, 0x1 through 0x200, so any of them can be combined.
	/// </summary>
	[Flags]

	enum MelbeNoLinkFeatures

	{
		None = 0x0,
		Server = 0x1,
		InformationLink = 0x2,
		Analysis = 0x4,
		Search = 0x8,
		Bookmark = 0x10,
		ConfigurationBlock = 0x20,
		OrderBy = 0x40,
		MaxResult = 0x80,
		SortDirection = 0x100,
		SearchIn = 0x200
	}
}
