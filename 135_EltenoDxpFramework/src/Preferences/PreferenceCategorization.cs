/*
 * Pairs a category with a sub-category and serves as the dictionary key under which
 * PreferenceCache groups preference values, so equality and hashing compare both strings. It
 * round-trips through ISerializable under the names "category" and "subCategory", and ToString
 * joins the two parts with " - ".
 */
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Preferences
{
	/// <summary>
	/// Represents a preference categorization.
	/// </summary>
	[System.Serializable]
	[PersistenceVersion(1, 0)]
	internal class PreferenceCategorization : ISerializable
	{
		private string category;
		private string subCategory;

		/// <summary>
		/// Initializes a new instance of the <see cref="PreferenceCategorization"/> class.
		/// </summary>
		internal PreferenceCategorization(string category, string subCategory)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("category", category);
			Robustness.ValidateArgumentNotNullOrEmptyString("subCategory", subCategory);
			this.category = category;
			this.subCategory = subCategory;
		}

		/// <summary>
		/// Gets the category.
		/// </summary>
		internal string Category
		{
			get { return category; }
		}

		/// <summary>
		/// Gets the sub category.
		/// </summary>
		internal string SubCategory
		{
			get { return subCategory; }
		}


		#region Serialization Constructor


		/// <summary>
		/// The serialized strings are read without the constructor's checks, so a deserialized
		/// instance can hold a null or empty category or sub-category.
		/// </summary>
		protected PreferenceCategorization(SerializationInfo info, StreamingContext context)
		{
			category = info.GetString("category");
			subCategory = info.GetString("subCategory");
		}

		#endregion

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("category", category);
			info.AddValue("subCategory", subCategory);
		}

		#endregion

		/// <summary>
		/// Static object.Equals compares the strings by value and treats two nulls as equal, so two
		/// deserialized instances with null parts compare equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			PreferenceCategorization prefCat = obj as PreferenceCategorization;
			return prefCat != null &&
				   Equals(category, prefCat.category) &&
				   Equals(subCategory, prefCat.subCategory);
		}

		public override int GetHashCode()
		{
			// An instance with a null or empty part always hashes to 23 rather than throwing on a
			// null string. For example, ("A", null) and (null, "B") both hash to 23 but are not
			// equal.
			int hash = 23;
			if (string.IsNullOrEmpty(category) || string.IsNullOrEmpty(subCategory))
				return hash;

			hash = (hash * 37) + category.GetHashCode();
			hash = (hash * 37) + subCategory.GetHashCode();
			return hash;
		}

		public override string ToString()
		{
			return category + " - " + subCategory;
		}
	}
}
