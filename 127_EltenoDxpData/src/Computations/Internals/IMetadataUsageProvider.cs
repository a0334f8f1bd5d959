/*
 * Lists the names of the column properties and data table properties that an object reads.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Computations.Internals
{
	internal interface IMetadataUsageProvider
	{
		IList<string> ColumnPropertiesUsed { get; }

		IList<string> DataTablePropertiesUsed { get; }
	}
}
