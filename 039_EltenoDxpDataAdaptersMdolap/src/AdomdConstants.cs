namespace Elteno.Dxp.Data.Adapters.Mdolap
{
	/// <summary>
	/// Values used in the ADOMD library
	/// </summary>
	internal enum ComErrorCode
	{
		/// <summary>
		/// HRESULT returned when the object is no longer valid.
		/// </summary>
		ObjectNoLongerValid = -2146824868,

		/// <summary>
		/// HRESULT for: Provider cannot be found. It may not be properly installed.
		/// </summary>
		ProvideCannotBeFound = -2146824582,

		/// <summary>
		/// HRESULT returned when the object is closed.
		/// </summary>
		ObjectClosed = -2146824584,

		/// <summary>
		/// HRESULT returned when the operation cannot be performed.
		/// </summary>
		UnableToPerformOperation = -2146825037,

		/// <summary>
		/// HRESULT returned when the authorization fails.
		/// </summary>
		AuthorizationFailed = -2147217843,
	}

	/// <summary>
	/// The type of a member definition.
	/// The possible values are based on the PS7 OLE DB for OLAP 2.0 specification.
	/// Please read the specification for details.
	/// </summary>
	internal enum MdolapLevelType
		{
			/// <summary>
			/// The levels for all dimensions.
			/// </summary>
			All = 1,

			/// <summary>
			/// The calculated measure.
			/// </summary>
			Calculated = 2,

			/// <summary>
			/// The account level.
			/// </summary>
			Account = 0x1014,

			/// <summary>
			/// The BOM resource level.
			/// </summary>
			BomResource = 0x1012,

			/// <summary>
			/// The channel level.
			/// </summary>
			Channel = 0x1061,

			/// <summary>
			/// The company level.
			/// </summary>
			Company = 0x1042,

			/// <summary>
			/// The currency destination level.
			/// </summary>
			CurrencyDestination = 0x1052,

			/// <summary>
			/// The currency source level.
			/// </summary>
			CurrencySource = 0x1051,

			/// <summary>
			/// The customer level.
			/// </summary>
			Customer = 0x1021,

			/// <summary>
			/// The customer group level.
			/// </summary>
			CustomerGroup = 0x1022,

			/// <summary>
			/// The customer household level.
			/// </summary>
			CustomerHousehold = 0x1023,

			/// <summary>
			/// The GEO city level.
			/// </summary>
			GeoCity = 0x2006,

			/// <summary>
			/// The GEO continent level.
			/// </summary>
			GeoContinent = 0x2001,

			/// <summary>
			/// The GEO country level.
			/// </summary>
			GeoCountry = 0x2003,

			/// <summary>
			/// The GEO county level.
			/// </summary>
			GeoCounty = 0x2005,

			/// <summary>
			/// The GEO point level.
			/// </summary>
			GeoPoint = 0x2008,

			/// <summary>
			/// The GEO postal code level.
			/// </summary>
			GeoPostalCode = 0x2007,

			/// <summary>
			/// The GEO region level.
			/// </summary>
			GeoRegion = 0x2002,

			/// <summary>
			/// The GEO state or province level.
			/// </summary>
			GeoStateOrProvince = 0x2004,

			/// <summary>
			/// The org unit level.
			/// </summary>
			OrgUnit = 0x1011,

			/// <summary>
			/// The person level.
			/// </summary>
			Person = 0x1041,

			/// <summary>
			/// The product level.
			/// </summary>
			Product = 0x1031,

			/// <summary>
			/// The product group level.
			/// </summary>
			ProductGroup = 0x1032,

			/// <summary>
			/// The promotion level.
			/// </summary>
			Promotion = 0x1071,

			/// <summary>
			/// The quantitative level.
			/// </summary>
			Quantitative = 0x1013,

			/// <summary>
			/// The representative level.
			/// </summary>
			Representative = 0x1062,

			/// <summary>
			/// The reserved1 level.
			/// </summary>
			Reserved1 = 8,

			/// <summary>
			/// The scenario level.
			/// </summary>
			Scenario = 0x1015,

			/// <summary>
			/// The time level.
			/// </summary>
			Time = 4,

			/// <summary>
			/// The time days level.
			/// </summary>
			TimeDays = 0x204,

			/// <summary>
			/// The time half years level.
			/// </summary>
			TimeHalfYears = 0x24,

			/// <summary>
			/// The time hours level.
			/// </summary>
			TimeHours = 0x304,

			/// <summary>
			/// The time minutes level.
			/// </summary>
			TimeMinutes = 0x404,

			/// <summary>
			/// The time months level.
			/// </summary>
			TimeMonths = 0x84,

			/// <summary>
			/// The time quarters level.
			/// </summary>
			TimeQuarters = 0x44,

			/// <summary>
			/// The time seconds level.
			/// </summary>
			TimeSeconds = 0x804,

			/// <summary>
			/// The time undefined level.
			/// </summary>
			TimeUndefined = 0x1004,

			/// <summary>
			/// The time weeks level.
			/// </summary>
			TimeWeeks = 0x104,

			/// <summary>
			/// The time years level.
			/// </summary>
			TimeYears = 0x14,

			/// <summary>
			/// The utility level.
			/// </summary>
			Utility = 0x1016,

			/// <summary>
			/// The regular level.
			/// </summary>
			Regular = 0
		}

	/// <summary>
	/// Enumerates distinct type of hierarchies exposed via MdxAdapter.
	/// </summary>
	internal enum AdomdHierarchyOrigin
	{
		/// <summary>
		/// User hierarchies.
		/// </summary>
		UserHierarchy = 1,
		/// <summary>
		/// Attribute hierarchies.
		/// </summary>
		AttributeHierarchy = 2,
		/// <summary>
		/// Parent child hierarchies.
		/// </summary>
		ParentChildHierarchy = 3
	}
}
