using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Mods
{
	/// <summary>
	/// Base class for mod properties.
	/// </summary>
	[Serializable]
	[PersistenceVersion(47, 0)]
	[PersistenceCompatibilityTypeAdded(47, 0)]
	internal abstract class ModProperty
	: DocumentNode
	{
		/// <summary>
		/// Filled through the out parameter of the read-only property helpers in both constructors.
		/// </summary>
		private readonly string name;

		/// <summary>
		/// Creates a new instance of this type.
		/// </summary>
		/// <param name="name">The name.</param>
		protected ModProperty(string name)
		{
			// Name is registered as a read-only document property, so it is fixed after
			// construction.
			this.CreateReadOnlyProperty(PropertyNames.Name, name, out this.name);
		}

		protected ModProperty(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Must use the same property name as GetObjectData, or the name is lost on load.
			this.DeserializeReadOnlyProperty(info, context, PropertyNames.Name, out this.name);
		}

		/// <summary>
		/// Defines valid property names.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// The protected constructor keeps this holder of static names from being instantiated
			/// directly.
			/// </summary>
			protected PropertyNames()
			{
			}

            /// <summary>
            /// Gets the name property.
            /// </summary>
            public static readonly PropertyName Name = CreatePropertyName("Name");

			/// <summary>
			/// Gets the value property.
			/// </summary>
			public static readonly PropertyName Value = CreatePropertyName("Value");
		}

		/// <summary>
		/// The name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// Sets the value of this property from the content of a <see cref="JsonBundle"/>.
		/// </summary>
		/// <param name="bundle">The bundle.</param>
		public abstract void SetFromBundle(JsonBundle bundle);

		/// <summary>
		/// Writes the value of this property to a <see cref="JsonBundle"/>.
		/// This function is overridden by subclasses with specialized value serialization.
		/// </summary>
		/// <param name="bundle">The bundle.</param>
		public abstract void WriteToBundle(JsonBundle bundle);

		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data goes in first, matching the base-then-derived order of the
			// deserialization constructors.
			base.GetObjectData(info, context);
			this.SerializeReadOnlyProperty(info, context, PropertyNames.Name, this.name);
		}
	}

	/// <summary>
	/// Base class for mod properties with specialized types.
	/// </summary>
	/// <typeparam name="T">The property type.</typeparam>
	[Serializable]
	[PersistenceVersion(40, 0)]
	[PersistenceCompatibilityTypeAdded(40, 0)]
	[DoNotUseOutsideAssemblyAttribute]
	internal abstract class ModProperty<T>
	: ModProperty
	{
		/// <summary>
		/// Kept as an UndoableProperty so that value changes take part in the document's undo
		/// handling.
		/// </summary>
		private readonly UndoableProperty<T> value;

		/// <summary>
		/// Creates a new instance of this type.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="initialValue">The initial value.</param>
		protected ModProperty(string name, T initialValue)
		: base(name)
		{
			// The initial value is set during construction, before the node belongs to a document.
			this.CreateProperty(PropertyNames.Value, out this.value, initialValue);
		}

		protected ModProperty(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.Value, out this.value);
		}

		/// <summary>
		/// Gets or sets the property value.
		/// </summary>
		/// <value>The value.</value>
		public virtual T Value
		{
			get { return this.value.Value; }
			// Goes through the undoable property instead of a field, so overrides should call this
			// setter to keep undo working.
			set { this.value.Value = value; }
		}

		/// <inheritdoc />
#pragma warning disable CSE0003
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
#pragma warning restore CSE0003
		{
			base.GetObjectData(info, context);
			// Written under the Value property name, which the deserialization constructor reads
			// back.
			this.SerializeProperty(info, context, this.value);
		}
	}
}
