using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// The different name conflict strategies available.
	/// </summary>
	[ApiVersion("3.3.0")]
	public enum NameConflictStrategy
	{
		/// <summary>
		/// Throw an exception if a name conflict is registred.
		/// </summary>
		[ApiVersion("3.3.0")]
		ThrowException,
		/// <summary>
		/// Create a unique name by letting the system add a suffix to the given name.
		/// </summary>
		/// <example>
		/// If the name "MyColumn" is taken, the created column name will be "MyColumn2".
		/// </example>
		[ApiVersion("3.3.0")]
		CreateUniqueName,
		/// <summary>
		/// Ignore the name. No validation, uniqueness, trimming or anything like that will happen.
		/// </summary>
		[ApiVersion("3.3.0")]
		Ignore,
		/// <summary>
		/// Replaces all elements with this name. Use with caution, since this option can worse case scenario wipe out entire Data Model folders.
		/// </summary>
		[ApiVersion("3.3.0")]
		Replace
	}
}
