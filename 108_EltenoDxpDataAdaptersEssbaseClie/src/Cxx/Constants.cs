/*
 * Numeric codes shared with the native structs: member cache sizing defaults whose names match the
 * two ConfigureMembersCaching parameters, and values for the DataType, ConsolidationType and
 * ShareOption fields.
 */
namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx;

internal static class Constants
{
    public const uint DefaultMembersCacheMaxEntries = 50_000;
    /// <summary>
    /// With the defaults, 12,500 is a quarter of the 50,000-entry maximum.
    /// </summary>
    public const uint DefaultMembersCacheShrinkSize = 12_500;

    public const ushort UnknownDataType = 0;
    public const ushort NumericDataType = 1;
    public const ushort StringDataType = 2;
    public const ushort DateTimeDataType = 3;

    public const int GenerationTypeRegular = 0;
    public const int GenerationTypeTime = 1;
    /// <summary>
    /// Codes 0 to 6 follow the same order as the AccountMetadata operator characters +, -, *, /, %,
    /// ~ and ^.
    /// </summary>
    public const int ConsolidationTypeAddition = 0;
    public const int ConsolidationTypeSubtraction = 1;
    public const int ConsolidationTypeMultiplication = 2;
    public const int ConsolidationTypeDivision = 3;
    public const int ConsolidationTypePercent = 4;
    public const int ConsolidationTypeNoop = 5;
    public const int ConsolidationTypeNever = 6;

    public const int ShareDefault = 0;
    public const int ShareNever = 1;
    public const int ShareLabel = 2;
    public const int ShareMember = 3;
    public const int ShareDynCalcStore = 4;
    public const int ShareDynCalcNoStore = 5;
    public const int ShareStoreData = 6;
}
