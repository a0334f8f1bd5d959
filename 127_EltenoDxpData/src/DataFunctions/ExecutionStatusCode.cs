/*
 * Enumerates failures met while evaluating data function arguments, such as parse or type-check
 * errors, an exceeded row count limit, or disallowed grouping and over expressions.
 */
namespace Elteno.Dxp.Data.DataFunctions
{
    internal enum ExecutionStatusCode
    {
        ArgumentHasReferencesToMultipleTables,
        ArgumentCouldNotBeParsedCorrectly,
        ExpectedSingleValueButGotMultiple,
        CouldNotFindMarkingOrFiltering,
        ArgumentCouldNotBeTypeChecked,
        ArgumentReturnedAnInvalidDataType,
        RowCountLimitExceededForArgument,
        ExpectedOneExpression,
        CouldNotFindProperty,
        EmptyExpressionProbablyDueToNoMatchingCSearchColumns,
        GroupingWithoutColumns,
        NonAggregatedExpressionWithGrouping,
        DataTablePropertyWithoutTableReference,
        FilterCannotBeApplied,
        OverExpressionsNotAllowed
    }
}
