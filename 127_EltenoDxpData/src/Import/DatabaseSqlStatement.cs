using System;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// Callback enabled model for the database sql statement.
	/// </summary>
	[Serializable]
	internal sealed class DatabaseSqlStatement : ICallbackEnabledPromptModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseSqlStatement"/> class.
		/// </summary>
		/// <param name="providerManager"></param>
		public DatabaseSqlStatement(IDataProviderManager providerManager)
		{
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("providerManager", providerManager);
			this.providerManager = providerManager;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DatabaseSqlStatement"/> class.
		/// </summary>
		public DatabaseSqlStatement()
		{
			// The provider manager is set later, through SetCallbacks.
			this.providerManager = null;
		}

		/// <summary>
		/// Gets the provider manager.
		/// </summary>
		/// <value>The provider manager.</value>
		public IDataProviderManager ProviderManager
		{
			get { return providerManager; }
		}

		/// <summary>
		/// Gets or sets the SQL statement.
		/// </summary>
		/// <value>The SQL statement.</value>
		public string SqlStatement
		{
			get { return sqlStatement; }
			set { sqlStatement = value; }
		}

		/// <summary>
		/// Gets or sets the name of the data source.
		/// </summary>
		/// <value>The name of the data source.</value>
		public string DataSourceName
		{
			get { return dataSourceName; }
			set { dataSourceName = value; }
		}

		void ICallbackEnabledPromptModel.SetCallbacks(IPromptModelCallbacks callbacks)
		{
			// An existing provider manager is kept. A deserialized instance has none, since the
			// field is not serialized, so it gets an out-of-process one here.
			if (providerManager == null)
				providerManager = new OutOfProcessDataProviderManager(callbacks.Invoke); 
		}

		private string sqlStatement;
		private string dataSourceName;

		[NonSerialized] 
		private IDataProviderManager providerManager;
	}
}
