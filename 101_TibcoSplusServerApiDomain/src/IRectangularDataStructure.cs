/*
 * Describes table-shaped data: a name, attributes, row names, columns and row and column counts.
 * Dim and Dimnames can be read but not set.
 */
using System.Collections.Generic;

namespace Tibco.SplusServer.Api.Domain
{
	public interface IRectangularDataStructure
	{
		string Name { get; set; }

        List<Attr> Attrs { get; set; }

		RowNames RowNames { get; set; }

		List<Column> Columns { get; set; }

		int NumCols { get; set; }

		int NumRows { get; set; }

	    Vector Dim { get; }

	    List Dimnames { get; }
    }
}
