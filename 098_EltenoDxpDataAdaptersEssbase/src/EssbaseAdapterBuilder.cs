/*
 * Collects Essbase connection options in a mutable builder. Configure sets every option in one
 * call. BuildCore packs the options into a new EssbaseConnectionSettings and wraps it in an
 * EssbaseAdapter. LoadCore goes the other way, copying an existing adapter's settings back into
 * the builder so they can be edited and rebuilt.
 */
using System.Diagnostics.Contracts;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Adapters.Essbase
{
	internal class EssbaseAdapterBuilder : DataAdapterBuilder
	{
		#region Properties

		public string ServerAddress { get; private set; }
		/// <summary>
		/// Unlike the other options, this one has a public setter, so it can be changed after
		/// Configure or Load without resetting the rest.
		/// </summary>
		public bool IntegratedAuthenticationMode { get; set; }
		public string ApplicationName { get; private set; }
		public string CubeName { get; private set; }
		public bool UseAliases { get; private set; }
		public string AliasTableName { get; private set; }
		public bool UseBothMemberNameAndAliasInDisplayName { get; private set; }
		public string MemberDisplayFormatString { get; private set; }
		public string DesignatedAccountDimension { get; private set; }
		public int OperationTimeout { get; private set; }
		internal bool AllowMdxAggregation { get; private set; }

		#endregion

		#region Setup/Load methods

		public void Configure(string serverAddress, bool integratedAuthentication, string applicationName, string cubeName, bool useAliases, string aliasTableName, bool useBothMemberNameAndAliasInDisplayName, string memberDisplayFormatString, string designatedAccountDimension, int operationTimeout, bool allowMdxAggregation)
		{
			ServerAddress = serverAddress;
			IntegratedAuthenticationMode = integratedAuthentication;
			ApplicationName = applicationName;
			CubeName = cubeName;
			UseAliases = useAliases;
			AliasTableName = aliasTableName;
			UseBothMemberNameAndAliasInDisplayName = useBothMemberNameAndAliasInDisplayName;
			MemberDisplayFormatString = memberDisplayFormatString;
			// A null account dimension becomes an empty string, while the other strings are kept
			// as given, including null.
			DesignatedAccountDimension = designatedAccountDimension ?? string.Empty;
			OperationTimeout = operationTimeout;
			AllowMdxAggregation = allowMdxAggregation;
		}

		#endregion

		#region Abstract implementations

		protected override DataAdapter BuildCore()
		{
			// The arguments are positional and must follow the order of the
			// EssbaseConnectionSettings constructor's parameters; several strings and bools sit
			// next to each other and could be swapped without a compile error.
			var connSettings = new EssbaseConnectionSettings(ServerAddress, IntegratedAuthenticationMode, ApplicationName, CubeName, UseAliases, AliasTableName, UseBothMemberNameAndAliasInDisplayName, MemberDisplayFormatString, DesignatedAccountDimension, OperationTimeout, AllowMdxAggregation);
			return new EssbaseAdapter(connSettings);
		}

		protected override void LoadCore(DataAdapter adapter)
		{
			// The cast throws InvalidCastException for any adapter that is not an EssbaseAdapter.
			Load((EssbaseAdapter)adapter);
		}

		#endregion

		private void Load(EssbaseAdapter adapter)
		{
			// Requires adapter.ConnectionSettings to be non-null, which is not the case for an
			// adapter read from XML that lacks a settings element.
			ServerAddress = adapter.ConnectionSettings.ServerAddress;
			IntegratedAuthenticationMode = adapter.ConnectionSettings.IntegratedAuthenticationMode;
			ApplicationName = adapter.ConnectionSettings.ApplicationName;
			CubeName = adapter.ConnectionSettings.CubeName;
			UseAliases = adapter.ConnectionSettings.UseAliases;
			AliasTableName = adapter.ConnectionSettings.AliasTableName;
			UseBothMemberNameAndAliasInDisplayName = adapter.ConnectionSettings.UseBothMemberNameAndAliasInDisplayName;
			MemberDisplayFormatString = adapter.ConnectionSettings.MemberDisplayFormatString;
			DesignatedAccountDimension = adapter.ConnectionSettings.DesignatedAccountDimension;
			OperationTimeout = adapter.ConnectionSettings.OperationTimeout;
			AllowMdxAggregation = adapter.ConnectionSettings.AllowMdxAggregation;
		}
	}
}
