/*
 * Shows a document node as a web view by forwarding its content, reads, modifications and update
 * notices to an ICustomViewFacade. The constructor checks the model and facade, looks up the
 * author-mode service, and then calls Register. The page is an empty div plus a script call that
 * passes the view id, static flag, pixel ratio and editing state. Reads go to the facade with the
 * snapshot node, while modifications get the live Model.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using static Elteno.Dxp.Framework.Styles.ContainmentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using INode = Elteno.Dxp.Framework.Styles.ContainmentModel.INode;

namespace Elteno.Dxp.Application.Extension
{
	/// <summary>
	/// A web view that delegates its content and client requests to a custom view facade.
	/// </summary>
	/// <typeparam name="TModel">The type of the document node shown by the view.</typeparam>
	sealed class CustomView<TModel> : Application.WebView.WebView<TModel> where TModel : DocumentNode
	{
		readonly ICustomViewFacade<TModel> facade;
		/// <summary>
		/// Can be null; CreateInitializationScript then treats the view as not editing.
		/// </summary>
		readonly IAuthorModeProvider authorModeProvider;

		public CustomView(TModel model, ICustomViewFacade<TModel> facade) : base(model)
		{
			Robustness.ValidateArgumentNotNull("model", model);
			Robustness.ValidateArgumentNotNull("facade", facade);

			authorModeProvider = this.GetService<IAuthorModeProvider>();

			this.facade = facade;

			Register();
		}
		
		public event EventHandler<JsonBundle> ClientEventInvoked;

		/// <summary>
		/// Returns null if the name is null or empty, is not listed in the manifest (exact,
		/// case-sensitive match), or its stream is null. Otherwise the whole resource is copied
		/// into a byte array.
		/// </summary>
		public static byte[] GetEmbeddedResource(Assembly assembly, string resourceName)
		{
			if (string.IsNullOrEmpty(resourceName))
				return null;

			var resourceNames = assembly.GetManifestResourceNames();
			var hasResource = resourceNames.Contains(resourceName);

			if (!hasResource)
				return null;

			using (var resourceStream = assembly.GetManifestResourceStream(resourceName))
			{
				if (resourceStream == null)
				{
					return null;
				}

				using (var stream = new ChunkedMemoryStream())
				{
					resourceStream.CopyTo(stream);
					return stream.ToArray();
				}
			}
		}

		public static string SplitPathAndQuery(string args, out NameValueCollection query)
		{
			var path = args;
			query = new NameValueCollection();
			// Splits only when there is exactly one '?': "a/b?x=1" gives path "a/b" and query x=1.
			// With no '?' or with several, the whole string is the path and the query stays empty.
			var pathAndQuery = args.Split('?');
			if (pathAndQuery.Length == 2)
			{
				path = pathAndQuery[0];
				query.Add(HttpUtility.ParseQueryString(pathAndQuery[1]));
			}

			return path;
		}

		public INode StyleNode
		{
			get { return facade.StyleNode; }
		}

		public void AddEventHandler(ExternalEventHandler eventHandler, params Trigger[] triggers)
		{
			base.AddEventHandler(eventHandler, triggers);
		}

		public string CreateInitializationScript(string id)
		{
			// With no ContainerBox the ratio falls back to 1.0.
			var scaleFactor = ContainerBox?.GetImageScaleFactor();

			var bundle = new JsonBundle()
				.Add("viewId", Id)
				.Add("isStatic", IsStatic)
				.Add("imagePixelRatio", scaleFactor ?? 1.0f)
				.Add("isEditing", !IsStatic && authorModeProvider != null && authorModeProvider.IsInAuthorMode);

			return Localization.FormatInvariant("Elteno.Visuals.CustomView.initialize('{0}',{1});", id, bundle.ToJson());
		}

		public void Invalidate()
		{
			base.Invalidate();
		}

		public void InvokeClientEventHandler(string name, string args)
		{
			// The snapshot is exchanged even when nothing is subscribed to the event.
			ExchangeSnapshot();

			// Local copy so an unsubscribe between the check and the call cannot null the
			// delegate.
			var handler = ClientEventInvoked;
			if (handler != null)
			{
				var eventArgs = new JsonBundle();
				eventArgs["name"] = name;
				eventArgs["args"] = args;

				handler(this, eventArgs);
			}
		}

		protected override IReadResult InvokeReadImpl(string method, string args, TModel snapshotNode, ReadContext readContext)
		{
			if ("sf-http-get".Equals(method, StringComparison.Ordinal))
			{
				// A null resource becomes empty HTTP content, so this branch always returns a
				// result. The Read branch returns null when the facade does.
				var result = facade.GetResource(args, snapshotNode) ?? HttpContent.Empty;
				return new HttpContentReadResult(result);
			}
			else
			{
				var result = facade.Read(method, args, snapshotNode);
				return result?.AsReadResult();
			}
		}

		protected override string GetContentCore(TModel snapshotNode)
		{
			return Localization.FormatInvariant("<div id=\"{0}\" style=\"width: {1}px; height: {2}px;overflow:hidden\"/>", Id, this.Size.Width, this.Size.Height);
		}

		protected override void GetInitializationScriptCore(StringBuilder scriptBuilder, TModel snapshotNode)
		{
			scriptBuilder.Append(CreateInitializationScript(Id.ToString()));
		}

		protected override void InvokeModifyImpl(string method, string args)
		{
			facade.Modify(method, args, Model);
		}

		protected override void OnUpdateRequired(bool isStreaming)
		{
			facade.OnUpdateRequired();
		}
	}
}
