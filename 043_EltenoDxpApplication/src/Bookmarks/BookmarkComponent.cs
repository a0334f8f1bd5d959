namespace Elteno.Dxp.Application.Bookmarks
{
	using System;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Application.ActionLinks;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// The class that defines a component of a bookmark as well as methods to apply the component and update it to the current state of the document.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal abstract class BookmarkComponent : DocumentNode
	{
		#region PropertyNames class

		/// <summary>
		/// The class that defines the property names for a document node.
		/// </summary>
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes an instance of the PropertyNames class.
			/// </summary>
			[DoNotUseOutsideAssembly]
			internal PropertyNames()
			{
			}

			/// <summary>
			/// True if the component is broken.
			/// Corresponds to the <see cref="IsBroken"/> property.
			/// </summary>
			public static PropertyName IsBroken = CreatePropertyName("IsBroken");

			/// <summary>
			/// The display name of the component.
			/// Corresponds to the <see cref="DisplayName"/> property.
			/// </summary>
			internal static PropertyName DisplayName = CreatePropertyName("DisplayName");
		}

		#endregion // PropertyNames class

		#region Constructors

		/// <summary>
		/// Initializes an instance of the BookmarkComponent class.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal BookmarkComponent()
		{
		}

		#endregion // Constructors

		#region Properties

		/// <summary>
		/// Gets the flag that represents the type of this component.
		/// </summary>
		internal abstract BookmarkComponentFlags ComponentFlag { get; }

		/// <summary>
		/// Gets the display name of this component.
		/// </summary>
		internal abstract string DisplayName { get; }

		/// <summary>
		/// True if the component is broken and cannot be applied to anything in the document.
		/// </summary>
		public abstract bool IsBroken { get; }

		/// <summary>
		/// Gets if this component can execute in thin client.
		/// </summary>
		internal abstract bool CanExecuteInThinClient { get; }

		#endregion // Properties

		#region Methods

		/// <summary>
		/// Applies this bookmark component to the document.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown if the document is not active.</exception>
		internal abstract void Apply(ExecutionContext executionContext);

		/// <summary>
		/// Applies this bookmark component to the document.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if the document is not active.</exception>
		public void Apply()
		{
			// A fresh ExecutionContext is created for each call, so error messages logged by Apply
			// are not returned to the caller.
			Apply(new ExecutionContext());
		}

		/// <summary>
		/// Updates this component to what is currently represented in the document.
		/// </summary>
		/// <exception cref="InvalidOperationException">Thrown if the component is not directly contained in a bookmark.</exception>
		public abstract void Update();

		/// <summary>
		/// Notifies this component that it has been modified.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual void NotifyChanged()
		{
			// Requires a Bookmark ancestor; a component that is not under a bookmark fails here.
			Context.GetAncestor<Bookmark>().ComponentChanged();
		}

		/// <summary>
		/// Visit the <see cref="ApplyBookmarkComponentDocumentOperation"/>.
		/// </summary>
		/// <param name="documentOperation">Visited document operation.</param>
		/// <param name="executionContext">Execution context to use.</param>
		[DoNotUseOutsideAssembly]
		internal virtual void VisitDocumentOperation(ApplyBookmarkComponentDocumentOperation documentOperation, ExecutionContext executionContext)
		{
			// Components without arguments are dispatched through the static visitor, with no
			// argument.
			ApplyBookmarkComponentDocumentOperation.AcceptVisitor(this, executionContext);
		}

		/// <summary>
		/// Creates a default argument can be used to apply this component explicitly with <see cref="ApplyBookmarkComponentDocumentOperation"/>.
		/// </summary>
		/// <returns>Default argument or null if component doesn't support explicit application.</returns>
		public virtual ApplyBookmarkComponentArgument CreateDefaultArgument()
		{
			// Null means the component has no argument and cannot be applied explicitly with an
			// argument.
			return null;
		}

		#endregion // Methods

		#region Serialization

		/// <summary>
		/// Serialization constructor for the BookmarkComponent class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		internal BookmarkComponent(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// Serializes this instance of <see cref="BookmarkComponent"/> to a <see cref="SerializationInfo"/> object.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
		/// <param name="context">The destination this serialization will be stored.</param> 
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#endregion // Serialization
	}
}
