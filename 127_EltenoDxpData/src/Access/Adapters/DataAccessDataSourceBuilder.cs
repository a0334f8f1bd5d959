/*
 * Mutable counterpart of a data source. It copies the description and link into a settings builder
 * and the library item into a settable field, and Build assembles a new data source from their
 * current values.
 */
namespace Elteno.Dxp.Data.Access.Adapters
{
	#region Namespaces.

	using Elteno.Dxp.Framework.Library;

	#endregion

	internal class DataAccessDataSourceBuilder
	{
		private readonly DataAccessDataSourceSettingsBuilder settingsBuilder;
		private DataAccessLibraryItem libraryItem;

		public DataAccessDataSourceBuilder(DataAccessDataSource dataSource)
		{
			this.settingsBuilder =
				new DataAccessDataSourceSettingsBuilder(
					dataSource.Description,
					dataSource.DataSourceLink);

			this.libraryItem = dataSource.LibraryItem;
		}

		public DataAccessDataSourceSettingsBuilder SettingsBuilder
		{
			get { return this.settingsBuilder; }
		}

		public DataAccessLibraryItem LibraryItem
		{
			get { return this.libraryItem; }

			set { this.libraryItem = value; }
		}

		/// <summary>
		/// Each call creates a new instance from the builder's state at that moment.
		/// </summary>
		public DataAccessDataSource Build()
		{
			return new DataAccessDataSource(
				this.settingsBuilder.Description,
				this.libraryItem,
				this.settingsBuilder.DataSourceLink);
		}
	}
}
