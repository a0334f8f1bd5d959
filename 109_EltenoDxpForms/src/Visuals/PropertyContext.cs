using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using WebViewRegistry = Elteno.Dxp.Application.WebView.WebViewRegistry;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Class containing context information for use when showing property dialogs.
	/// </summary>
	[DoNotUseOutsideAssembly]
	[SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "'Visual' is a well known type.")]
	internal sealed class PropertyContext
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyContext"/> class.
		/// </summary>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public PropertyContext()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyContext"/> class.
		/// </summary>
		/// <param name="target">The document node the propety dialog is shown for.</param>
		/// <param name="propertyName">The property name of the document node.</param>
		/// <remarks>
		/// <para>
		/// If <paramref name="propertyName"/> is <see langword="null"/> the default property name of the visual will be used.
		/// </para>
		/// </remarks>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public PropertyContext(DocumentNode target, PropertyName propertyName = null)
		{
			this.Target = target;
			this.PropertyName = propertyName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyContext"/> class.
		/// </summary>
		/// <param name="target">The document node the propety dialog is shown for.</param>
		/// <param name="propertyName">The property name of the document node.</param>
		/// <param name="categoryKeys">A list of categorykeys.</param>
		/// <remarks>
		/// <para>
		/// If <paramref name="propertyName"/> is <see langword="null"/> the default property name of the visual will be used.
		/// </para>
		/// </remarks>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public PropertyContext(DocumentNode target, PropertyName propertyName, List<CategoryKey> categoryKeys)
		{
			this.Target = target;
			this.PropertyName = propertyName;
			this.CategoryKeys = categoryKeys;
		}

		#region Properties

		/// <summary>
		/// Gets or sets a list of category keys to use, or <see langword="null"/> to not specify a category.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Use this property if you need to open a property for an item within a visual.
		/// </para>
		/// </remarks>
		public List<CategoryKey> CategoryKeys { get; set; }

		/// <summary>
		/// Gets or sets the default page path.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Set this property if you wish to specify a specific property page to be shown. Normally this property does not need to be set.
		/// </para>
		/// </remarks>
		public string Path { get; set; }

		/// <summary>
		/// Gets or sets the name of the property to show the properties of.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If <see langword="null"/> the default property name of the visual will be used.
		/// </para>
		/// </remarks>
		public PropertyName PropertyName { get; set; }

		/// <summary>
		/// Gets or sets a tag to use with this context.
		/// </summary>
		public object Tag { get; set; }

		/// <summary>
		/// Gets or sets the target document node being configured.
		/// </summary>
		public DocumentNode Target { get; set; }

		/// <summary>
		/// Gets or sets the owner document node of the Target.
		/// <para>
		/// This is only set when the target is not the property host of the Owner.
		/// </para></summary>
		public DocumentNode TargetOwner { get; set; }
		#endregion

		/// <summary>
		/// This method will show the property dialog for a specific visual as if the visual has been double-clicked.
		/// </summary>
		/// <param name="model">
		/// The model of the visual to show the properties of.
		/// </param>
		/// <remarks>Passing in the visual is required if this method should not rely on this.Model, because of possibly different implementations for
		/// label and data function visual for example</remarks>
		public void ShowProperties(DocumentNode model)
		{
			// This needs to be extracted from this object incase this.Target has changed and needs to be the original visual. e.g. data function visuals.
			VisualContent visual = model.GetAncestorOrSelf<VisualContent>();
			// The registry comes from the model's context, so model must not be null.
			WebViewRegistry registry = model.Context.GetService<WebViewRegistry>();

			// visual is null when model has no VisualContent ancestor or self. In that case only
			// the title bar route is tried.
			if (visual != null)
			{
				// We are configuring properties from another visual, such as the label visual.
				VisualContent configuredVisual = visual.Context.GetAncestor<VisualContent>();
				// A visual nested inside another visual, such as a label visual, shows the
				// properties of the outer visual instead.
				if (configuredVisual != null)
				{
					visual = configuredVisual;
				}

				// check if we can get the view embedded in clientpanel
				foreach (var view in registry.GetViews(visual))
				{
					IPropertiesDialogProvider provider;
					// Only a view in the current document view with a registered controller can
					// handle the request. The first match wins and returns, so the title bar route
					// is then skipped.
					if (view.DocumentView == DocumentView.Current && registry.TryGetController(view.Id, out provider))
					{
						// The whole context is passed on, not model, so the provider sees Target,
						// PropertyName, CategoryKeys, Path and Tag.
						provider.ShowProperties(this);
						return;
					}
				}
			}

			// check if we can get the visual's titlebarextension
			TitleBarExtension titleBarExtension;
			// This is the fallback when no view controller handled the request. If this also
			// fails, the method returns without showing anything.
			if (BackgroundControlHost.TryGetTitleBarExtension(visual, out titleBarExtension))
			{
				titleBarExtension.InvokeEditProperties(this);
				return;
			}
		}
	}
}
