using System;
using System.Text;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Web.TypeScript;

namespace Elteno.Dxp.Web.Typed
{
	/// <summary>
	/// A web view corresponding to a TypeScript implementation that wraps communication with the .NET code in a simple API
	/// passing JSON serializable objects. The view is not a document node view, but may be part of a document. A typical use case
	/// is infrastructure for the entire document, that is not itself part of the document. It does not include support for subscriptions.
	/// For such functionality, use <see cref="TypedWebView{TModel,TInitializationArg}"/>.
	/// </summary>
	internal abstract class TypedNonDocumentWebView<TInitializationArg> : NonDocumentWebView, ITypedWebView<TInitializationArg>, IEventfulWebView where TInitializationArg : class
	{
		/// <summary>
		/// Shares method dispatch, cancellation and error reporting with the document-node web
		/// view.
		/// </summary>
		readonly TypedWebViewHandler handler;

		/// <summary>
		/// The JavaScript initialization function, which is called with <see cref="TypedNonDocumentWebView{TInitializationArg}.InitializationArg"/>
		/// serialized as JSON. If it is <c>null</c>, no initialization script is emitted.
		/// </summary>
		public abstract string InitializationFunction { get; }

		/// <summary>
		/// Customizes the way the instance is initialized. It is passed to <seealso cref="TypedNonDocumentWebView{TInitializationArg}.InitializationFunction"/>.
		/// Such initialization arguments should be optimized by creating singletons, if possible.
		/// </summary>
		public abstract TInitializationArg InitializationArg { get; }

		protected TypedNonDocumentWebView(IServiceProvider serviceProvider)
			: base(serviceProvider)
		{
			// The handler reflects over this instance's runtime type, so service methods on
			// derived classes are found.
			handler = new TypedWebViewHandler(serviceProvider, this);
		}

		/// <summary>
		/// Returning a TypedWebViewException makes an error reach the client as a localized
		/// message; null rethrows the original.
		/// </summary>
		public virtual TypedWebViewException TransformException(Exception ex)
		{
			return null;
		}

		protected sealed override void InitializeCore(StringBuilder scriptBuilder)
		{
			// This also resets the operation manager, so operations from an earlier page load no
			// longer block new ones.
			handler.Initialize(scriptBuilder);
		}

		protected sealed override void InvokeModifyCore(string method, string args)
		{
			// The returned script reports the result to the client through modifyFinished.
			Update(handler.InvokeModify(method, args));
		}

		protected sealed override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			return handler.InvokeReadOnBackgroundThread(method, args);
		}

		void IEventfulWebView.TriggerEvent(string eventName, object data)
		{
			// Id and event name are placed inside quotes in the script; the data is inserted as
			// JSON.
			Update("Elteno.WebView.triggerEvent('{0}', '{1}', {2});", Id, eventName, TypeScriptMarshaller.CamelCase.SerializeObject(data));
		}

		protected void TriggerEvent<T>(TypedEvent<T> typedEvent, T data)
		{
			typedEvent.Trigger(this, data);
		}

		protected void TriggerEvent(TypedEvent typedEvent)
		{
			typedEvent.Trigger(this);
		}
	}
}
