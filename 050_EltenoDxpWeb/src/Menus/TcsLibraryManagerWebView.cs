using System.Linq;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Menus
{
	/// <summary>
	/// The TcsLibraryManager webview.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class TcsLibraryManagerWebView : NonDocumentWebView
	{
		private readonly TcsLibraryManager libraryManager;

		/// <summary>
		/// Initializes a new instance of the <see cref="TcsLibraryManagerWebView"/> class.
		/// </summary>
		/// <param name="analysisApplication">The analysis application.</param>
		public TcsLibraryManagerWebView(AnalysisApplication analysisApplication)
			: base(analysisApplication)
		{
			libraryManager = analysisApplication.RequireService<TcsLibraryManager>();
		}

		/// <summary>
		/// Initializes the core.
		/// </summary>
		/// <param name="scriptBuilder">The script builder.</param>
		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			// Only the id and attribute of each account item are sent, serialised as a JSON array
			// and passed as the argument to the client's initialiser.
			var bundles = libraryManager.GetAccountItems().Select(i => new JsonBundle { ["id"] = i.Id, ["attribute"] = i.Attribute }).ToArray();
			scriptBuilder.AppendFormat("Elteno.Application.TcsLibraryManager.initialize({0});", JsonSerializer.Serialize(bundles));
		}

		/// <summary>
		/// Invokes the modify core.
		/// </summary>
		/// <param name="method">The method.</param>
		/// <param name="args">The args.</param>
		protected override void InvokeModifyCore(string method, string args)
		{
		}

		/// <summary>
		/// Invokes the read on background thread core.
		/// </summary>
		/// <param name="method">The method.</param>
		/// <param name="args">The args.</param>
		/// <returns></returns>
		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			// This view handles no read requests, and returns null for every method.
			return null;
		}
	}
}
