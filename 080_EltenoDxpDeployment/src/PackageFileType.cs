namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// The numeric values are spelled out; keep them fixed when adding members, since the enum may
	/// be stored or compared by number.
	/// </summary>
	internal enum PackageFileType
	{
		/// <summary>
		/// Not specified
		/// </summary>
		NotSpecified = 0,

		/// <summary>
		/// Is an assembly.
		/// </summary>
		Assembly = 1,

		/// <summary>
		/// Is a file.
		/// </summary>
		File = 2,

		/// <summary>
		/// Is a configuration file.
		/// </summary>
		ConfigurationFile = 3,

		/// <summary>
		/// Is a file referenced by the package.
		/// </summary>
		ReferencedFile = 4,

		/// <summary>
		/// Is a file referenced by the package which is contained in another package.
		/// </summary>
		ReferencedFileInOtherPackage = 5,

		/// <summary>
		/// Pkdesc reference.
		/// </summary>
		PkdescReference = 6
	}
}
