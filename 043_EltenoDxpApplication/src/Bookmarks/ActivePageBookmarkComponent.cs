/*
 * Records which page was active when the bookmark was last updated, and makes that page active
 * again when the bookmark is applied. Update reads the PageManager's active page and stores two
 * persisted values in one transaction: a HadPage flag and a cross-reference to the page. It then
 * notifies the enclosing Bookmark. IsBroken and DisplayName are not stored; they are runtime
 * properties computed from those two values and recomputed by triggers when either changes. A
 * component must be attached before Apply or Update is called, and both runtime properties are
 * rebuilt after deserialization.
 */
namespace Elteno.Dxp.Application.Bookmarks
{
	using System;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// The bookmark component of the <see cref="ActivePageBookmarkComponentFactory"/> factory.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal sealed class ActivePageBookmarkComponent : BookmarkComponent
	{
		#region PropertyNames class

		/// <summary>
		/// The class that defines the property names for a document node.
		/// </summary>
		public abstract new class PropertyNames : BookmarkComponent.PropertyNames
		{
			/// <summary>
			/// Initializes an instance of the PropertyNames class.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		#endregion // PropertyNames class

		#region PrivatePropertyNames class

		/// <summary>
		/// Names of the two persisted properties; they are private to this class, so only it can
		/// build triggers on them.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{
			}

			/// <summary>
			/// Reference to the <see cref="Page"/>.
			/// </summary>
			/// <example>
			/// The property name constant can be used to listen for changes to this reference via CreatePropertyTrigger.
			/// </example>
			internal static readonly PropertyName PageReference = CreatePropertyName("Page");

			/// <summary>
			/// Indicates that active page was present when the component was last updated.
			/// </summary>
			internal static readonly PropertyName HadPage = CreatePropertyName("HadPage");
		}

		#endregion // PrivatePropertyNames class

		/// <summary>
		/// Points at the page captured by Update. It is null when no page was active, and null with
		/// hadPage true is the state reported as broken.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<Page> page;
		private readonly UndoableProperty<bool> hadPage;

		/// <summary>
		/// Not serialized: it is derived from page and hadPage, and InitRuntimeProperties recreates
		/// it in both constructors.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<bool> broken;

		// Triggers and computers

		private static readonly StatelessDependencyDeclarer IsBrokenTrigger = IsBrokenTrigger_;
		/// <summary>
		/// Example: HadPage true and PageReference null gives true; HadPage false gives false
		/// whatever the reference holds.
		/// </summary>
		private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = node =>
		{
			ActivePageBookmarkComponent component = (ActivePageBookmarkComponent) node;
			return component.HadPage && component.PageReference == null;
		};

		[NonSerialized]
		private readonly RuntimeProperty<string> displayName;

		private static readonly StatelessDependencyDeclarer DisplayNameTrigger = DisplayNameTrigger_;
		private static readonly ReferenceTriggerDeclarer<Page> DisplayNamePageReferenceTrigger = DisplayNamePageReferenceTrigger_;
		/// <summary>
		/// Three outcomes: HadPage false gives the no-page message; HadPage true with a live
		/// reference gives that page's Title; HadPage true with a null reference gives the
		/// page-deleted message.
		/// </summary>
		private static readonly StatelessPropertyComputer<string> DisplayNameCompute = node =>
		{
			ActivePageBookmarkComponent component = (ActivePageBookmarkComponent) node;
			if (component.HadPage)
			{
				return component.PageReference != null ? component.PageReference.Title : Resources.BookmarkComponentPropertyErrorPageDeleted;
			}
			return Resources.BookmarkComponentPropertyErrorNoPage;
		};

		/// <summary>
		/// Called by both constructors after page and hadPage exist, because the computers read
		/// HadPage and PageReference.
		/// </summary>
		private void InitRuntimeProperties(
			out RuntimeProperty<bool> broken,
			out RuntimeProperty<string> displayName)
		{
			CreateRuntimeProperty(BookmarkComponent.PropertyNames.IsBroken, out broken, IsBrokenTrigger, IsBrokenCompute);
			CreateRuntimeProperty(BookmarkComponent.PropertyNames.DisplayName, out displayName, DisplayNameTrigger, DisplayNameCompute);
		}

