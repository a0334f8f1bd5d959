using System;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Describes the type of an extension package.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1036", Justification = "Reviewed ok.")]
	internal class PackageType
	{
		/// <summary>
		/// Instances exist only as the three static values, so reference equality is sufficient
		/// when comparing types.
		/// </summary>
		private readonly string type;

		private readonly bool hasClientModule;

		private static readonly PackageType setupLauncher = new PackageType("SetupLauncher", false);

		private static readonly PackageType installer = new PackageType("Installer", false);

		private static readonly PackageType module = new PackageType("Module", true);

		/// <summary>
		/// Private so Parse and the Get methods are the only sources, which keeps the set closed.
		/// </summary>
		private PackageType(string type, bool hasClientModule) {
			this.type = type;
			this.hasClientModule=hasClientModule;
		}

		/// <summary>
		/// A value indicating whether this type can have a client module config.
		/// </summary>
		public bool HasClientModule => hasClientModule;

		/// <summary>
		/// A package that will launch an external setup program.
		/// </summary>
		/// <returns></returns>
		public static PackageType GetSetupLauncher()
		{
			return setupLauncher;
		}

		/// <summary>
		/// A regular extension package.
		/// </summary>
		/// <returns></returns>
		public static PackageType GetModule()
		{
			return module;
		}

		/// <summary>
		/// Gets a <see cref="PackageType"/> by using the name of the <see cref="PackageType"/>.
		/// </summary>
		/// <param name="type"></param>
		/// <returns></returns>
		public static PackageType Parse(string type)
		{
			// Matching is exact and case-sensitive, so "module" throws; the accepted names equal
			// ToString output, which lets Write and Parse round-trip.
			if(type == "SetupLauncher")
			{
				return setupLauncher;
			}
			if(type == "Module")
			{
				return module;
			}
			if(type == "Installer")
			{
				return installer;
			}
			throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Unknown type '{0}'.", type));
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			return type;
		}
	}
}
