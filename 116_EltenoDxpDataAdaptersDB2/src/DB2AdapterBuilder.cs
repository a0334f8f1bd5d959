namespace Elteno.Dxp.Data.Adapters.DB2
{
	using Elteno.Dxp.Data.Adapters.Internals;

	/// <summary>
	/// Serves as a builder class for DB2Adapter instances.
	/// </summary>
	/// <remarks>
	/// Typically used in dialogs where user input during database browsing builds up
	/// information needed to connect to a database through a DB2Adapter.
	/// </remarks>
	internal sealed class DB2AdapterBuilder : DataAdapterBuilder<DB2Adapter>
	{
#pragma warning disable 1591
		public string Database { get; set; }

		public string DataSource { get; set; }
#pragma warning restore 1591

		/// <summary>
		/// Database and DataSource are passed as they stand, so null values are not checked here.
		/// </summary>
		protected override DB2Adapter BuildTypedCore()
		{
			return new DB2Adapter(this.Database, this.DataSource);
		}

		/// <summary>
		/// Copies the adapter's values back so a dialog can edit an existing adapter and build a
		/// new one from it.
		/// </summary>
		protected override void LoadCore(DB2Adapter adapter)
		{
			this.Database = adapter.Database;
			this.DataSource = adapter.DataSource;
		}
	}
}
