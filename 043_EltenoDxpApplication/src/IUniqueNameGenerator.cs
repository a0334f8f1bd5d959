namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A service that hands out names that are unique among the names of a collection
	/// (page titles, filter names), got with <c>GetService&lt;IUniqueNameGenerator&gt;()</c>.
	/// </summary>
	internal interface IUniqueNameGenerator
	{
		/// <summary>
		/// Gets the suggested name, or a variant of it that no item of the collection has.
		/// </summary>
		string GenerateUniqueName(string suggestedName);

		/// <summary>
		/// Tells whether no item of the collection has the name.
		/// </summary>
		bool IsUnique(string name);

		/// <summary>
		/// Gets a unique name for an item renamed from <paramref name="originalName"/>: the
		/// suggested name, or a variant of it, where the item's own current name counts as free.
		/// </summary>
		string RenameUniqueName(string originalName, string suggestedName);
	}
}
