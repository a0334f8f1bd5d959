/*
 * Identifies a labelled marker by an array of category values. Two identifiers are equal when
 * their arrays have the same length and equal elements, and the hash is built from the same
 * elements, so they work as keys. Serialization writes the array under one name, which the
 * deserializing constructor reads back.
 */
using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Application.Visuals.Labels
{
	/// <summary>
	/// Identifies a labelled scatter marker by information about its categories.
	///  </summary>
	[Serializable]
	[Immutable]
	[Elteno.Dxp.Framework.Persistence.NotPersisted]
	internal class LabelledMarkerIdentifier : LabelledItemIdentifier
	{
		private readonly object[] categoryIdentifiers;

		/// <summary>
		/// Constructor for internal use.
		/// </summary>
		public LabelledMarkerIdentifier(object[] categoryIdentifiers)
			: base()
		{
			this.categoryIdentifiers = categoryIdentifiers;
		}

		protected LabelledMarkerIdentifier(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// This name must match the one written in GetObjectData below, or deserialization
			// fails to find the value.
			categoryIdentifiers = (object[])info.GetValue("CategoryIdentifiers", typeof(object[]));
		}

		public object[] CategoryIdentifiers
		{
			get { return categoryIdentifiers; }
		}

		public override bool Equals(object obj)
		{
			LabelledMarkerIdentifier other = obj as LabelledMarkerIdentifier;
			if (other == null)
			{
				return false;
			}

			// Arrays of different lengths never match, which also keeps the indexed loop below
			// within both arrays.
			if (this.categoryIdentifiers.Length != other.categoryIdentifiers.Length)
			{
				return false;
			}
			for (int i = 0; i < this.categoryIdentifiers.Length; ++i)
			{
				if (!Object.Equals(this.categoryIdentifiers[i], other.categoryIdentifiers[i]))
				{
					return false;
				}
			}
			return true;

		}

		public override int GetHashCode()
		{
			int result = 23;
			for (int i = 0; i < categoryIdentifiers.Length; ++i)
			{
				// Null elements add 0, matching Object.Equals treating two nulls as equal. An
				// empty array gives 23, and {a, null} gives (23*37 + hash(a))*37.
				result = result * 37 + (this.categoryIdentifiers[i] == null ? 0 : this.categoryIdentifiers[i].GetHashCode());
			}
			return result;
		}

		#region LabelledIdentifier implementation
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("CategoryIdentifiers", categoryIdentifiers);
		}
		#endregion
	}
}
