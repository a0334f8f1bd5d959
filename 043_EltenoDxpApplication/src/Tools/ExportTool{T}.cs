using System.Collections.Generic;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Tools
{
	/// <summary>
	/// A tool that exports a document node (a document, page or visualization) into an
	/// <see cref="ExportResult"/>; it is listed under the menu category "Export".
	/// </summary>
	/// <typeparam name="TContext">The kind of node the tool exports.</typeparam>
	[ApiVersion("2.0")]
	public abstract class ExportTool<TContext> : Tool<TContext>, IExportTool where TContext : DocumentNode
	{
		internal ExportTool(ILicensedFeature requiredLicense)
			: base(requiredLicense, MenuCategory.Export)
		{
		}

		/// <summary>
		/// Whether the menu shows the tool's image for the light theme; false by default.
		/// </summary>
		internal virtual bool UseLightTheme => false;

		string IExportTool.MenuText => MenuText;

		string IExportTool.ProgressDescription => ProgressDescription;

		string IExportTool.ProgressTitle => ProgressTitle;

		bool IExportTool.AllowsDocumentModification => GetAllowsDocumentModificationCore();

		/// <summary>
		/// Exports the node into the result, yielding the prompt models (settings to fill in,
		/// errors to show) the caller answers as the export goes on.
		/// </summary>
		[ApiVersion("2.0")]
		protected abstract IEnumerable<object> ExecuteCore(TContext context, ExportResult result);

		/// <summary>
		/// Whether the export may change the document; a cancelled prompt then does not abort
		/// the export. False by default.
		/// </summary>
		internal virtual bool GetAllowsDocumentModificationCore() => false;

		/// <summary>
		/// An export always goes through <see cref="ExecuteCore(TContext, ExportResult)"/>, so it prompts.
		/// </summary>
		protected override bool GetSupportsPromptingCore()
		{
			return true;
		}

		/// <summary>
		/// Runs the export into a result of its own; as the framework does not take that result,
		/// the tool saves its files itself.
		/// </summary>
		protected sealed override IEnumerable<object> ExecuteAndPromptCore(TContext context)
		{
			using (var result = new ExportResult())
			{
				foreach (var interaction in ExecuteCore(context, result))
				{
					yield return interaction;
				}
			}
		}

		/// <summary>
		/// Not used: an export tool runs through <see cref="ExecuteCore(TContext, ExportResult)"/>.
		/// </summary>
		protected sealed override void ExecuteCore(TContext context)
		{
			throw ExceptionHelper.NotSupported("Not supported. Use ExecuteCore(TContext, ExportResult) instead.");
		}

		bool IExportTool.CanOperateOn(DocumentNode node)
		{
			return node is TContext;
		}

		IEnumerable<object> IExportTool.ExecuteInsideTransaction(DocumentNode node, ExportResult result)
		{
			// A disabled tool, or a node of another kind, yields nothing instead of exporting.
			if (!InternalIsEnabled(node))
			{
				return new List<object>();
			}

			return ExecuteCore((TContext)node, result);
		}
	}
}
