namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// The kinds of elements in a data model.
	/// </summary>
	internal enum ElementType
	{
		/// <summary>
		/// Kinds of data model element; the order of members sets their numeric values.
		/// </summary>
		DataSource,
		Folder,
		Column,
		Filter,
		Join,
		Procedure,
		InformationLink
	}
}
