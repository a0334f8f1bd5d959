using System;

namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	/// <summary>
	/// Data storage holding the current state of the <see cref="InstallerBuilderWindow"/>.
	/// </summary>
	sealed class InstallerBuilderModel
	{
		/// <summary>
		/// Instantiates a new <see cref="InstallerBuilderModel"/>.
		/// </summary>
		internal InstallerBuilderModel()
		{
			// Empty means the tools were not located; the window overwrites this with the search
			// result right after construction. EpmOracleHomeDirectory and MsiFileName start as
			// null, and the steps treat that like empty.
			WixExecutablesDirectory = string.Empty;

			ProductName = Properties.Resources.ProductName;
			ProductVersion = string.Empty;
			// Defaults to the current Windows user name until the user enters another publisher.
			Publisher = Environment.UserName;
		}

		/// <summary>
		/// The path to the WIX executables. It points to the "bin" folder within the WIX directory. Use <c> WixToolset.IsWixExecutablesDirectory </c> to check whether the path is valid or not.
		/// </summary>
		internal string WixExecutablesDirectory { get; set; }

		/// <summary>
		/// The path to the folder containing 'bin' directory of the Oracle Essbase Client installation.
		/// </summary>
		internal string EpmOracleHomeDirectory { get; set; }

		/// <summary>
		/// The location of the MSI-file.
		/// </summary>
		internal string MsiFileName { get; set; }

		/// <summary>
		/// The product name input by the user.
		/// </summary>
		internal string ProductName { get; set; }

		/// <summary>
		/// The product's version information input by the user.
		/// </summary>
		internal string ProductVersion { get; set; }

		/// <summary>
		/// The product's publisher information input by the user.
		/// </summary>
		internal string Publisher { get; set; }
	}
}
