using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
	/// <summary>
	/// Base class offering selectable data/values that can be used by HTML tags in an HTML text area.
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal abstract class ValueProvider : DocumentNode
	{
		/// <summary>
		/// Base class to hold property names of different instance members.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <exclude/>
			protected PropertyNames() { }

			/// <summary>
			/// Identifies the IncludeNoneAlternative property.
			/// </summary>
			public static readonly PropertyName IncludeNoneAlternative = CreatePropertyName("IncludeNoneAlternative");

			/// <summary>
			/// Identifies the SelectionConstraints property.
			/// </summary>
			public static readonly PropertyName SelectionConstraints = CreatePropertyName("SelectionConstraints");
		}

		private readonly UndoableProperty<bool> includeNoneAlternative;
		private readonly UndoableProperty<SelectionConstraints> selectionConstraints;

		/// <summary>
		/// Gets the OptionSet of tuples of values and their associated (presentable) name. This consists of pairs of name/value. 
		/// This is usually the result of inspecting a collection of data.
		/// </summary>
		public abstract IEnumerable<NameValuePair> Values { get; }

		/// <summary>
		/// Gets the values at the specified selected indices.
		/// </summary>
		public abstract List<object> GetSelectedValues(IEnumerable<int> selectedIndices);

		/// <summary>
		/// Determines whether the specified data type is supported.
		/// </summary>
		public abstract bool SupportsDataType(DataType dataType);

		/// <summary>
		/// Gets the trigger tracking changes to the values of the provider.
		/// </summary>
		protected abstract Trigger GetTriggerCore();

		/// <summary>
		/// Creates a new instance of the <see cref="ValueProvider"/> class.
		/// </summary>
		protected ValueProvider()
		{
			// Properties are created through the document node so that changes can be undone and
			// persisted; the option for "none" is off by default and the constraints start as
			// null.
			CreateProperty(PropertyNames.IncludeNoneAlternative, out includeNoneAlternative, false);
			CreateProperty(PropertyNames.SelectionConstraints, out selectionConstraints, null);
		}

		// For serialization

		/// <summary>
		/// Creates a new instance of the <see cref="ValueProvider"/> class using the specified state data.
		/// </summary>
		/// <param name="info"> The stream from which the object should be deserialized. </param>
		/// <param name="context"> The destination for this serialization. </param>
		protected ValueProvider(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Each field is read back under the same property name it was stored with, so renaming
			// an entry in PropertyNames breaks loading of saved documents.
			DeserializeProperty(info, context, PropertyNames.IncludeNoneAlternative, out includeNoneAlternative);
			DeserializeProperty(info, context, PropertyNames.SelectionConstraints, out selectionConstraints);
		}

		/// <summary>
		/// Gets a value indicating whether the provider is valid.
		/// </summary>
		public virtual bool IsValid
		{
			// Providers are valid unless a derived class overrides this.
			get { return true; }
		}

		/// <summary>
		/// A trigger to track changes to the set of values.
		/// </summary>
		public Trigger ValuesTrigger
		{
			get
			{
				// Only IncludeNoneAlternative is tracked here, since it changes the offered
				// values; SelectionConstraints is left out, so changing it alone does not fire
				// this trigger.
				return Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(this, PropertyNames.IncludeNoneAlternative),
					GetTriggerCore());
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether a "none" alternative is included.
		/// </summary>
		public bool IncludeNoneAlternative
		{
			get { return includeNoneAlternative.Value; }
			set { includeNoneAlternative.Value = value; }
		}

		/// <summary>
		/// Gets or sets the selection constraints.
		/// </summary>
		public SelectionConstraints SelectionConstraints
		{
			// May return null when no constraints have been set.
			get { return selectionConstraints.Value; }
			set { selectionConstraints.Value = value; }
		}

		/// <summary>
		/// Gets a value indicating whether the provider offers a range.
		/// </summary>
		public virtual bool IsRange => false;


		/// <summary>
		/// Called while serializing the object.
		/// </summary>
		/// <param name="info"> The stream to populate with data. </param>
		/// <param name="context"> The destination for this serialization. </param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// The names written here must match the ones read in the deserialization constructor;
			// adding a property means updating both places together.
			SerializeProperty(info, context, includeNoneAlternative);
			SerializeProperty(info, context, selectionConstraints);
		}
	}
}