		/// <summary>
		/// Recomputes IsBroken when either the reference or the flag changes.
		/// </summary>
		private static Trigger IsBrokenTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.PageReference, PrivatePropertyNames.HadPage);
		}

		/// <summary>
		/// Combines a trigger on HadPage with a mutable trigger on PageReference. That trigger also
		/// watches the Title of the page currently referenced, so renaming that page refreshes the
		/// display name.
		/// </summary>
		private static Trigger DisplayNameTrigger_(DocumentNode node)
		{
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(node, PrivatePropertyNames.HadPage),
				Trigger.CreateMutablePropertyTrigger(node, PrivatePropertyNames.PageReference, DisplayNamePageReferenceTrigger));
		}

		private static Trigger DisplayNamePageReferenceTrigger_(Page page)
		{
			return Trigger.CreatePropertyTrigger(page, Page.PropertyNames.Title);
		}

		#region Constructor

		/// <summary>
		/// Initializes an instance of the ActivePageBookmarkComponent class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ActivePageBookmarkComponent()
		{
			// Defaults give a new component that is not broken and whose display name is the
			// no-page message until Update runs.
			CreateProperty(PrivatePropertyNames.PageReference, out this.page, null);
			CreateProperty(PrivatePropertyNames.HadPage, out this.hadPage, false);
			InitRuntimeProperties(out this.broken, out this.displayName);
		}

		#endregion // Constructor

		#region Properties

		private Page PageReference
		{
			get { return this.page.Value; }
			set { this.page.Value = value; }
		}

		internal bool HadPage
		{
			get { return this.hadPage.Value; }
			private set { this.hadPage.Value = value; }
		}

		#endregion // Properties

		#region Overrides

		/// <inheritdoc/>
		internal override BookmarkComponentFlags ComponentFlag
		{
			get { return BookmarkComponentFlags.ActivePage; }
		}

		/// <inheritdoc/>
		internal override string DisplayName
		{
			get { return this.displayName.Value; }
		}

		/// <inheritdoc/>
		public override bool IsBroken
		{
			get { return this.broken.Value; }
		}

		/// <inheritdoc/>
		internal override bool CanExecuteInThinClient
		{
			get { return true; }
		}

		/// <inheritdoc/>
		internal override void Apply(ExecutionContext executionContext)
		{
			// Apply needs the document context to reach PageManager, so detached components are
			// rejected.
			if (!IsAttached)
			{
				throw new InvalidOperationException("Non-attached component cannot be applied.");
			}

			PageManager pageManager = Context.GetService<PageManager>();
			// When no page was active at Update time, applying does nothing and logs nothing.
			if (HadPage)
			{
				if (PageReference == null)
				{
					// The referenced page is gone: the error is logged and the active page is left
					// unchanged.
					executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorActivePageRemoved);
				}
				else
				{
					Transactions.ExecuteTransaction(() => pageManager.ActivePage = PageReference);
				}
			}
		}

		/// <inheritdoc/>
		public override void Update()
		{
			if (!IsAttached)
			{
				throw new InvalidOperationException("Non-attached component cannot be updated.");
			}

			// Both values are written in one transaction, so the flag and the reference change
			// together and the triggers see a consistent pair.
			Transactions.ExecuteTransaction(() =>
				{
					// Set whether there was an active page
					PageManager pageManager = Context.GetService<PageManager>();
					Page activePage = pageManager.ActivePage;
					if (activePage != null)
					{
						HadPage = true;
						PageReference = activePage;
					}
					else
					{
						HadPage = false;
						PageReference = null;
					}

					// Requires a Bookmark ancestor; this tells it that a component changed.
					NotifyChanged();
				});
		}

		#endregion // Overrides

		#region Serialization

		/// <summary>
		/// Serialization constructor for the ActivePageBookmarkComponent class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		internal ActivePageBookmarkComponent(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PrivatePropertyNames.PageReference, out this.page);
			DeserializeProperty(info, context, PrivatePropertyNames.HadPage, out this.hadPage);
			// Runtime properties are not serialized, so they are recreated here from the restored
			// values.
			InitRuntimeProperties(out this.broken, out this.displayName);
		}

		/// <summary>
		/// Gets object data used during serialization and deserialization.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only page and hadPage are written; broken and displayName are derived and need not
			// be stored.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.page);
			SerializeProperty(info, context, this.hadPage);
		}

		#endregion // Serialization
	}
}
