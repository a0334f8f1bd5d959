using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
	/// <summary>
	/// Defines constraints for selection when setting multiple values in the control.
	/// </summary>
	[Serializable, PersistenceVersion(6, 0)]
	internal class SelectionConstraints : DocumentNode
	{
		private readonly UndoableProperty<int?> mininum;
		private readonly UndoableProperty<int?> maximum;

		/// <summary>
		/// Initializes an instance of the <see cref="SelectionConstraints"/> class.
		/// </summary>
		public SelectionConstraints()
		{
			// Both bounds start unset, so a new instance accepts any selection count.
			CreateProperty(PropertyNames.Minimum, out mininum, default(int?));
			CreateProperty(PropertyNames.Maximum, out maximum, default(int?));
		}

		/// <summary>
		/// Initializes an instance of the <see cref="SelectionConstraints"/> class.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public SelectionConstraints(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Minimum, out mininum);
			DeserializeProperty(info, context, PropertyNames.Maximum, out maximum);
		}

		/// <summary>
		/// Gets or sets the minimum value of a <see cref="SelectionConstraints"/>.
		/// </summary>
		public int? Minimum
		{
			get { return mininum.Value; }
			set { mininum.Value = value; }
		}

		/// <summary>
		/// Gets or sets the maximum value of a <see cref="SelectionConstraints"/>.
		/// </summary>
		public int? Maximum
		{
			get { return maximum.Value; }
			set { maximum.Value = value; }
		}

		/// <summary>
		/// Determines if the number of selected values is valid.
		/// </summary>
		/// <param name="selectedValuesCount">The number of selected values.</param>
		/// <returns>Returns true if the number of selected values are valid. Otherwise false.</returns>
		public bool IsValid(int selectedValuesCount)
		{
			// A missing bound is not checked; with neither set any count is valid, for example
			// minimum 2 and no maximum accepts 2 or more.
			if (mininum.Value.HasValue && maximum.Value.HasValue)
			{
				// Both bounds are inclusive: with minimum 1 and maximum 3, counts 1 to 3 are
				// valid.
				return selectedValuesCount >= mininum.Value.Value && selectedValuesCount <= maximum.Value.Value;
			}
			if (maximum.Value.HasValue && !mininum.Value.HasValue)
			{
				return selectedValuesCount <= maximum.Value.Value;
			}
			if (mininum.Value.HasValue && !maximum.Value.HasValue)
			{
				return selectedValuesCount >= mininum.Value.Value;
			}
			return true;
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data. </param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization. </param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// The write order of properties matches the read order in the deserializing
			// constructor.
			SerializeProperty(info, context, mininum);
			SerializeProperty(info, context, maximum);
		}

		/// <summary>
		/// The full names of the properties in the class
		/// </summary>
		public abstract new class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes an instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Contains the full name of the <see cref="Minimum"/> property.
			/// </summary>
			public static readonly PropertyName Minimum = DocumentNode.PropertyNames.CreatePropertyName("Minimum");

			/// <summary>
			/// Contains the full name of the <see cref="Maximum"/> property.
			/// </summary>
			public static readonly PropertyName Maximum = DocumentNode.PropertyNames.CreatePropertyName("Maximum");
		}
	}
}
