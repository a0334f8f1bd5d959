namespace Elteno.Dxp.Data.Adapters.TeradataAster
{
	using Elteno.Dxp.Data.Adapters.Internals;

	/// <summary>
	/// Data adapter builder for Teradata Aster
	/// </summary>
	internal sealed class TeradataAsterAdapterBuilder : DataAdapterBuilder<TeradataAsterAdapter>
	{
		/// <summary>
		/// Gets or sets the data source.
		/// </summary>
		/// <value>
		/// The data source.
		/// </value>
		public string Server { get; set; }
		
        /// <summary>
        /// Gets or sets the database.
        /// </summary>
        /// <value>
        /// The database.
        /// </value>
        public string Database { get; set; }

		/// <summary>
		/// Build typed core.
		/// </summary>
		/// <returns>Data adapter.</returns>
		protected override TeradataAsterAdapter BuildTypedCore()
		{
			// The adapter built here has no Port; the port is taken from a ":port" suffix on
			// Server or the default.
			return new TeradataAsterAdapter(this.Server, this.Database);
		}

		/// <summary>
		/// Loads the core.
		/// </summary>
		/// <param name="adapter">The adapter.</param>
		protected override void LoadCore(TeradataAsterAdapter adapter)
		{
			// Copies the adapter's values back for editing; Port is not carried over, so a rebuilt
			// adapter loses it.
			this.Server = adapter.Server;
			this.Database = adapter.Database;
		}
	}
}
