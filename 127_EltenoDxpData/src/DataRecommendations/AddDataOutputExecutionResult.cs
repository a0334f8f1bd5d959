/*
 * Describes what an add-data run produced: the table, whether it is newly created, and either the
 * last added producer or the last added column. The public constructor leaves the column null,
 * while CreateForColumn leaves the producer null and marks the table as not new.
 */
namespace Elteno.Dxp.Data.DataRecommendations;

internal class AddDataOutputExecutionResult {
    public AddDataOutputExecutionResult(DataTable dataTable, DataColumnProducer lastAddedProducer, bool isNewlyCreatedTable) : this (dataTable, lastAddedProducer, null, isNewlyCreatedTable) {
    }

    private AddDataOutputExecutionResult(DataTable dataTable, DataColumnProducer lastAddedProducer, DataColumn lastAddedColumn, bool isNewlyCreatedTable) {
        IsNewlyCreatedTable = isNewlyCreatedTable;
        DataTable = dataTable;
        LastAddedProducer = lastAddedProducer;
        LastAddedColumn = lastAddedColumn;
    }

    public static AddDataOutputExecutionResult CreateForColumn(DataTable dataTable, DataColumn lastAddedColumn) => new AddDataOutputExecutionResult(dataTable, null, lastAddedColumn, false);

    public bool IsNewlyCreatedTable { get; }

    public DataTable DataTable { get; }

    public DataColumnProducer LastAddedProducer { get; }

    public DataColumn LastAddedColumn { get; }
}
