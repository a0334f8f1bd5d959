using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

using Properties = Elteno.Dxp.Data.Properties.Resources;

namespace Elteno.Dxp.Data.DataFunctions {
	/// <summary>
	/// Defines Elteno built-in type identifiers for data function executors.
	/// </summary>
	/// <since internal="true" versionDocumentModel="3.1" />
	[ApiVersion("3.1.0")]
	public sealed class DataFunctionExecutorTypeIdentifiers : TypeIdentifiers {
		/// <summary>
		/// The constructor is private so the class is never instantiated; it only holds the static
		/// identifiers below.
		/// </summary>
		private DataFunctionExecutorTypeIdentifiers() {
		}

		#region Public

		/// <summary>
		/// S-function executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="3.1"/>
		[ApiVersion("3.1.0")]
		public static readonly TypeIdentifier SPlusExecutor = CreateEltenoTypeIdentifier("Elteno.SPlus.Executor", Properties.Resources.SFunctionExecutor_DisplayName, Properties.Resources.SFunctionExecutor_Description);

		/// <summary>
		///  S-plus script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="3.1" />
		[ApiVersion("3.1.0")]
		public static readonly TypeIdentifier SPlusScriptExecutor = CreateEltenoTypeIdentifier("Elteno.SPlusScript.Executor", Properties.Resources.SScriptExecutor_DisplayName, Properties.Resources.SScriptExecutor_Description);

		/// <summary>
		/// R function executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="3.1" />
		[ApiVersion("3.1.0")]
		public static readonly TypeIdentifier RExecutor = CreateEltenoTypeIdentifier("Elteno.R.Executor", Properties.Resources.RFunctionExecutor_DisplayName, Properties.Resources.RFunctionExecutor_Description);

		/// <summary>
		/// R script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="3.1" />
		[ApiVersion("3.1.0")]
		public static readonly TypeIdentifier RScriptExecutor = CreateEltenoTypeIdentifier("Elteno.RScript.Executor", Properties.Resources.RScriptExecutor_DisplayName, Properties.Resources.RScriptExecutor_Description);

		/// <summary>
		/// SAS script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="4.5" />
		[ApiVersion("4.5.0")]
		public static readonly TypeIdentifier SasScriptExecutor = CreateEltenoTypeIdentifier("Elteno.SasScript.Executor", Properties.Resources.SasScriptExecutor_DisplayName, Properties.Resources.SasScriptExecutor_Description);

		/// <summary>
		/// Matlab script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="4.5" />
		[ApiVersion("4.5.0")]
		public static readonly TypeIdentifier MatlabScriptExecutor = CreateEltenoTypeIdentifier("Elteno.MatlabScript.Executor", Properties.Resources.MatlabScriptExecutor_DisplayName, Properties.Resources.MatlabScriptExecutor_Description);

		/// <summary>
		/// DALDATRO script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="5.0" />
		[ApiVersion("5.0.0")]
		public static readonly TypeIdentifier DALDATROScriptExecutor = CreateEltenoTypeIdentifier("Elteno.SNextScript.Executor", Properties.Resources.DALDATROScriptExecutor_DisplayName, Properties.Resources.DALDATROScriptExecutor_Description);

		/// <summary>
		/// Python script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="10.9" />
		[ApiVersion("10.9.0")]
		public static readonly TypeIdentifier PythonScriptExecutor = CreateEltenoTypeIdentifier("Elteno.PythonScript.Executor", Properties.Resources.PythonScriptExecutor_DisplayName, Properties.Resources.PythonScriptExecutor_Description);

		#endregion

		#region Internal

		/// <summary>
		/// The identifiers in this region are internal, so they are kept out of the public API
		/// surface.
		/// </summary>
		internal static readonly TypeIdentifier InformationLinkExecutor = CreateEltenoTypeIdentifier("Elteno.InformationLink.Executor", Properties.Resources.InformationLinkExecutor_DisplayName, Properties.Resources.InformationLinkExecutor_Description);

		/// <summary>
		/// The import and in-database connector executors share one description resource and differ
		/// only in name and display name.
		/// </summary>
		internal static readonly TypeIdentifier ConnectorImportExecutor = CreateEltenoTypeIdentifier("Elteno.Connector.Import.Executor", Properties.Resources.ConnectorImportExecutor_DisplayName, Properties.Resources.ConnectorExecutor_Description);

		/// <summary>
		/// Each identifier name must be unique, because the executor registry keys its lookups by
		/// name and rejects a second registration under the same name.
		/// </summary>
		internal static readonly TypeIdentifier ConnectorInDbExecutor = CreateEltenoTypeIdentifier("Elteno.Connector.InDb.Executor", Properties.Resources.ConnectorInDbExecutor_DisplayName, Properties.Resources.ConnectorExecutor_Description);
		#endregion
	}
}
