namespace ADODB
{
	/// <summary>
	/// The ADO schema rowsets that Connection.OpenSchema reads (values of the ADO type library).
	/// </summary>
	public enum SchemaEnum
	{
		adSchemaProviderSpecific = -1,
		adSchemaCatalogs = 1,
		adSchemaCubes = 32,
		adSchemaDimensions = 33,
		adSchemaHierarchies = 34,
		adSchemaLevels = 35,
		adSchemaMeasures = 36,
		adSchemaProperties = 37,
		adSchemaMembers = 38
	}
}
