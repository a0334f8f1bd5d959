/*
 * Turns validation results from the SOAP service into immutable objects with a localized
 * description. The constructor copies the element id, attribute name, fault code and string
 * values, and builds a data source item only when the service sent one. It maps the fault level
 * text to FaultLevel, converts the joined and not-joined path arrays into immutable lists of
 * DataSourceTable, and then picks a description resource by fault code.
 * WrapInternalValidationResults applies the constructor to a whole array, and ContainsError and
 * ContainsWarning scan a list of wrapped results by level. Instances are not modified after
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using System.Linq;
using DataSourceElementPath = Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceElementPath;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// The result returned from a validation request on a Information Link and the related data
    /// source.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling",
        Justification = "Refactoring is possible, but not so easy and rewards not clear")]
    internal sealed class ValidationResult
    {
        // Codes
        public const string FaultCodeDataSourceConnectionFailed = "DataSourceConnectionFailed";
        /// <summary>
        /// The constructor's switch compares these codes with exact, case-sensitive string matching
        /// against the service's faultCode. A code that is not listed here gets an empty
        /// description rather than an exception.
        /// </summary>
        public const string FaultCodeNoDataSourceCredentials = "NoDataSourceCredentials";
        public const string FaultCodeDataSourceReadonly = "DataSourceReadonly";
        public const string FaultCodeIdenticalJoinTargets = "IdenticalJoinTargets";
        public const string FaultCodeIncompleteJoinPath = "IncompleteJoinPath";
        public const string FaultCodeMissingProcedureJoin = "MissingProcedureJoin";
        public const string FaultCodeInvalidDataSourceConfiguration = "InvalidDataSourceConfiguration";
        public const string FaultCodeInvalidDataSourceName = "InvalidDataSourceName";
        public const string FaultCodeInvalidDataSourceType = "InvalidDataSourceType";
        public const string FaultCodeInvalidDataType = "InvalidDataType";
        public const string FaultCodeInvalidDataSourceElementReference = "InvalidDataSourceElementReference";
        public const string FaultCodeInvalidExpression = "InvalidExpression";
        public const string FaultCodeInvalidJoinColumnCount = "InvalidJoinColumnCount";
        public const string FaultCodeInvalidJoinType = "InvalidJoinType";
        public const string FaultCodeInvalidProcedureType = "InvalidProcedureType";
        public const string FaultCodeInvalidElementName = "InvalidElementName";
        public const string FaultCodeJoinTargetNotInCondition = "JoinTargetNotInCondition";
        public const string FaultCodeMissingJoinTarget = "MissingJoinTarget";
        public const string FaultCodeNoResultColumns = "NoResultColumns";
        public const string FaultCodeUnresolvedDataSourceElementReference = "UnresolvedDataSourceElementReference";
        public const string FaultCodeUnresolvedDataSourceReference = "UnresolvedDataSourceReference";
        public const string FaultCodeUnresolvedIMElementReference = "UnresolvedIMElementReference";
        public const string FaultCodeImportError = "ImportError";
        public const string FaultCodePivotColumnNotInInformationLink = "PivotColumnNotInInformationLink";
        public const string FaultCodePivotColumnHidden = "PivotColumnHidden";
        public const string FaultCodeInvalidElementId = "InvalidElementID";
        public const string FaultCodeNotAuthorized = "NotAuthorized";

        /// <summary>
        /// Only Warning is compared in the constructor. Any other level text, including Error, an
        /// unknown word or null, becomes FaultLevel.Error.
        /// </summary>
        private const string Error = "Error";
        private const string Warning = "Warning";

        /// <summary>
        /// Filled in the constructor from the service's joinedTables paths, keeping their order,
        /// and returned directly by JoinedTables.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "joinTables",
            Justification = "Fine, since the immutable list doesn't hold any resources")]
        private readonly ImmutableList<DataSourceTable> joinTables;
        /// <summary>
        /// Assigned only in the constructor, like the readonly fields, and read by the
        /// IncompleteJoinPath description as well as by NotJoinedTables.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "notJoinedTables",
            Justification = "Fine, since the immutable list doesn't hold any resources")]
        private ImmutableList<DataSourceTable> notJoinedTables;
        /// <summary>
        /// Set from the service element id by GuidConverter. It is reused as the description
        /// argument for the element id, pivot column and authorization codes.
        /// </summary>
        private readonly Guid elementId;
        private readonly string attributeName;
        private readonly DataSourceItem dataSourceItem;
        private readonly string faultCode;
        private readonly FaultLevel faultLevel;
        /// <summary>
        /// The array taken from the service result as is. StringValues returns this same array, and
        /// the description switch indexes into it.
        /// </summary>
        private string[] stringValues;
        /// <summary>
        /// Set once at the end of the constructor; it is string.Empty for fault codes that the
        /// switch does not list.
        /// </summary>
        private string localizedDescription;

        /// <summary>
        /// The id of the referenced element.
        /// </summary>
        public Guid ElementId
        {
            get { return this.elementId; }
        }

        /// <summary>
        /// The name of the faulty attribute.
        /// </summary>
        public string AttributeName
        {
            get { return this.attributeName; }
        }

        /// <summary>
        /// The data source item referenced in the fault.
        /// </summary>
        public DataSourceItem DataSourceItem
        {
            // Null when the service result carried no dataSourceElement.
            get { return this.dataSourceItem; }
        }

        /// <summary>
        /// The faultCode that identifies a specific fault type.
        /// </summary>
        public string FaultCode
        {
            get { return this.faultCode; }
        }

        /// <summary>
        /// Indicates the level of a fault.
        /// </summary>
        public FaultLevel FaultLevel
        {
            get { return this.faultLevel; }
        }

        /// <summary>
        /// A localized text describing the current fault.
        /// </summary>
        public string LocalizedDescription
        {
            get { return this.localizedDescription; }
        }

        /// <summary>
        /// Gets a collection of joined tables. These tables are columns sources in the relation
        /// defined by the validated data source element item conditions.
        /// </summary>
        public System.Collections.Generic.IList<DataSourceTable> JoinedTables
        {
            // Built even when the service sent no joinedTables array; in that case the builder has
            // zero items added.
            get { return this.joinTables; }
        }

        /// <summary>
        /// Indicates a collection of tables in the query path that was not included in the joins.
        /// </summary>
        public System.Collections.Generic.IList<DataSourceTable> NotJoinedTables
        {
            get { return this.notJoinedTables; }
        }

        /// <summary>
        /// The string values of the description tags in the validation result.
        /// </summary>
        public string[] StringValues
        {
            get { return this.stringValues; }
        }

        /// <summary>
        /// Returns true if at least one result in the provided list is an error, false otherwise
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static bool ContainsError(IList<ValidationResult> results)
        {
            // Returns at the first error found. An empty list returns false, and a null list
            // throws when foreach starts.
            foreach (ValidationResult result in results)
            {
                if (result.FaultLevel == FaultLevel.Error)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true if at least one result in the provided list is a warning, false otherwise
        /// </summary>
        /// <param name="results"></param>
        /// <returns></returns>
        public static bool ContainsWarning(IList<ValidationResult> results)
        {
            // Only FaultLevel.Warning counts, so a list that holds nothing but errors returns
            // false.
            foreach (ValidationResult result in results)
            {
                if (result.FaultLevel == FaultLevel.Warning)
                {
                    return true;
                }
            }
            return false;
        }

        [DoNotUseOutsideAssembly]
        internal ValidationResult(Services.ZalviniaSoapServices.ValidationResult result)
        {
            this.elementId = GuidConverter.Convert(result.elementId);
            this.attributeName = result.attributeName;
            // Codes whose description uses DataSourceItem.DisplayPath (IdenticalJoinTargets,
            // InvalidDataSourceElementReference, JoinTargetNotInCondition,
            // UnresolvedDataSourceElementReference) rely on this branch having run.
            if (result.dataSourceElement != null)
            {
                this.dataSourceItem = DataSourceItem.Create(result.dataSourceElement);
            }

            this.faultCode = result.faultCode;

            // The constant is on the left so that a null faultLevel does not throw. string.Equals
            // is ordinal here, so "warning" in lower case maps to Error.
            if (Warning.Equals(result.faultLevel))
            {
                this.faultLevel = FaultLevel.Warning;
            }
            else
            {
                this.faultLevel = FaultLevel.Error;
            }

            // Both table lists are built before the description switch because the
            // IncompleteJoinPath case formats them.
            ImmutableListBuilder<DataSourceTable> joinTablesBuilder = new ImmutableListBuilder<DataSourceTable>();
            if (result.joinedTables != null)
            {
                foreach (DataSourceElementPath path in result.joinedTables)
                {
                    joinTablesBuilder.Add(new DataSourceTable(path));
                }
            }
            this.joinTables = joinTablesBuilder.Build();

            ImmutableListBuilder<DataSourceTable> notJoinedTablesBuilder = new ImmutableListBuilder<DataSourceTable>();
            if (result.notJoinedTables != null)
            {
                foreach (DataSourceElementPath path in result.notJoinedTables)
                {
                    notJoinedTablesBuilder.Add(new DataSourceTable(path));
                }
            }
            this.notJoinedTables = notJoinedTablesBuilder.Build();

            // Must be assigned before the switch, which reads index 0, and for one code index 1.
            // Codes that format stringValues[0] need the service to send at least one value.
            this.stringValues = result.stringValue;

            // A null faultCode matches no case and falls to default, which gives an empty
            // description.
            switch (this.faultCode)
            {
                case FaultCodeDataSourceConnectionFailed:
                    // Picks the extended message only when a second, non-empty value exists. For
                    // example, {"Sales", "timeout"} formats both values, while {"Sales"} or
                    // {"Sales", ""} uses the short resource with "Sales" only.
                    if (this.stringValues.Length > 1 && this.stringValues[1] != null && this.stringValues[1].Length > 0)
                    {
                        this.localizedDescription = Localization.Format(Resources.ValidationResult_DataSourceConnectionFailedEx,
                            this.stringValues[0], this.stringValues[1]);
                    }
                    else
                    {
                        this.localizedDescription = Localization.Format(Resources.ValidationResult_DataSourceConnectionFailed,
                            this.stringValues[0]);
                    }
                    break;
                case FaultCodeNoDataSourceCredentials:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_NoDataSourceCredentials,
                        this.stringValues[0]);
                    break;
                case FaultCodeDataSourceReadonly:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_DataSourceReadonly,
                        this.stringValues[0]);
                    break;
                case FaultCodeIdenticalJoinTargets:
                    // This is a description from the data source item path, not from the string
                    // values, so DataSourceItem must be set.
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_IdenticalJoinTargets,
                        this.DataSourceItem.DisplayPath);
                    break;
                case FaultCodeImportError:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_ImportError,
                        this.stringValues[0]);
                    break;
                case FaultCodeIncompleteJoinPath:
                    // Both lists are rendered by CreateDataSourceItemPathString. Joined paths A
                    // and B with no not-joined tables give "'A', 'B'" and an empty string.
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_IncompleteJoinPath,
                        CreateDataSourceItemPathString(joinTables), CreateDataSourceItemPathString(notJoinedTables));
                    break;
                case FaultCodeMissingProcedureJoin:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_MissingProcedureJoin,
                        this.stringValues[0]);
                    break;

                // Attribute errors
                case FaultCodeInvalidDataSourceConfiguration:
                    // This is the only case that formats the attribute name, which goes together
                    // with the first string value.
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidDataSourceConfiguration,
                        this.AttributeName, this.stringValues[0]);
                    break;
                case FaultCodeInvalidDataSourceElementReference:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidDataSourceElementReference,
                        this.DataSourceItem.DisplayPath);
                    break;
                case FaultCodeInvalidDataSourceName:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidDataSourceName, this.stringValues[0]);
                    break;
                case FaultCodeInvalidDataSourceType:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidDataSourceType, this.stringValues[0]);
                    break;
                case FaultCodeInvalidDataType:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidDataType, this.stringValues[0]);
                    break;
                case FaultCodeInvalidElementName:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidElementName, this.stringValues[0]);
                    break;
                case FaultCodeInvalidExpression:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidExpression, this.stringValues[0]);
                    break;
                case FaultCodeInvalidJoinColumnCount:
                    // The resource is formatted with no arguments, so the string values are not
                    // read for this code.
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidJoinColumnCount);
                    break;
                case FaultCodeInvalidJoinType:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidJoinType, this.stringValues[0]);
                    break;
                case FaultCodeInvalidProcedureType:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidProcedureType, this.stringValues[0]);
                    break;
                case FaultCodeJoinTargetNotInCondition:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_JoinTargetNotInCondition,
                        this.DataSourceItem.DisplayPath);
                    break;
                case FaultCodeMissingJoinTarget:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_MissingJoinTarget);
                    break;
                case FaultCodeNoResultColumns:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_NoResultColumns);
                    break;
                case FaultCodeUnresolvedDataSourceElementReference:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_UnresolvedDataSourceElementReference,
                        this.DataSourceItem.DisplayPath);
                    break;
                case FaultCodeUnresolvedDataSourceReference:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_UnresolvedDataSourceReference,
                        this.stringValues[0]);
                    break;
                case FaultCodeUnresolvedIMElementReference:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_UnresolvedIMElementReference,
                        this.stringValues[0]);
                    break;
                // This case and the pivot and authorization cases describe the fault by the
                // element guid, not by the string values.
                case FaultCodeInvalidElementId:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_InvalidElementId,
                        this.ElementId);
                    break;
                case FaultCodePivotColumnNotInInformationLink:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_PivotColumnNotInInformationLink,
                        this.ElementId);
                    break;
                case FaultCodePivotColumnHidden:
                    // Falls back to the element id when the service gave no column name. For
                    // example, a null or "" first value makes the message show the guid's default
                    // string form.
                    string columnName = this.stringValues[0];
                    if (string.IsNullOrEmpty(columnName))
                    {
                        columnName = this.ElementId.ToString();
                    }
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_PivotColumnHidden, columnName);
                    break;
                case FaultCodeNotAuthorized:
                    this.localizedDescription = Localization.Format(Resources.ValidationResult_NotAuthorized, this.ElementId);
                    break;
                default:
                    // string.Empty rather than null, so LocalizedDescription can be used without a
                    // null check for unknown codes.
                    this.localizedDescription = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Quotes each table's DisplayPath and joins them with a comma and a space. One table "T1"
        /// gives "'T1'", and a null or empty list gives string.Empty.
        /// </summary>
        private static string CreateDataSourceItemPathString(IList<DataSourceTable> items)
        {
            if (items == null || items.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                string[] tableNames = new string[items.Count];
                for (int i = 0; i < tableNames.Length; i++)
                {
                    tableNames[i] = "'" + items[i].DisplayPath + "'";
                }

                return string.Join(", ", tableNames);
            }
        }

        [DoNotUseOutsideAssembly]
        internal static ValidationResult[] WrapInternalValidationResults(Services.ZalviniaSoapServices.ValidationResult[] results)
        {
            // The output keeps the input's length and order. A null input array throws when Length
            // is read.
            ValidationResult[] wrappedResults = new ValidationResult[results.Length];
            for (int i = 0; i < results.Length; i++)
            {
                // Each element goes through the constructor, so an element whose code expects
                // string values it does not carry throws here and stops the whole conversion.
                wrappedResults[i] = new ValidationResult(results[i]);
            }
            return wrappedResults;
        }
    }
}
