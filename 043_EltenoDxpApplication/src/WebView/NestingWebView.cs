using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Web view that nests other web views.
	/// </summary>
	/// <typeparam name="TModel">The type of the model on which the view is based.</typeparam>
	internal abstract class NestingWebView<TModel> : WebView<TModel>, INestingWebView, IDisposable
		where TModel : DocumentNode
	{
		/// <summary>
		/// Registry for web views.
		/// </summary>
		private readonly WebViewRegistry webViewRegistry;

		/// <summary>
		/// Initializes a new instance of the <see cref="NestingWebView{TModel}"/> class.
		/// </summary>
		/// <param name="model">The document node model on which the web view is based.</param>
		protected NestingWebView(TModel model)
			: base(model)
		{
			// The registry comes from the model's context, so every view in one document shares it
			// and an InitializeView read can find views registered by any nesting view.
			this.webViewRegistry = model.Context.GetService<WebViewRegistry>();
		}

		#region NestingWebView Members

		/// <summary>
		/// Gets the child views.
		/// </summary>
		private readonly List<IWebView> children = new List<IWebView>();

		/// <summary>
		/// Invokes an action on each of descendants.
		/// </summary>
		/// <param name="action">The action to invoke.</param>
		public void ForEachDescendant(Action<IWebView> action)
		{
			// Iterating a copy lets the action add or remove children of this view without
			// invalidating the enumeration.
			foreach (IWebView child in this.children.ToArray())
			{
				// Each child is visited before its own descendants, so the order is depth-first
				// pre-order.
				action.Invoke(child);
				(child as INestingWebView)?.ForEachDescendant(action);
			}
		}

		/// <summary>
		/// Gets the child views.
		/// </summary>
		public IEnumerable<IWebView> Children => this.children.ToArray();

		#region WebView<TModel> Members

		/// <summary>
		/// Reads an object synchronously from the given web view.
		/// </summary>
		/// <param name="method">The name of the reader to use.</param>
		/// <param name="args">A parameter that can be passed to the reader to customize which value is read.</param>
		/// <param name="snapshotNode">The snapshot of the document node on which to base the read operation.</param>
		/// <param name="readContext">The read context to use for the read operation.</param>
		/// <returns>The result of the read.</returns>
		protected override IReadResult InvokeReadImpl(string method, string args, TModel snapshotNode, ReadContext readContext)
		{
			// Guid.Parse throws on malformed args, so an InitializeView read with a bad id fails
			// rather than falling through to the base reader. An unknown but well-formed id does
			// fall through.
			if ("InitializeView".Equals(method, StringComparison.Ordinal) && this.webViewRegistry.TryGetView(Guid.Parse(args), out IWebView view))
			{
				// The html and the initialization scripts are returned together so the page can
				// insert the child and run its scripts in one round trip.
				return new JsonBundle
				{
					["html"] = view.GetContent(),
					["script"] = view.GetInitializationScripts()
				}.AsReadResult();
			}

			return base.InvokeReadImpl(method, args, snapshotNode, readContext);
		}

		#endregion

		/// <summary>
		/// Tries to get a child of a given type.
		/// </summary>
		/// <typeparam name="TView">The type of the child.</typeparam>
		/// <param name="view">The child.</param>
		/// <param name="findPredicate">Predicate that has to hold in order to match the child.</param>
		/// <returns>A boolean denoting whether the child was found or not.</returns>
		public bool TryGetChildOfType<TView>(out TView view, Predicate<TView> findPredicate = null)
			where TView : class, IWebView
		{
			// Direct children are searched before any grandchild, so a matching child at a
			// shallower level wins over a deeper one.
			view = this.children.FirstOrDefault(c => c is TView tView && (findPredicate == null || findPredicate(tView))) as TView;
			if (view != null)
			{
				return true;
			}

			// Nested views are searched in child order and the first match in any subtree is
			// returned.
			foreach (INestingWebView child in this.children.OfType<INestingWebView>())
			{
				if (child.TryGetChildOfType(out view, findPredicate))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Adds a child web view.
		/// </summary>
		/// <typeparam name="TView">The type of the child.</typeparam>
		/// <param name="child">The child to add.</param>
		/// <returns>The child web view.</returns>
		protected TView AddChild<TView>(TView child)
			where TView : IWebView
		{
			// A child may already be registered, for example when it is moved between parents, so
			// registering only when absent avoids a duplicate registration.
			if (!this.webViewRegistry.TryGetView(child.Id, out _))
			{
				this.webViewRegistry.Register(child);
			}

			this.children.Add(child);
			// Children share the parent's image URL generator factory, and later changes reach
			// them through OnImageUrlGeneratorGeneratorSet.
			child.ImageUrlGeneratorFactory = this.ImageUrlGeneratorFactory;
			child.Invalidated += this.ChildInvalidated;
			child.Updated += this.ChildUpdated;
			return child;
		}

		/// <summary>
		/// Shows a new dialog and add as a child.
		/// The dialog will automatically be removed when it is closed.
		/// </summary>
		/// <param name="dialog">The dialog to show.</param>
		protected void ShowDialog(IDialogWebView dialog)
		{
			// The dialog must be a child before its initialization scripts are sent, so that its
			// invalidations and updates already bubble up through this view.
			this.AddChild(dialog);
			dialog.AssignOnClosedHandler(() =>
			{
				// The closed handler changes the children list, which is not locked here, so it
				// must run on the application thread.
				ApplicationThread.ValidateOnApplicationThread();
				this.RemoveAndDisposeChild(dialog);
			});

			Update(dialog.GetInitializationScripts());
		}

		/// <summary>
		/// Releases the unmanaged resources used by this instance, and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Children are disposed only on explicit disposal, because during finalization they
			// may already have been collected.
			if (disposing)
			{
				this.DisposeChildren();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Dispose the child web views.
		/// </summary>
		protected void DisposeChildren()
		{
			// The hook runs while the children are still attached, so overrides can still inspect
			// them.
			this.OnDisposeChildren();

			// Handlers are detached before each child is disposed, so anything the child raises
			// while disposing does not reach this parent.
			foreach (IWebView child in this.children)
			{
				child.Invalidated -= this.ChildInvalidated;
				child.Updated -= this.ChildUpdated;

				this.webViewRegistry.Unregister(child);
				child.Dispose();
			}

			this.children.Clear();
		}

		/// <summary>
		/// Called when the children are disposed.
		/// </summary>
		protected virtual void OnDisposeChildren()
		{
		}

		/// <summary>
		/// Called when the <see cref="IWebView.ImageUrlGeneratorFactory"/> is set.
		/// </summary>
		protected override void OnImageUrlGeneratorGeneratorSet()
		{
			base.OnImageUrlGeneratorGeneratorSet();
			foreach (IWebView child in this.children)
			{
				child.ImageUrlGeneratorFactory = this.ImageUrlGeneratorFactory;
			}
		}

		/// <summary>
		/// Removes a child web view.
		/// </summary>
		/// <typeparam name="TView">The type of the child.</typeparam>
		/// <param name="child">The child to remove.</param>
		protected void RemoveChild<TView>(TView child)
			where TView : IWebView
		{
			// The child is unregistered first, so an InitializeView read can no longer find a view
			// that is being detached.
			this.webViewRegistry.Unregister(child);
			this.children.Remove(child);
			child.Invalidated -= this.ChildInvalidated;
			child.Updated -= this.ChildUpdated;
		}

		/// <summary>
		/// Removes a child web view and disposes it.
		/// </summary>
		/// <typeparam name="TView">The type of the child.</typeparam>
		/// <param name="child">The child to remove and dispose.</param>
		protected void RemoveAndDisposeChild<TView>(TView child)
			where TView : IWebView
		{
			this.RemoveChild(child);
			// The child is removed before it is disposed, so events raised during disposal are no
			// longer forwarded to this view.
			child.Dispose();
		}

		/// <summary>
		/// Called when a child is invalidated.
		/// </summary>
		private void ChildInvalidated(object sender, EventArgs e)
		{
			this.Invalidate();
		}

		/// <summary>
		/// Called when a child is updated.
		/// </summary>
		private void ChildUpdated(object sender, Internal.Utilities.EventArgs<string> e)
		{
			this.Update(e.Value);
		}
		#endregion
	}
}
