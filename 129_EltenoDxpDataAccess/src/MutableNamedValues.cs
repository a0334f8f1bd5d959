using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// A mutable named collection of values
	/// </summary>
	/// <remarks>Used to transport enumeration columns and selected prompt values</remarks>
	[DataAccessApi]
	public sealed class MutableNamedValues
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MutableNamedValues"/> class
		/// </summary>
		public MutableNamedValues()
		{
			// Both collections start empty, so AsImmutable never sees null for them unless Values
			// is set to null, which NamedValues rejects.
			Values = new List<PromptValue>();
			Attributes = new Dictionary<string, string>();
		}

		/// <summary>
		/// Gets or sets the name of the value collection
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the value type of collection values
		/// </summary>
		public DataValueType ValueType { get; set; }
		
		/// <summary>
		/// Gets or sets the collection of values
		/// </summary>
		public IReadOnlyList<PromptValue> Values { get; set; }

		/// <summary>
		/// Gets the collections attributes
		/// </summary>
		public IDictionary<string, string> Attributes { get; private set; }

		/// <summary>
		/// Converts this mutable NamedValues instance to an immutable instance.
		/// </summary>
		public NamedValues AsImmutable()
		{
			// Values is taken as it stands; NamedValues copies it into its own list, so later
			// changes to this object do not leak in.
			return new NamedValues(Name, ValueType, Values, Attributes);
		}
	}
}
