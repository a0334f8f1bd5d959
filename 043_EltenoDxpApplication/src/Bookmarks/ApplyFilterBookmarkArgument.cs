namespace Elteno.Dxp.Application.Bookmarks
{
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// The argument for <see cref="FilterBookmarkComponent"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal sealed class ApplyFilterBookmarkArgument : ApplyBookmarkComponentArgument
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
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Indicates how the bookmark should be applied to the table.
			/// Corresponds to the <see cref="Method"/> property.
			/// </summary>
			public static readonly PropertyName Method = CreatePropertyName("Method");
		}

		#endregion // PropertyNames class

		/// <summary>
		/// Persisted and undoable, so a change of method is recorded in the document's undo
		/// history.
		/// </summary>
		private readonly UndoableProperty<FilterBookmarkApplyMethod> method;

		#region Properties

		/// <summary>
		/// Controls how to apply filters contained in a filter bookmark.
		/// </summary>
		/// <exception cref="ArgumentException">If the specified value is not a valid FilterBookmarkApplyMethod value.</exception>
		public FilterBookmarkApplyMethod Method
		{
			get
			{
				return this.method.Value;
			}

			set
			{
				// Rejects integers cast to the enum that are not among its defined members, before
				// they are stored.
				Dxp.Internal.Utilities.Robustness.ValidateEnum("Method", typeof(FilterBookmarkApplyMethod), value);
				this.method.Value = value;
			}
		}

		#endregion // Properties

		#region Constructors

		/// <summary>
		/// Initializes an instance of the ApplyFilterBookmarkArgument class.
		/// </summary>
		public ApplyFilterBookmarkArgument()
		{
			// With no method given, the argument defaults to SetAllFilters.
			CreateProperty(PropertyNames.Method, out this.method, FilterBookmarkApplyMethod.SetAllFilters);
		}

		/// <summary>
		/// Initializes an instance of the ApplyFilterBookmarkArgument class.
		/// </summary>
		/// <param name="method">How to apply filter bookmarks.</param>
		/// <exception cref="ArgumentException">If the specified value is not a valid FilterBookmarkApplyMethod value.</exception>
		public ApplyFilterBookmarkArgument(FilterBookmarkApplyMethod method)
		{
			// Validated before CreateProperty so that an invalid value is never stored.
			Dxp.Internal.Utilities.Robustness.ValidateEnum("method", typeof(FilterBookmarkApplyMethod), method);
			CreateProperty(PropertyNames.Method, out this.method, method);
		}

		#endregion // Constructors

		#region Serialization

		/// <summary>
		/// Serialization constructor for the ApplyFilterBookmarkArgument class.
		/// </summary>
		/// <param name="info">Serialization info.</param>
		/// <param name="context">Serialization context.</param>
		internal ApplyFilterBookmarkArgument(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The value read from the stream is not passed through ValidateEnum.
			DeserializeProperty(info, context, PropertyNames.Method, out this.method);
		}

		/// <summary>
		/// Serializes this instance of <see cref="ApplyFilterBookmarkArgument"/> to a <see cref="SerializationInfo"/> object.
		/// </summary>
		/// <param name="info">The System.Runtime.Serialization.SerializationInfo to populate with data.</param>
		/// <param name="context">The destination for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Written after the base data, in the same order the serialization constructor reads
			// it.
			SerializeProperty(info, context, this.method);
		}

		#endregion // Serialization
	}
}
