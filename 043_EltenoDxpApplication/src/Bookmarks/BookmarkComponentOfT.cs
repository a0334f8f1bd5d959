namespace Elteno.Dxp.Application.Bookmarks
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Application.ActionLinks;
	using Elteno.Dxp.Framework.ApplicationModel;
	using Elteno.Dxp.Internal;

	/// <summary>
	/// Bookmark component with arguments.
	/// </summary>
	/// <typeparam name="TArgs">The type of the arguments.</typeparam>
	[Serializable]
	[DoNotUseOutsideAssembly]
	[Dxp.Framework.Persistence.PersistenceVersion(2, 0)]
	internal abstract class BookmarkComponent<TArgs> : BookmarkComponent where TArgs : ApplyBookmarkComponentArgument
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
			[DoNotUseOutsideAssembly]
			internal PropertyNames()
			{
			}
		}

		#endregion // PropertyNames class

		/// <summary>
		/// Initializes an instance of the BookmarkComponent`TArgs\ class.
		/// </summary>
		internal BookmarkComponent()
		{
		}

		#region Methods

		/// <summary>
		/// Sealed so that argument components always apply through the overload that takes an
		/// argument, using the default argument here.
		/// </summary>
		internal sealed override void Apply(ExecutionContext executionContext)
		{
			Apply(executionContext, CreateDefaultArgumentOverride());
		}

		/// <summary>
		/// Applies this bookmark component to the document.
		/// </summary>
		/// <param name="executionContext">The execution context</param>
		/// <param name="argument">Argument to use</param>
		/// <exception cref="System.InvalidOperationException">Thrown if the document is not active.</exception>
		internal abstract void Apply(ExecutionContext executionContext, TArgs argument);

		/// <summary>
		/// Each subclass supplies its default argument, for example an ApplyFilterBookmarkArgument
		/// whose method is SetAllFilters.
		/// </summary>
		internal abstract TArgs CreateDefaultArgumentOverride();

		/// <summary>
		/// Applies this bookmark component to the document.
		/// </summary>
		/// <param name="argument">Argument to use</param>
		/// <exception cref="InvalidOperationException">Thrown if the document is not active.</exception>
		public void Apply(TArgs argument)
		{
			Apply(new ExecutionContext(), argument);
		}

		/// <summary>
		/// Creates a default argument can be used to apply this component explicitly with <see cref="ApplyBookmarkComponentDocumentOperation"/>.
		/// </summary>
		/// <returns>Default argument or null if component doesn't support explicit application.</returns>
		public override ApplyBookmarkComponentArgument CreateDefaultArgument()
		{
			// Returns the typed default, so callers that only know the base type can still get the
			// argument.
			return CreateDefaultArgumentOverride();
		}

		/// <inheritdoc/>
		[DoNotUseOutsideAssembly]
		internal override void VisitDocumentOperation(ApplyBookmarkComponentDocumentOperation documentOperation, ExecutionContext executionContext)
		{
			// Dispatches to the instance visitor so that the operation can pass its own TArgs
			// argument.
			documentOperation.AcceptVisitor(this, executionContext);
		}

		#endregion // Methods

		#region Serialization

		/// <summary>
		/// Serialization constructor for the BookmarkComponent`TArgs\ class.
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
