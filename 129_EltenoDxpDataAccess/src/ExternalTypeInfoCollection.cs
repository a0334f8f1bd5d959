namespace Elteno.Dxp.Data.Access
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;

	using Elteno.Dxp.Data.Access.Query;
	using Elteno.Dxp.Json;

	/// <summary>
	/// An object that holds external source types and a default external source type.
	/// </summary>
	[Elteno.Dxp.Internal.DataAccessApi]
	public sealed class ExternalTypeInfoCollection : IEnumerable<ExternalTypeInfo>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ExternalTypeInfoCollection"/> class.
		/// </summary>
		/// <param name="externalTypes">The external source types to include in the collection.</param>
		/// <param name="defaultType">The default external source type.</param>
		public ExternalTypeInfoCollection(IEnumerable<ExternalTypeInfo> externalTypes, ExternalTypeInfo defaultType)
		{
			// Copies the input to a list so later changes to the caller's sequence do not show
			// here; a null sequence throws.
			this.ExternalTypes = externalTypes.ToList().AsReadOnly();
			this.DefaultExternalType = defaultType;
		}
		
		internal ExternalTypeInfoCollection(JsonBundle bundle)
		{
			// A missing "DefaultExternalType" entry leaves DefaultExternalType null, which
			// ToJsonBundle then omits.
			var defaultType = bundle.GetBundle("DefaultExternalType");
			if (defaultType != null)
			{
				this.DefaultExternalType = new ExternalTypeInfo(defaultType);
			}

			var typesBundles = bundle.GetBundles("ExternalTypes");
			this.ExternalTypes = typesBundles.Select(b => new ExternalTypeInfo(b)).ToList().AsReadOnly();
		}

		/// <summary>
		/// Gets the external source types in the collection.
		/// </summary>
		public ReadOnlyCollection<ExternalTypeInfo> ExternalTypes { get; private set; }

		/// <summary>
		/// Gets the default external source type.
		/// <para>If null then no external source default type is defined.
		/// </para>
		/// </summary>
		public ExternalTypeInfo DefaultExternalType { get; private set; }

		/// <summary>
		/// Gets an enumerator for the external type info collection.
		/// </summary>
		/// <returns>An enumerator.</returns>
		public IEnumerator<ExternalTypeInfo> GetEnumerator()
		{
			return this.ExternalTypes.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.ExternalTypes.GetEnumerator();
		}

		internal JsonBundle ToJsonBundle()
		{
			JsonBundle bundle = new JsonBundle();

			// Writing the default only when set keeps the shape readable by the bundle
			// constructor, which treats a missing entry as no default.
			if (this.DefaultExternalType != null)
			{
				bundle["DefaultExternalType"] = this.DefaultExternalType.ToJsonBundle();
			}

			// The list is always written, even when empty.
			bundle["ExternalTypes"] = this.ExternalTypes.Select(t => t.ToJsonBundle()).ToList();
			return bundle;
		}
	}
}
