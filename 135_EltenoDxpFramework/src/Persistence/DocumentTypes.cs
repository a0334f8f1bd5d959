using System;

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Bit flags. All equals 0x3F, so a new type must also be added to All.
	/// </summary>
	[Flags]
	enum DocumentTypes
	{
		Analysis = 0x01,
		Template = 0x02,
		Mod = 0x4,
		Guide = 0x8,
		Data = 0x10,
		Other = 0x20,
		All = Analysis | Template | Mod | Guide | Data | Other
	}
}
