/*
 * Property holders for report metadata, in which the extended metadata maps each detail column key
 * to its data type and label.
 */
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Adapters.Salesforce.Salesforce2
{
    internal class SalesforceReportField
    {
        public string DataType { get; set; }
        public string Label { get; set; }
    }

    internal class SalesforceReportExtendedMetadata
    {
        public Dictionary<string, SalesforceReportField> DetailColumnInfo { get; set; }
    }

    internal class SalesforceReportSchema
    {
        public SalesforceReportExtendedMetadata ReportExtendedMetadata { get; set; }
    }
}
