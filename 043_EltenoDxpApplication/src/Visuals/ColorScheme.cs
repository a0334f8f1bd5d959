using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Represents a color scheme, which is the base class for
	/// all theme implementations.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable, System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	[Obsolete("Use Coloring instead")]
	public abstract class ColorScheme : DocumentNode
	{
		/// <summary>
		/// The property names supported by ColorScheme.
		/// </summary>
		[ApiVersion("2.0")]
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1034:NestedTypesShouldNotBeVisible")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			// This class cannot be instantiated.
			///<exclude/>
			protected PropertyNames() { }

			/// <summary>
			/// The name of the Title property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Title = CreatePropertyName("Title");
		}

		private readonly UndoableProperty<string> title;

		/// <summary>
		/// Creates an instance of a ColorScheme.
		/// </summary>
		/// <param name="title">The title to use for this ColorScheme.</param>
		[Protected]
		internal ColorScheme(string title) {
			// Creates the title as an undoable property, so changing Title can be undone and is
			// tracked with the document.
			CreateProperty(PropertyNames.Title, out this.title, title);
		}

		/// <summary>
		/// Duplicates the whole subtree, so the copy includes any properties that subclasses
		/// create.
		/// </summary>
		internal ColorScheme Copy() {
			return DuplicateSubtree<ColorScheme>();
		}

		/// <summary>
		/// Gets or sets the title of the color scheme.
		/// </summary>
		public string Title {
			[ApiVersion("2.0")]
			get {
				return this.title.Value;
			}
			[ApiVersion("2.0")]
			set {
				// The assignment goes through the undoable property, so it is recorded for undo.
				this.title.Value = value;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the current ColorScheme.
		/// </summary>
		/// <returns>A string containing the title of this ColorScheme.</returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
		public override string ToString() {
			return this.title.Value;
		}

		#region deserialization

		/// This constructor is required for serialization.
		///<exclude/>
		protected ColorScheme(SerializationInfo info, StreamingContext context)
			: base(info, context) {
				// Reads Title under the same property name that GetObjectData writes, so the two
				// must stay in step.
				DeserializeProperty(info, context, PropertyNames.Title, out this.title);
		}

		/// <summary>
		/// Sets up serialization info.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// The base data is written first and then this node's own property. The deserializing
			// constructor reads them in the same layering.
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.title);
		}

		#endregion
	}
}
