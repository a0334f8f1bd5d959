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
		public static readonly TypeIdentifier SPlusExecutor = CreateEltenoTypeIdentifier("Elteno.SPlus.Executor", Properties.SFunctionExecutor_DisplayName, Properties.SFunctionExecutor_Description);

		/// <summary>
		///  S-plus script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="3.1" />
		[ApiVersion("3.1.0")]
		public static readonly TypeIdentifier SPlusScriptExecutor = CreateEltenoTypeIdentifier("Elteno.SPlusScript.Executor", Properties.SScriptExecutor_DisplayName, Properties.SScriptExecutor_Description);

		/// <summary>
		/// R function executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="3.1" />
		[ApiVersion("3.1.0")]
		public static readonly TypeIdentifier RExecutor = CreateEltenoTypeIdentifier("Elteno.R.Executor", Properties.RFunctionExecutor_DisplayName, Properties.RFunctionExecutor_Description);

		/// <summary>
		/// R script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="3.1" />
		[ApiVersion("3.1.0")]
		public static readonly TypeIdentifier RScriptExecutor = CreateEltenoTypeIdentifier("Elteno.RScript.Executor", Properties.RScriptExecutor_DisplayName, Properties.RScriptExecutor_Description);

		/// <summary>
		/// SAS script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="4.5" />
		[ApiVersion("4.5.0")]
		public static readonly TypeIdentifier SasScriptExecutor = CreateEltenoTypeIdentifier("Elteno.SasScript.Executor", Properties.SasScriptExecutor_DisplayName, Properties.SasScriptExecutor_Description);

		/// <summary>
		/// Matlab script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="4.5" />
		[ApiVersion("4.5.0")]
		public static readonly TypeIdentifier MatlabScriptExecutor = CreateEltenoTypeIdentifier("Elteno.MatlabScript.Executor", Properties.MatlabScriptExecutor_DisplayName, Properties.MatlabScriptExecutor_Description);

		/// <summary>
		/// DALDATRO script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="5.0" />
		[ApiVersion("5.0.0")]
		public static readonly TypeIdentifier DALDATROScriptExecutor = CreateEltenoTypeIdentifier("Elteno.SNextScript.Executor", Properties.DALDATROScriptExecutor_DisplayName, Properties.DALDATROScriptExecutor_Description);

		/// <summary>
		/// Python script executor type identifier
		/// </summary>
		/// <since internal="true" versionDocumentModel="10.9" />
		[ApiVersion("10.9.0")]
		public static readonly TypeIdentifier PythonScriptExecutor = CreateEltenoTypeIdentifier("Elteno.PythonScript.Executor", Properties.PythonScriptExecutor_DisplayName, Properties.PythonScriptExecutor_Description);

		#endregion

		#region Internal

		/// <summary>
		/// The identifiers in this region are internal, so they are kept out of the public API
		/// surface.
		/// </summary>
		internal static readonly TypeIdentifier InformationLinkExecutor = CreateEltenoTypeIdentifier("Elteno.InformationLink.Executor", Properties.InformationLinkExecutor_DisplayName, Properties.InformationLinkExecutor_Description);

		/// <summary>
		/// The import and in-database connector executors share one description resource and differ
		/// only in name and display name.
		/// </summary>
		internal static readonly TypeIdentifier ConnectorImportExecutor = CreateEltenoTypeIdentifier("Elteno.Connector.Import.Executor", Properties.ConnectorImportExecutor_DisplayName, Properties.ConnectorExecutor_Description);

		/// <summary>
		/// Each identifier name must be unique, because the executor registry keys its lookups by
		/// name and rejects a second registration under the same name.
		/// </summary>
		internal static readonly TypeIdentifier ConnectorInDbExecutor = CreateEltenoTypeIdentifier("Elteno.Connector.InDb.Executor", Properties.ConnectorInDbExecutor_DisplayName, Properties.ConnectorExecutor_Description);
		#endregion
	}
}
