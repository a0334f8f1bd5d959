/*
 * Adds a data table's name to the document node wrapper, which also supplies ancestor and service
 * lookup for the table.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
	[DoNotUseOutsideAssembly]
	internal class EltenoDataTableWrapper : EltenoDocumentNodeWrapper, IEltenoDataTable
	{
		private readonly DataTable dataTable;

		public EltenoDataTableWrapper(DataTable dataTable) : base(dataTable)
		{
			this.dataTable = dataTable;
		}

		public string Name
		{
			get { return dataTable.Name; }
		}
	}
}
