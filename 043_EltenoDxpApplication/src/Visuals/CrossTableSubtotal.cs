namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// A subtotal in a Cross Table.
	/// </summary>
	[Serializable]
	[ApiVersion("3.3.0")]
	[PersistenceVersion(8, 0)]
	public sealed class CrossTableSubtotal : DocumentNode
	{
		/// <summary>
		/// Names for updatable properties of this type.
		/// </summary>
		[ApiVersion("3.3.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Protected constructor to prevent instantiation.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The name of the <see cref="Visible"/> property.
			/// </summary>
			[ApiVersion("3.3.0")]
			public static readonly PropertyName Visible = CreatePropertyName("Visible");
			internal static readonly PropertyName LevelName = CreatePropertyName("LevelName");
		}

		private readonly UndoableProperty<bool> visible;
		private readonly UndoableProperty<string> levelName;

		internal CrossTableSubtotal(string levelName)
		{
			// The level name is fixed at construction; it is the key that UpdateSubtotals uses to
			// carry visibility across rebuilds of the collection.
			CreateProperty(PropertyNames.LevelName, out this.levelName, levelName);
			// A new level starts hidden; callers that need another state set Visible afterwards.
			CreateProperty(PropertyNames.Visible, out this.visible, false);
		}

		private CrossTableSubtotal(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Reads the same two properties that GetObjectData writes, so the two methods must
			// change together.
			DeserializeProperty(info, context, PropertyNames.LevelName, out this.levelName);
			DeserializeProperty(info, context, PropertyNames.Visible, out this.visible);
		}

		/// <summary>
		/// Gets or sets whether the subtotal for the level is visible. If this property is true, the subtotal is visible.
		/// </summary>
		[ApiVersion("3.3.0")]
		public bool Visible
		{
			get
			{
				return this.visible.Value;
			}
			set
			{
				this.visible.Value = value;
			}
		}

		/// <summary>
		/// Internal and read-only, so only the constructor decides which level a subtotal belongs
		/// to.
		/// </summary>
		internal string LevelName
		{
			get
			{
				return this.levelName.Value;
			}
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Stores the name with the visibility so that a loaded document can match saved
			// settings to its levels by name.
			SerializeProperty(info, context, this.levelName);
			SerializeProperty(info, context, this.visible);
		}
	}
}
