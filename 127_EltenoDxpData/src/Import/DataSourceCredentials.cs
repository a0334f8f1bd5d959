/*
 * Holds the details about logging in to one data source: its name, a user-name-enabled flag, a
 * starting user name and an error message, plus a user name and password set later through
 * setters. The class is marked serializable, so every field, password included, is part of its
 * serialized form.
 */
namespace Elteno.Dxp.Data.Import
{
	using System;

	/// <summary>
	/// Stores structured object of data source credentials.
	/// </summary>
	[Serializable]
	internal class DataSourceCredentials
	{
		private readonly string dataSourceName;
		private readonly string initialUserName;
		private readonly bool userNameEnabled;

		/// <summary>
		/// Starts null and is not filled from initialUserName, which is kept apart.
		/// </summary>
		private string userName;

		private string password;
		private string errorMessage;

		/// <summary>
		/// Uses an empty error message.
		/// </summary>
		public DataSourceCredentials(string dataSourceName, bool userNameEnabled, string initialUserName)
			: this(dataSourceName, userNameEnabled, initialUserName, string.Empty)
		{
		}

		public DataSourceCredentials(string dataSourceName, bool userNameEnabled, string initialUserName, string errorMessage)
		{
			this.dataSourceName = dataSourceName;
			this.initialUserName = initialUserName;
			this.userNameEnabled = userNameEnabled;
			this.errorMessage = errorMessage;
		}

		public string UserName
		{
			get { return this.userName; }
			set { this.userName = value; }
		}

		public string Password
		{
			get { return this.password; }
			set { this.password = value; }
		}

		public bool UserNameEnabled
		{
			get { return this.userNameEnabled; }
		}

		public string DataSourceName
		{
			get { return this.dataSourceName; }
		}

		public string InitialUserName
		{
			get { return this.initialUserName; }
		}

		public string ErrorMessage { get { return this.errorMessage; } }
	}
}
