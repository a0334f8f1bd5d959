namespace Elteno.Dxp.Data.Adapters.Netezza {
	/// <summary>
	/// Helper-classen som provides for storage of constraints from the database metadata.
	/// </summary>
	internal sealed class RowModel {
		public string PKName { get; set; }

		public string Column { get; set; }

		public string Table { get; set; }

		public string Schema { get; set; }

		/// <summary>
		/// Position of the column within the key.
		/// </summary>
		public int SEQ { get; set; }
	}
}
