using System;

namespace Elteno.Dxp.Shared
{
	/// <summary>
	/// The action API capability that a member requires, as bit flags: a modification that declares
	/// any bit of the requirement may call it, and <see cref="None"/> is met by none.
	/// </summary>
	[Flags]
	public enum ActionModCapability
	{
		None = 0,
		Basic = 1 << 0,
		Read = 1 << 1,
		ReadOnly = 1 << 2,
		Informational = 1 << 3,
		Functional = 1 << 4,
		DataAndState = 1 << 5,
		Clientside = 1 << 6,
		Local = 1 << 7,
		GuiThread = 1 << 8,
		NoFileSystemIO = 1 << 9,
		ProgrammingAccess = 1 << 10,
		Extends = 1 << 11,
		Public = 1 << 12,
		NotActionable = 1 << 13,
		NotApplicable = 1 << 14,
		NotSafe = 1 << 15,
		Unsupported = 1 << 16,
		Never = 1 << 17
	}
}
