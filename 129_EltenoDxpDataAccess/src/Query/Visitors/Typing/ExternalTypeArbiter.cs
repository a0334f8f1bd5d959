using System.Collections.Generic;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
	/// <summary>
	/// Holds the information we need on the external SQL type system.
	/// This allows the query provider to keep all type knowledge local. 
	/// It is replacable, by the query provider henchmen for a new driver type.
	/// </summary>
	[Internal.DataAccessApi]
	public abstract class ExternalTypeArbiter
	{
		/// <summary>
		/// This class contains mappings between external SQL types and Elteno data types as well as conversioned between external SQL types.
		/// </summary>
		protected ExternalTypeArbiter(ExternalTypeMappings mappings, Signatures signatures, ExternalTypeConversions externalTypeConversions)
		{
			this.externalTypeMappings = mappings;
			this.allSignatures = signatures;
			this.externalTypeConversions = externalTypeConversions;

			// The mapper for SQL data types is built once from the same mappings used for value
			// types, so both stay consistent.
			this.sqlDataTypeMapper = new SqlDataTypeMappingVisitor(mappings);
		}

		private readonly ExternalTypeMappings externalTypeMappings;
		private readonly SqlDataTypeMappingVisitor sqlDataTypeMapper;
		private readonly Signatures allSignatures;
		private readonly ExternalTypeConversions externalTypeConversions;

		/// <summary>
		/// Produces a default external type for a DataValueType.
		/// </summary>
		public virtual ExternalTypeInfo ProvideDefaultTypeFor(DataValueType dataValueType)
		{
			return externalTypeMappings.ProvideDefaultTypeFor(dataValueType);
		}

		/// <summary>
		/// Produces a default external type for a column type.
		/// </summary>
		public virtual ExternalTypeInfo ProvideDefaultTypeFor(SqlDataType dataType)
		{
			return sqlDataTypeMapper.ExternalTypeFor(dataType);
		}

		/// <summary>
		/// Produces an external type for a column type.
		/// </summary>
		public virtual ExternalTypeInfo ProvideTypeFor(string systemSpecificDataType)
		{
			return externalTypeMappings.ProvideTypeFor(systemSpecificDataType);
		}

		/// <summary>
		/// Produces signatures for functionName.
		/// </summary>
		public virtual bool TryGetFunction(string functionName, out IList<FunctionType> types)
		{
			return allSignatures.TryGetFunction(functionName, out types);
		}

		/// <summary>
		/// Determines whether 'left' is the same as or a subtype of 'right.' Assumes that left and right are builtin, i.e don't have the 'wrapper' property.
		/// </summary>
		public virtual bool IsSubtype(ExternalTypeInfo left, ExternalTypeInfo right)
		{
			return externalTypeConversions.IsSubtype(left, right);
		}

		/// <summary>
		/// Chooses a constant type and external dta type prefix for a constant with a particular value type. Note that the value type needs to propagate and cut down on the set of
		/// options, as long as wantedType allows a specialization.
		/// </summary>
		public virtual bool ChooseConstantType(DataValueType dataValueType, ExternalTypeInfo wantedType, out ExternalTypeInfo chosenType, out string systemSpecificDataType)
		{
			return externalTypeConversions.ChooseConstantType(dataValueType, wantedType, out chosenType, out systemSpecificDataType);
		}

		/// <summary>
		/// Tries to convert 'type' to 'wantedType'. Converts from special type to special type if appropriate. Might introduce e.g type casts around.
		/// </summary>
		public virtual bool TryConvert(ExternalTypeInfo type, ExternalTypeInfo wantedType, out ExternalTypeInfo chosenType, out string systemSpecificDataType)
		{
			return externalTypeConversions.TryConvert(type, wantedType, out chosenType, out systemSpecificDataType);
		}
	}
}
