using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// A sort rule for the Sort method in DataColumnProvider.<br />
	/// <seealso cref="DataColumnProvider.Sort(System.Collections.Generic.IEnumerable{SortRule}, System.Threading.CancellationToken)"/>
	/// </summary>
	[Serializable]
	[PersistenceVersion(6, 0)]
	[ApiVersion("2.1.0")]
	public sealed class SortRule : ISerializable
	{
		/// <summary>
		/// Both fields are readonly, so a rule is immutable once constructed.
		/// </summary>
		private readonly string property;
		private readonly SortOrder order;

		/// <summary>
		/// The property to sort by.
		/// </summary>
		public string Property
		{
			[ApiVersion("2.1.0")]
			get  { return property; }
		}

		/// <summary>
		/// The order in which to sort.
		/// </summary>
		public SortOrder Order
		{
			[ApiVersion("2.1.0")]
			get  { return order; }
		}

		/// <summary>
		/// Constructs a SortRule from its property and order.
		/// </summary>
		/// <param name="property">The property to sort by, can be e.g. DescriptiveProperties.PropertyName or DataPropertyDescriptor.Name.</param>
		/// <param name="order">The order in which to sort.</param>
		[ApiVersion("2.1.0")]
		public SortRule(string property, SortOrder order)
		{
			this.property = property;
			this.order = order;
		}

		/// <summary>
		/// Deserialization constructor. The keys "property" and "order" must stay the same as in
		/// GetObjectData, or persisted rules will no longer load.
		/// </summary>
		private SortRule(SerializationInfo info, StreamingContext context)
		{
			property = info.GetString("property");
			// The order is read back as a SortOrder because GetObjectData writes it with that
			// type.
			order = (SortOrder)info.GetValue("order", typeof(SortOrder));
		}

		/// <summary>
		/// Gets object data to serialize.
		/// </summary>
		/// <param name="info">Stores the serialized data. Cannot be null.</param>
		/// <param name="context">The serialization context. Cannot be null.</param>
		/// <exception cref="ArgumentNullException">
		/// Either <paramref name="info"/> or <paramref name="context"/> is null.
		/// </exception>
		[ApiVersion("2.1.0")]
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// These key names are part of the persisted format and must match the deserialization
			// constructor.
			info.AddValue("property", property);
			info.AddValue("order", order, typeof(SortOrder));
		}
	}
}
