/*
 * Shared mutable state for the installer-building wizard. The window creates one instance and
 * passes it to every step, and each step reads and writes the fields it collects.
 */
namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
	using System;
	using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Properties;

	internal sealed class InstallerBuilderModel
	{
		/// <summary>
		/// The product name comes from resources and the publisher from the current Windows user
		/// name. MsiFileName and DefaultProductVersion start as null.
		/// </summary>
		internal InstallerBuilderModel()
		{
			this.WixExecutablesDirectory = String.Empty;

			this.IsNwRfcSdkSarFile = false;
			this.NwRfcSdkFileName = String.Empty;
			this.SapcarFileName = String.Empty;

			this.ProductName = Resources.ProductName;
			this.ProductVersion = String.Empty;
			this.Publisher = Environment.UserName;
		}

		internal string WixExecutablesDirectory
		{
			get;
			set;
		}

		internal string MsiFileName
		{
			get;
			set;
		}

		internal bool IsNwRfcSdkSarFile
		{
			get;
			set;
		}

		internal string NwRfcSdkFileName
		{
			get;
			set;
		}

		internal string SapcarFileName
		{
			get;
			set;
		}

		internal string ProductName
		{
			get;
			set;
		}

		internal string DefaultProductVersion
		{
			get;
			set;
		}

		internal string Publisher
		{
			get;
			set;
		}

		internal string ProductVersion
		{
			get;
			set;
		}
	}
}
