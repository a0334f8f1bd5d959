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
		/// <summary>A text data file in the Stdf format.</summary>
		Stdf = 0x40,
		/// <summary>A JSON data file.</summary>
		Json = 0x80,
		/// <summary>A Cxd data file.</summary>
		Cxd = 0x100,
		/// <summary>A Ddf file.</summary>
		Ddf = 0x200,
		/// <summary>A file that holds a scripted data connection.</summary>
		ScriptedDataConnection = 0x400,
		All = Analysis | Template | Mod | Guide | Data | Other | Stdf | Json | Cxd | Ddf | ScriptedDataConnection
	}
}
