using System;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal
{
    /// <summary>
    /// Numeric codes for member data types, generation types, consolidation operators and share
    /// options, kept as constants so they can be compared with raw values read from the native
    /// side. The data type codes are UInt16, the same width as MdxMember.DataType, while the other
    /// groups are int.
    /// </summary>
    static class EssbaseNativeConstants
    {
        public const UInt16 UnknownDataType = 0;
        public const UInt16 NumericDataType = 1;
        public const UInt16 StringDataType = 2;
        public const UInt16 DateTimeDataType = 3;
        public const int GenerationTypeRegular = 0;
        public const int GenerationTypeTime = 1;

        /// <summary>
        /// Seven consolidation codes, numbered 0 to 6 with no gaps.
        /// </summary>
        public const int ConsolidationTypeAddition = 0;
        public const int ConsolidationTypeSubtraction = 1;
        public const int ConsolidationTypeMultiplication = 2;
        public const int ConsolidationTypeDivision = 3;
        public const int ConsolidationTypePercent = 4;
        public const int ConsolidationTypeNoop = 5;
        public const int ConsolidationTypeNever = 6;

        // Shared options
        public const int ShareDefault = 0;
        public const int ShareNever = 1;
        public const int ShareLabel = 2;
        public const int ShareMember = 3;
        public const int ShareDynCalcStore = 4;
        public const int ShareDynCalcNoStore = 5;
        public const int ShareStoreData = 6;

    }
}
