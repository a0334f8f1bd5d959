namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// The kinds of per-process temporary folders; each name is the prefix of its folder, which
	/// is how the cleanup recognizes folders left by dead processes.
	/// </summary>
	internal enum TempFolderTypes
	{
		Misc,
		Data,
		DocumentModel,
		EmbeddedResources,
		Subprocess
	}
}
