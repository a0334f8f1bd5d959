using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Collections;

namespace Elteno.Dxp.Data.Formatters
{
	/// <summary>
	/// A base class representing a formatter for parts of a date (year, month or day).
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
    internal abstract class DatePartFormatter : DataFormatterBase
	{
		/// <summary>
		/// Category has no read-only check, so it can change even on a read-only formatter.
		/// </summary>
		private DatePartFormatCategory category;

		/// <summary>
		/// Gets the time level for the formatter
		/// </summary>
		public abstract TimeHierarchyLevel TimeLevel { get; }

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		/// <param name="category"></param>
		protected DatePartFormatter(DatePartFormatCategory category) : base()
		{
			this.category = category;
		}

		/// <summary>
		/// Serialization constructor for this class.
		/// </summary>
		protected DatePartFormatter(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Needs the "Category" entry written by GetObjectData; data without it throws here.
			category = (DatePartFormatCategory)info.GetValue("Category", typeof(DatePartFormatCategory));
		}

		/// <summary>
		/// Gets or sets the category.
		/// </summary>
		public DatePartFormatCategory Category
		{
			get { return category; }
			set { category = value; }
		}

		/// <summary>
		/// Determines whether the specified object is identical with the current object.
		/// </summary>
		/// <param name="obj">
		/// The object to compare with the current object.
		/// </param>
		/// <returns>
		/// <c>true</c> if the specified Object is equal to the current object; 
		/// otherwise, false.
		/// </returns>
		public override bool Equals(object obj)
		{
			if (obj == null) return false;

			DatePartFormatter other = obj as DatePartFormatter;
			if (ReferenceEquals(other, null)) return false;

			// The base comparison covers culture, empty text and ExactParse; category is checked
			// after it.
			if (!base.Equals(obj))
				return false;

			if (!category.Equals(other.category))
				return false;

			return true;
		}

		/// <summary>
		/// Returns the hash code for this object.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = 23;

			// Combines the base hash with the category, matching the fields Equals compares.
			hash = hash * 37 + base.GetHashCode();
			hash = hash * 37 + category.GetHashCode();

			return hash;
		}

		/// <summary>
		/// Serializes this <see cref="DatePartFormatter"/> for the <see cref="ISerializable" /> system
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			info.AddValue("Category", category);
		}

		internal override void AddToHashValue(HashValueBuilder hashValueBuilder)
		{
			base.AddToHashValue(hashValueBuilder);
			// The category name goes into the hash value, so renaming an enum member changes
			// stored hash values.
			hashValueBuilder.Add(category.ToString());
		}
	}
}
