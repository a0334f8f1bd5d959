using System;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Web.TypeScript;

namespace Elteno.Dxp.Web.Typed
{
	/// <summary>
	/// A web view corresponding to a TypeScript implementation that wraps communication with the .NET code in a simple API
	/// passing JSON serializable objects. This web view corresponds to a document node view, that supports the subscribe-like method
	/// construct to forward DxP document node subscriptions to the web view, as well as child views. If the document node
	/// does not have child views, or no subscriptions are needed to be forwarded, <see cref="TypedNonDocumentWebView{TInitializationArg}"/> may be a better choice.
	/// </summary>
	internal abstract class TypedWebView<TModel, TInitializationArg> : NestingWebView<TModel>, ITypedWebView<TInitializationArg>, IEventfulWebView where TModel : DocumentNode  where TInitializationArg : class
	{
		/// <summary>
		/// When true, the initialization scripts of all descendant views are added after this
		/// view's.
		/// </summary>
		readonly bool initializeChildren;
		readonly DocumentNodeHandle<TModel> modelHandle;

		/// <summary>
		/// Read calls run on background threads, so each thread keeps its own read context.
		/// </summary>
		[ThreadStatic]
		static ReadContext currentReadContext;

		readonly TypedWebViewHandler handler;

		/// <summary>
		/// The JavaScript initialization function, which is called with <see cref="TypedWebView{TModel,TInitializationArg}.InitializationArg"/>
		/// serialized as JSON. If it is <c>null</c>, no initialization script is emitted.
		/// </summary>
		public abstract string InitializationFunction { get; }

		/// <summary>
		/// Customizes the way the instance is initialized. It is passed to <seealso cref="TypedWebView{TModel,TInitializationArg}.InitializationFunction"/>.
		/// Such initialization arguments should be optimized by creating singletons, if possible.
		/// </summary>
		public abstract TInitializationArg InitializationArg { get; }

		protected TypedWebView(TModel model, bool initializeChildren = false) : base(model)
		{
			this.initializeChildren = initializeChildren;
			modelHandle = new DocumentNodeHandle<TModel>(model);
			// The model serves as the service provider for the handler.
			handler = new TypedWebViewHandler(model, this);
		}

		protected TModel Model => modelHandle.Node;

		/// <summary>
		/// Set only while a read method is running on the current thread; null at any other time.
		/// </summary>
		protected ReadContext CurrentReadContext => currentReadContext;

		public virtual TypedWebViewException TransformException(Exception ex)
		{
			return null;
		}

		protected sealed override void GetInitializationScriptCore(StringBuilder scriptBuilder, TModel snapshotNode)
		{
			handler.Initialize(scriptBuilder);
			if (initializeChildren)
			{
				// Children are initialized after the parent, so the parent's client code exists
				// first.
				ForEachDescendant(a => scriptBuilder.Append(a.GetInitializationScripts()));
			}
		}

		protected sealed override void InvokeModifyImpl(string method, string args)
		{
			Update(handler.InvokeModify(method, args));
		}

		protected sealed override IReadResult InvokeReadImpl(string method, string args, TModel snapshotNode, ReadContext readContext)
		{
			try
			{
				// The context is published before the call so service methods can reach it through
				// CurrentReadContext.
				currentReadContext = readContext;
				return handler.InvokeReadOnBackgroundThread(method, args);
			}
			finally
			{
				// Cleared in finally so a pooled thread never sees a context from an earlier read.
				currentReadContext = null;
			}
		}

		void IEventfulWebView.TriggerEvent(string eventName, object data)
		{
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
