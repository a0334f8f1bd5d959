/*
 * Records which visual was active when the bookmark was last updated, and restores it when the
 * bookmark is applied. Update stores two persisted values in one transaction, a HadVisual flag and
 * a cross-reference to PageManager's ActiveVisual, then notifies the enclosing Bookmark. Apply
 * finds the page that contains the stored visual, makes that page active, and sets the visual as
 * that page's current visual. IsBroken and DisplayName are runtime properties computed from the
 * two stored values and rebuilt by both constructors. Apply and Update throw unless the component
 * is attached.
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
	/// The bookmark component of the <see cref="ActiveVisualBookmarkComponentFactory"/> factory.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal sealed class ActiveVisualBookmarkComponent : BookmarkComponent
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

			/// <summary>
			/// Reference to the <see cref="Visual"/>.
			/// </summary>
			/// <example>
			/// The property name constant can be used to listen for changes to this reference via CreatePropertyTrigger.
			/// </example>
			internal static PropertyName VisualReference = CreatePropertyName("Visual");

			/// <summary>
			/// Indicates that visual was present when the component was last updated.
			/// </summary>
			internal static PropertyName HadVisual = CreatePropertyName("HadVisual");
		}

		#endregion // PropertyNames class

		/// <summary>
		/// Cross-reference to the visual captured by Update. A null value with hadVisual true marks
		/// the component broken.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<Visual> visual;
		private readonly UndoableProperty<bool> hadVisual;

		/// <summary>
		/// Derived and not serialized; InitRuntimeNodes recreates it after construction or
		/// deserialization.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<bool> isBroken;

		private static readonly StatelessDependencyDeclarer IsBrokenTrigger = IsBrokenTrigger_;
		/// <summary>
		/// Example: HadVisual true and VisualReference null gives true; HadVisual false gives
		/// false.
		/// </summary>
		private static readonly StatelessPropertyComputer<bool> IsBrokenCompute = node =>
		{
			ActiveVisualBookmarkComponent component = (ActiveVisualBookmarkComponent)node;
			return component.HadVisual && component.VisualReference == null;
		};

		[NonSerialized]
		private readonly RuntimeProperty<string> displayName;

		private static readonly ReferenceTriggerDeclarer<Visual> RawImageVisualReferenceTrigger = RawImageVisualReferenceTrigger_;
		private static readonly StatelessDependencyDeclarer DisplayNameTrigger = DisplayNameTrigger_;
		private static readonly ReferenceTriggerDeclarer<Visual> DisplayNameVisualReferenceTrigger = DisplayNameVisualReferenceTrigger_;
		/// <summary>
		/// Unlike the page component, the display name does not use the visual's title. A live
		/// reference yields a fixed resource string; a null reference yields deleted or
		/// no-visualization depending on HadVisual.
		/// </summary>
		private static readonly StatelessPropertyComputer<string> DisplayNameCompute = node =>
		{
			ActiveVisualBookmarkComponent component = (ActiveVisualBookmarkComponent)node;
			if (component.HadVisual)
			{
				return component.VisualReference != null ? Resources.ApplyBookmarkActiveVisualization : Resources.BookmarkComponentPropertyErrorVisualizationDeleted;
			}
			return Resources.BookmarkComponentPropertyErrorNoVisualization;
		};

		/// <summary>
		/// Both constructors call this after visual and hadVisual are set up, since the computers
		/// read them.
		/// </summary>
		private void InitRuntimeNodes(out RuntimeProperty<bool> isBroken, out RuntimeProperty<string> displayName)
		{
			CreateRuntimeProperty(
				BookmarkComponent.PropertyNames.IsBroken,
				out isBroken,
				IsBrokenTrigger,
				IsBrokenCompute);

			CreateRuntimeProperty(
				BookmarkComponent.PropertyNames.DisplayName,
				out displayName,
				DisplayNameTrigger,
				DisplayNameCompute);
		}

		private static Trigger IsBrokenTrigger_(DocumentNode node)
		{
			// Recomputes IsBroken whenever the reference or the flag changes.
			return Trigger.CreatePropertyTrigger(node, PropertyNames.VisualReference, PropertyNames.HadVisual);
		}

		private static Trigger RawImageVisualReferenceTrigger_(Visual visual)
		{
			return Trigger.CreatePropertyTrigger(visual, Visual.PropertyNames.InternalContent);
		}

		private static Trigger DisplayNameTrigger_(DocumentNode node)
		{
			// Fires on HadVisual changes, on reference changes, and on Title changes of the
			// currently referenced visual.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(node, PropertyNames.HadVisual),
				Trigger.CreateMutablePropertyTrigger(node, PropertyNames.VisualReference, DisplayNameVisualReferenceTrigger));
		}

		private static Trigger DisplayNameVisualReferenceTrigger_(Visual visual)
		{
			return Trigger.CreatePropertyTrigger(visual, Visual.PropertyNames.Title);
		}

		#region Constructors

		/// <summary>
		/// Initializes an instance of the ActiveVisualBookmarkComponent class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ActiveVisualBookmarkComponent()
		{
			// Defaults give a new component that is not broken and shows the no-visualization
			// message until Update runs.
			CreateProperty(PropertyNames.VisualReference, out this.visual, null);
			CreateProperty(PropertyNames.HadVisual, out this.hadVisual, false);
			InitRuntimeNodes(out this.isBroken, out this.displayName);
		}

		#endregion // Constructors

		#region Properties

		internal Visual VisualReference
		{
			get { return this.visual.Value; }
			set { this.visual.Value = value; }
		}

		internal bool HadVisual
		{
			get { return this.hadVisual.Value; }
			set { this.hadVisual.Value = value; }
		}

		#endregion // Properties

		#region Overrides

		/// <inheritdoc/>
		internal override BookmarkComponentFlags ComponentFlag
		{
			get { return BookmarkComponentFlags.ActiveVisual; }
		}

		/// <inheritdoc/>
		internal override string DisplayName
		{
			get { return this.displayName.Value; }
		}

		/// <inheritdoc/>
		public override bool IsBroken
		{
			get { return this.isBroken.Value; }
		}

		/// <inheritdoc/>
		internal override bool CanExecuteInThinClient
		{
			get { return true; }
		}

		/// <inheritdoc/>
		internal override void Apply(ExecutionContext executionContext)
		{
			if (!IsAttached)
			{
				throw new InvalidOperationException("Non-attached component cannot be applied.");
			}
			// With HadVisual false, applying leaves the document unchanged without logging.
			if (HadVisual)
			{
				if (VisualReference != null)
				{
					Transactions.ExecuteTransaction(() =>
					{
						// The visual's own page is resolved from its context, that page is made
						// active, and the visual becomes that page's current visual, all in one
						// transaction.
						Page page = VisualReference.Context.GetAncestor<Page>();
						Context.GetService<PageManager>().ActivePage = page;
						page.Visuals.CurrentVisual = VisualReference;
					});
				}
				else
				{
					// The stored visual no longer exists: an error is logged and neither the
					// active page nor the current visual changes.
					executionContext.LogErrorMessage(Resources.ApplyBookmarkErrorVisualizationRemoved);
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

			// The flag and the reference are written together in one transaction, then the parent
			// bookmark is notified.
			Transactions.ExecuteTransaction(() =>
			{
				Visual activeVisual = Context.GetService<PageManager>().ActiveVisual;
				if (activeVisual != null)
				{
					HadVisual = true;
					VisualReference = activeVisual;
				}
				else
				{
					HadVisual = false;
					VisualReference = null;
				}

				// Requires a Bookmark ancestor in the context.
				NotifyChanged();
			});
		}

		#endregion // Overrides

		#region Serialization

		/// <summary>
		/// Serialization constructor for the ActiveVisualBookmarkComponent class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		internal ActiveVisualBookmarkComponent(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.VisualReference, out this.visual);
			DeserializeProperty(info, context, PropertyNames.HadVisual, out this.hadVisual);
			// The runtime properties are not serialized, so they are rebuilt from the restored
			// values.
			InitRuntimeNodes(out this.isBroken, out this.displayName);
		}

		/// <summary>
		/// Gets object data used during serialization and deserialization.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Only visual and hadVisual are written; isBroken and displayName are derived.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.visual);
			SerializeProperty(info, context, this.hadVisual);
		}

		#endregion // Serialization
	}
}
