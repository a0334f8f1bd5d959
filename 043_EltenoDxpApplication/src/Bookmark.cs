using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A %Bookmark holds all saved information necessary to set the state of an analysis.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The %Bookmark contains a collection of Bookmark components, each of which corresponds to a piece of state that can be saved and loaded.
	/// </para>
	/// </remarks>
	[Serializable, ApiVersion("2.0"), PersistenceVersion(2, 0)]
	public sealed class Bookmark : DocumentNode
	{
		readonly Guid id;
		readonly UndoableProperty<String> displayName;
		readonly UndoableProperty<String> description;
		readonly BookmarkComponentCollection components;
		readonly UndoableProperty<String> createdBy;
		readonly UndoableProperty<DateTime> createdDate;
		readonly UndoableProperty<DateTime> modifiedDate;
		[NonSerialized]
		readonly RuntimeProperty<bool> isBroken;

		internal Bookmark(String displayName, String description, String createdBy)
		{
			// Each new bookmark gets a fresh Guid here; the serialization path keeps it, and only
			// clone serialization replaces it.
			CreateReadOnlyProperty(PrivatePropertyNames.Id, Guid.NewGuid(), out id);
			CreateProperty(PropertyNames.DisplayName, out this.displayName, displayName);
			CreateProperty(PropertyNames.Description, out this.description, description);
			CreateReadOnlyProperty(PrivatePropertyNames.Components, new BookmarkComponentCollection(), out components);
			CreateProperty(PropertyNames.CreatedBy, out this.createdBy, createdBy);
			// Reading the clock once gives the created and modified dates the same value, so a new
			// bookmark starts with ModifiedDate equal to CreatedDate.
			DateTime currentTime = DateTime.Now;
			CreateProperty(PropertyNames.CreatedDate, out createdDate, currentTime);
			CreateProperty(PropertyNames.ModifiedDate, out modifiedDate, currentTime);
			// Runtime properties are not serialized, so both constructors must call this to
			// rebuild isBroken.
			InitRuntimeNodes(out isBroken);
		}

		void InitRuntimeNodes(out RuntimeProperty<bool> isBroken)
		{
			// IsBroken is never stored; it is recomputed from the components whenever the trigger
			// below fires.
			CreateRuntimeProperty(PropertyNames.IsBroken, out isBroken, IsBrokenTrigger, IsBrokenCompute);
		}

		static Trigger IsBrokenTrigger_(DocumentNode node)
		{
			Bookmark bookmark = (Bookmark)node;
			// Fires when the component list itself changes (add or remove) and when any
			// component's IsBroken changes anywhere below this bookmark. Dropping either half
			// would leave IsBroken stale.
			return Trigger.CreateCompositeTrigger(Trigger.CreatePropertyTrigger(bookmark.Components, BookmarkComponentCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(bookmark, typeof(BookmarkComponent), BookmarkComponent.PropertyNames.IsBroken));
		}
		static readonly StatelessDependencyDeclarer IsBrokenTrigger = new StatelessDependencyDeclarer(IsBrokenTrigger_);

		/// <summary>
		/// True as soon as any component is broken. With no components the result is false.
		/// </summary>
		static readonly StatelessPropertyComputer<bool> IsBrokenCompute = new StatelessPropertyComputer<bool>(delegate(Elteno.Dxp.Framework.DocumentModel.DocumentNode node)
		{
			foreach (var component in ((Bookmark)node).Components)
			{
				if (component.IsBroken)
					return true;
			}
			return false;
		});

		/// <summary>
		/// Declares a dependency on this node's own IsBroken property.
		/// </summary>
		static Trigger ImageTrigger_(DocumentNode node)
		{
			return Trigger.CreatePropertyTrigger(node, PropertyNames.IsBroken);
		}
		static readonly StatelessDependencyDeclarer ImageTrigger = new StatelessDependencyDeclarer(ImageTrigger_);


		#region Properties

		/// <summary>
		/// Contains the property names of this node.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() { }

			/// <summary>
			/// The identifier of this property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName IsBroken = CreatePropertyName("IsBroken");

			/// <summary>
			/// The identifier of this property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName DisplayName = CreatePropertyName("DisplayName");

			/// <summary>
			/// The identifier of this property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Description = CreatePropertyName("Description");

			/// <summary>
			/// The identifier of this property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName CreatedBy = CreatePropertyName("CreatedBy");

			/// <summary>
			/// The identifier of this property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName CreatedDate = CreatePropertyName("CreatedDate");

			/// <summary>
			/// The identifier of this property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName ModifiedDate = CreatePropertyName("ModifiedDate");
		}


		/// <summary>
		/// Names for properties that are stored and serialized but not exposed through the public
		/// PropertyNames.
		/// </summary>
		abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames() { }

			public static readonly PropertyName Id = CreatePropertyName("Id");
			public static readonly PropertyName Components = CreatePropertyName("Components");
		}


		/// <summary>
		/// Gets the unique Guid that identifies the bookmark.
		/// </summary>
		/// <exception cref="InvalidOperationException">This node is not attached.</exception>
		[ApiVersion("2.0")]
		public Guid Id
		{
			get { return id; }
		}

		/// <summary>
		/// Gets or sets the bookmark's display name.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the supplied string is null or empty, an <see cref="ArgumentNullException"/> is thrown.
		/// </para>
		/// </remarks>
		/// <exception cref="InvalidOperationException">This node is not attached.</exception>
		[ApiVersion("2.0")]
		public string DisplayName
		{
			get { return displayName.Value; }
			set
			{
				// Null and the empty string are both rejected, so a bookmark always keeps a
				// non-empty display name once set through here.
				Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
				// An ordinal-equal value is a no-op, so ModifiedDate moves only on a real change
				// and no empty transaction is recorded.
				if (!String.Equals(value, displayName.Value, StringComparison.Ordinal))
				{
					// The name change and the ModifiedDate bump run in one transaction, so a
					// single undo reverts both.
					Transactions.ExecuteTransaction(delegate
					{
						displayName.Value = value;
						ComponentChanged();
					});
				}
			}
		}

		/// <summary>
		/// Gets or sets the bookmark's description.
		/// </summary>
		/// <remarks>
		/// <para>
		/// If the supplied string is null, an <see cref="ArgumentNullException"/> is thrown.
		/// </para>
		/// </remarks>
		/// <exception cref="InvalidOperationException">This node is not attached.</exception>
		[ApiVersion("2.0")]
		public string Description
		{
			get { return description.Value; }
			set
			{
				// Unlike DisplayName, an empty description is allowed; only null is rejected.
				Robustness.ValidateArgumentNotNull("value", value);
				if (!String.Equals(value, description.Value, StringComparison.Ordinal))
				{
					Transactions.ExecuteTransaction(delegate
					{
						description.Value = value;
						ComponentChanged();
					});
				}
			}
		}

		/// <summary>
		/// Gets the name of the client that created the bookmark.
		/// </summary>
		/// <exception cref="InvalidOperationException">This node is not attached.</exception>
		[ApiVersion("2.0")]
		public string CreatedBy
		{
			get { return createdBy.Value; }
		}

		/// <summary>
		/// Gets the bookmark created date.
		/// </summary>
		/// <exception cref="InvalidOperationException">This node is not attached.</exception>
		[ApiVersion("2.0")]
		public DateTime CreatedDate
		{
			get { return createdDate.Value; }
		}

		/// <summary>
		/// Gets the bookmark modified date.
		/// </summary>
		/// <exception cref="InvalidOperationException">This node is not attached.</exception>
		[ApiVersion("2.0")]
		public DateTime ModifiedDate
		{
			get { return modifiedDate.Value; }
		}

      internal BookmarkComponentCollection Components
		{
			get { return components; }
		}

		/// <summary>
		/// Returns which bookmark component types that can be applied using this bookmark.
		/// This is done by getting the bookmark component types that this bookmark contains
		/// except the types that are broken, as a broken type is not applyable.
		/// </summary>
		/// <returns></returns>
		internal BookmarkComponentFlags GetValidFlags()
		{
			// Example: an ActivePage component and a broken FilterSettings component give
			// ActivePage only. With no usable components the result is None.
			BookmarkComponentFlags validComponents = BookmarkComponentFlags.None;
			foreach (var component in this.Components)
			{
				if (!component.IsBroken)
					validComponents |= component.ComponentFlag;
			}
			return validComponents;
		}

		/// <summary>
		/// Gets a value that indicates broken state.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsBroken
		{
			get { return isBroken.Value; }
		}

		#endregion Properties


		#region Public Methods

		/// <summary>
		/// Updates the Bookmark with the current values.
		/// </summary>
		/// <remarks>
		/// <para>
		/// The method will update <see cref="ModifiedDate"/> and for each <see cref="BookmarkComponent"/> in the bookmark with
		/// its corresponding target. If the target of a <see cref="BookmarkComponent"/> object cannot be found, the bookmark
		/// will not be updated.
		/// </para>
		/// <para>
		/// Updating is an undoable operation.
		/// </para>
		/// </remarks>
		/// <exception cref="InvalidOperationException">This node is not attached.</exception>
		[ApiVersion("2.0")]
		public void Update()
		{
			// Checked before the transaction so that a detached bookmark fails without starting
			// one.
			if (!IsAttached)
				throw new InvalidOperationException("Cannot update non-attached bookmarks.");
	
			// Every component is refreshed inside one transaction, so the whole update undoes as a
			// single step.
			Transactions.ExecuteTransaction(delegate
			{
				foreach (var component in Components)
					component.Update();
				ComponentChanged();
			});
		}

		/// <summary>
		/// Applies the Bookmark.
		/// </summary>
		///
		/// <remarks>
		/// <para>
		/// <b>Example</b>
		/// </para>
		/// <para>
		/// Use <see cref="BookmarkManager.AddNew(string,BookmarkComponentFlags)"/> to create and apply a new bookmark:
		/// </para>
		/// <code>
		/// ((BookmarkManager)context.AnalysisItems["Bookmark Manager"]).AddNew("MyBookmark", BookmarkComponentFlags.ActiveVisual).Apply();
		/// </code>
		/// </remarks>
		/// <example><para>
		/// <b>VBScript</b>
		/// </para>
		/// <para>
		/// Use <see cref="BookmarkManager.AddNew(string,BookmarkComponentFlags)"/> to create and apply a new bookmark:
		/// </para>
		/// <code>
		/// context.AnalysisItems("Bookmark Manager").AddNew("MyBookmark", BookmarkComponentFlags.ActiveVisual).Apply()
		/// </code>
		/// </example>
		/// <exception cref="InvalidOperationException">This node is not attached.</exception>
		[ApiVersion("2.0")]
		public void Apply()
		{
			// Each public call starts from a new ExecutionContext, and that context is shared by
			// all components of this apply.
			Apply(new ExecutionContext());
		}

		internal void Apply(ExecutionContext executionContext)
		{
			if (!IsAttached)
				throw new InvalidOperationException("Cannot apply non-attached bookmarks.");

			// Components are applied in collection order inside one transaction, so the apply
			// undoes as one step.
			Transactions.ExecuteTransaction(delegate
			{
				foreach (var component in Components)
					component.Apply(executionContext);
			});
		}

		#endregion


		#region Internal Methods

		internal BookmarkComponent FindComponentByType(Type bookmarkComponentType)
		{
			Robustness.ValidateArgumentNotNull("bookmarkComponentType", bookmarkComponentType);
			// Rejects BookmarkComponent itself and unrelated types, since IsSubclassOf is false
			// for the base class.
			if (!bookmarkComponentType.IsSubclassOf(typeof(BookmarkComponent)))
				throw new ArgumentException("The parametrized type must be a subclass of BookmarkComponent.");
			foreach (BookmarkComponent component in components)
			{
				// Matches the exact runtime type, so a subclass of the requested type is not
				// returned. Returns the first match, or null when none matches.
				if (component.GetType() == bookmarkComponentType)
					return component;
			}

			return null;
		}

		/// <summary>
		/// This method is for internal use only.
		/// </summary>
		/// <exception cref="ArgumentException">The <typeparamref name="T"/> type is <see cref="BookmarkComponent"/> itself.</exception>
		[SuppressMessage("Microsoft.Design", "CA1004:GenericMethodsShouldProvideTypeParameter", Justification = "Analytic api framework.")]
		[DoNotUseOutsideAssemblyAttribute]
		internal T FindComponentByType<T>() where T : BookmarkComponent
		{
			// Caught here to give a clear message; the non-generic overload would reject it as
			// well.
			if (typeof(T) == typeof(BookmarkComponent))
				throw new ArgumentException("The parametrized type must be a subclass of BookmarkComponent.");

			return (T)FindComponentByType(typeof(T));
		}

		internal BookmarkComponentCollection AllComponents
		{
			get { return components; }
		}

		#endregion Internal Methods


		#region "Private Constructor and Serialization"

		internal Bookmark(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, out id);
			DeserializeProperty(info, context, PropertyNames.DisplayName, out displayName);
			DeserializeProperty(info, context, PropertyNames.Description, out description);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Components, out components);
			DeserializeProperty(info, context, PropertyNames.CreatedBy, out createdBy);
			DeserializeProperty(info, context, PropertyNames.CreatedDate, out createdDate);
			DeserializeProperty(info, context, PropertyNames.ModifiedDate, out modifiedDate);
			InitRuntimeNodes(out isBroken);
		}

		/// <summary>
		/// Exposes data needed to recreate a serialized instance.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// A cloned bookmark gets a new Id so it never shares an identity with its source.
			// Ordinary saves keep the existing Id.
			if (context.IsCloneSerialization())
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, Guid.NewGuid());
			else
				SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Id, id);
			// Field order here should stay in step with the deserializing constructor.
			SerializeProperty(info, context, displayName);
			SerializeProperty(info, context, description);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Components, components);
			SerializeProperty(info, context, createdBy);
			SerializeProperty(info, context, createdDate);
         SerializeProperty(info, context, modifiedDate);
      }

		#endregion
		/// <summary>
		/// Called when something in the bookmark is changed. This method is supposed to change the modified date. In this way,
		/// this date functions both as "last modified" and as a "version" as it is guaranteed to change every time anything changes.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal void ComponentChanged()
		{
			// Every change, however small, stamps the current local time, so this value also works
			// as a change marker for the bookmark.
			modifiedDate.Value = DateTime.Now;
		}
      }
}
