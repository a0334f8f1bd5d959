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
		InformationLink,
		/// <summary>Any data model element (columns, filters, joins, procedures, information links).</summary>
		Element,
		/// <summary>A relation between tables.</summary>
		Relation,
		/// <summary>A key of a table.</summary>
		Key,
		/// <summary>A join path.</summary>
		Path,
		/// <summary>A property.</summary>
		Property,
		/// <summary>A view.</summary>
		View,
		/// <summary>A custom (query defined) table.</summary>
		CustomTable,
		/// <summary>A named parameter.</summary>
		NamedParameter,
		/// <summary>A reference to a named parameter.</summary>
		NamedParameterReference,
		/// <summary>A data source table.</summary>
		Table,
		/// <summary>A reference to a data source table.</summary>
		TableReference,
		/// <summary>Another name of <see cref="Table"/>.</summary>
		DataSourceTable = Table
	}
}
