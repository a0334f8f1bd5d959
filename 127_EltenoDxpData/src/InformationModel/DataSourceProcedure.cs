/*
 * Models a stored procedure found in a data source and can build a default information model from
 * it. Each instance keeps the catalog and schema it was found under; both are null for a
 * root-level procedure. It uses them to derive its relative path, its element path and its search
 * expression. A "returns-table" property on the source element sets ReturnsTable.
 * CreateDefaultModelCore calls GetAttributes, which lists the procedure's children through the
 * manager and checks its parameter columns. Only a valid procedure that returns data gets a
 * procedure element, followed by an information link that references that element.
 */
using LibraryItem = Elteno.Dxp.Framework.Library.LibraryItem;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using GuidConverter = Elteno.Dxp.Services.GuidConverter;

namespace Elteno.Dxp.Data.InformationModel
{
    [DoNotUseOutsideAssembly]
    internal sealed class DataSourceProcedure : DataSourceItem
    {
        /// <summary>
        /// Property key read from the source element. Its value must be exactly "true"
        /// (case-sensitive) to set returnsTable, so "True" or a missing key both give false.
        /// </summary>
        private const string keyReturnsTable = "returns-table";

        private readonly string catalog;
        private readonly string schema;
        /// <summary>
        /// Read by GetAttributes of a parent procedure when this instance appears among its
        /// children, to decide whether that parent returns data.
        /// </summary>
        private readonly bool returnsTable;

        /// <summary>
        /// Built from an element path, where catalog and schema may be null. returnsTable keeps its
        /// default false because no element properties are available here.
        /// </summary>
        public DataSourceProcedure(DataSourceElementPath path)
            : base(GuidConverter.Convert(path.dataSourceId), path.dataSourceName, path.procedure, DataSourceItemType.DataSourceProcedure, BuildPath(path))
        {
            this.catalog = path.catalog;
            this.schema = path.schema;
        }

        /// <summary>
        /// Shared by the schema, catalog and procedure constructors below. The parent supplies the
        /// data source id and name, and BuildPath(parent, element) supplies the relative path.
        /// </summary>
        private DataSourceProcedure(DataSourceItem parent, DataSourceElement element, string catalog, string schema)
            : base(parent.DataSourceId, parent.DataSourceName, element, DataSourceItemType.DataSourceProcedure, BuildPath(parent, element))
        {
            this.catalog = catalog;
            this.schema = schema;
            string returnsTableValueTemp;
            if (DataSourceItem.GetProperties(element).TryGetValue(keyReturnsTable, out returnsTableValueTemp))
            {
                this.returnsTable = returnsTableValueTemp.Equals("true");
            }
            else
            {
                this.returnsTable = false;
            }
        }

        /// <summary>
        /// Procedure under a schema: both catalog and schema come from the schema item, so the path
        /// is the schema's path plus the procedure name.
        /// </summary>
        public DataSourceProcedure(DataSourceSchema schema, DataSourceElement element)
            : this(schema, element, schema.Catalog, schema.Name)
        {
        }

        /// <summary>
        /// Procedure directly under a catalog: schema stays null, and IsRoot is false because the
        /// catalog is set.
        /// </summary>
        public DataSourceProcedure(DataSourceCatalog catalog, DataSourceElement element)
            : this(catalog, element, catalog.Name, null)
        {
        }

        /// <summary>
        /// Procedure element that is a child of a procedure. Catalog and schema are copied from the
        /// parent, and BuildPath returns the parent's path unchanged, so the two share one relative
        /// path.
        /// </summary>
        public DataSourceProcedure(DataSourceProcedure procedure, DataSourceElement element)
            : this(procedure, element, procedure.catalog, procedure.schema)
        {
        }

        /// <summary>
        /// Root-level procedure with neither catalog nor schema. Its path is just the separator
        /// followed by the element's label name.
        /// </summary>
        public DataSourceProcedure(System.Guid dataSourceId, string dataSourceName, DataSourceElement element)
            : base(dataSourceId, dataSourceName, element, DataSourceItemType.DataSourceProcedure, DataSourceItem.PathSeparator + element.label.name)
        {
            this.catalog = null;
            this.schema = null;
            string returnsTableValueTemp;
            if (DataSourceItem.GetProperties(element).TryGetValue(keyReturnsTable, out returnsTableValueTemp))
            {
                this.returnsTable = returnsTableValueTemp.Equals("true");
            }
            else
            {
                this.returnsTable = false;
            }
        }

        /// <summary>
        /// True only when neither catalog nor schema is set, as with the data-source-level
        /// constructor or an element path with both levels null.
        /// </summary>
        public override bool IsRoot
        {
            get
            {
                return this.catalog == null && schema == null;
            }
        }

        /// <summary>
        /// Appends each non-null level with a leading separator, and always appends the procedure
        /// name. For catalog Sales, a null schema and procedure P, the result is separator, Sales,
        /// separator, P. With both levels null it is separator, P.
        /// </summary>
        private static string BuildPath(DataSourceElementPath path)
        {
            StringBuilder fullPath = new StringBuilder();

            if (path.catalog != null)
            {
                fullPath.Append(DataSourceItem.PathSeparator + path.catalog);
            }

            if (path.schema != null)
            {
                fullPath.Append(DataSourceItem.PathSeparator + path.schema);
            }

            fullPath.Append(DataSourceItem.PathSeparator + path.procedure);

            return fullPath.ToString();
        }

        /// <summary>
        /// A procedure parent's path is returned as is, so a procedure-typed child does not add its
        /// own name. Any other parent gets the separator and the label name appended.
        /// </summary>
        private static string BuildPath(DataSourceItem parent, DataSourceElement element)
        {
            if (parent.ElementType == DataSourceItemType.DataSourceProcedure)
            {
                return parent.RelativePath;
            }

            return parent.RelativePath + DataSourceItem.PathSeparator + element.label.name;
        }

        public string Catalog
        {
            get
            {
                return this.catalog;
            }
        }

        public string Schema
        {
            get
            {
                return this.schema;
            }
        }

        public bool ReturnsTable
        {
            get
            {
                return this.returnsTable;
            }
        }

        /// <summary>
        /// Starts from the parent path, which carries only id, name, catalog and schema, and fills
        /// the procedure slot with this item's name.
        /// </summary>
        public override DataSourceElementPath ToDataSourceElementPath()
        {
            DataSourceElementPath dataSourceElementPath = this.ToParentDataSourceElementPath();
            dataSourceElementPath.procedure = Name;
            return dataSourceElementPath;
        }

        public override DataSourceElementPath ToParentDataSourceElementPath()
        {
            return new DataSourceElementPath
            {
                dataSourceId = GuidConverter.Convert(DataSourceId),
                dataSourceName = DataSourceName,
                catalog = this.catalog,
                schema = this.schema,
            };
        }

        /// <summary>
        /// Adds the data source dependency, then the catalog, schema and procedure terms in that
        /// order. Catalog and schema may be null here for root-level procedures.
        /// </summary>
        protected override string BuildSearchExpression()
        {
            StringBuilder expression = new StringBuilder();
            AddDataSourceDependency(expression);
            AddToSearchExpression(expression, DataSourceItem.SearchTermCatalog, this.catalog);
            AddToSearchExpression(expression, DataSourceItem.SearchTermSchema, this.schema);
            AddToSearchExpression(expression, DataSourceItem.SearchTermProcedure, Name);
            return expression.ToString();
        }

        protected override void CreateDefaultModelCore(LibraryItem saveFolder, Set<string> extraItemPaths, InternalLibraryManager libraryManager, InternalInformationModelManager internalInformationModelManager, LibraryItemMetadataSettings settings, Dictionary<string, string> properties, NameConflictStrategy conflictStrategy)
        {
            bool isValidProcedure;
            string errorMessage;
            List<Parameter> procedureParameters;
            bool returnsData;
            GetAttributes(internalInformationModelManager, out isValidProcedure, out errorMessage, out procedureParameters, out returnsData);
            // Invalid procedures and those that return no data are skipped without creating
            // anything, and errorMessage is not reported.
            if (!isValidProcedure)
            {
                return;
            }

            if (!returnsData)
            {
                return;
            }

            InformationModelElement procedureInformationModelElement;
            // The factory receives the name and id chosen by name resolution under
            // conflictStrategy. The procedure element is created as a query with the collected
            // input parameters and an empty result-column list. If it cannot be added, no
            // information link is made either.
            if (!internalInformationModelManager.TryAddElementWithNameResolution(Name, (name, id) => new ProcedureElement(this, 
                    null,
                    procedureParameters,
                    new List<ProcedureResultColumn>(),
                    ProcedureType.Query,
                    true,
                    id,
                    name,
                    settings.Description,
                    properties,
                    saveFolder.Id), false, conflictStrategy, out procedureInformationModelElement))
            {
                return;
            }

            InformationModelElement informationModelElement;
            // Adds an information link whose only element reference is the procedure element just
            // added, so this step needs the id set by the call above. All other lists start empty,
            // and the outcome of this add is not checked.
            internalInformationModelManager.TryAddElementWithNameResolution(Name, (name, id) => new InformationLinkElement(
                new[] { new ElementReference(procedureInformationModelElement.Id) },
                new List<System.Guid>(), 
                new List<System.Guid>(), 
                new List<System.Guid>(), 
                null, 
                new List<InformationLinkSql>(), 
                System.Guid.Empty, 
                new List<Parameter>(),
                new List<Parameter>(), 
                new Dictionary<string, Parameter>(), 
                id, 
                name, 
                settings.Description, 
                properties, 
                saveFolder.Id, 
                null), false, conflictStrategy, out informationModelElement);
        }

        /// <summary>
        /// The return value and out flags differ by failure. If listing the children fails with one
        /// of three fault codes, isValidProcedure is false and the method returns true. If a
        /// parameter rule fails, it returns false; otherwise it returns true. procedureParameters
        /// collects only In and InOut columns, in child order.
        /// </summary>
        internal bool GetAttributes(InternalInformationModelManager manager, out bool isValidProcedure, out string errorMessage, out List<Parameter> procedureParameters, out bool returnsData)
        {
            isValidProcedure = true;
            errorMessage = string.Empty;
            procedureParameters = new List<Parameter>();
            returnsData = false;
            // Name of an Out column not yet followed by a Result column. It must be null again by
            // the time a second Out column or the end of the list is reached.
            string outParameter = null;

            IList<DataSourceItem> children;
            try
            {
                children = manager.ListDataSourceItemChildren(this);
            }
            catch (InformationModelException exc)
            {
                // A missing element, missing authorization or a data source error becomes an
                // invalid-procedure result with a localized message; any other fault code is
                // rethrown.
                if (exc.FaultCode == InformationModelExceptionFaultCode.InvalidElementId ||
                    exc.FaultCode == InformationModelExceptionFaultCode.Unauthorized ||
                    exc.FaultCode == InformationModelExceptionFaultCode.DataSourceError)
                {
                    isValidProcedure = false;
                    errorMessage = Localization.Format(Resources.IsExDataSourceForProcedureNotFound);
                    return true;
                }
                throw;
            }

            // With children Out a, Result r, In x: a is recorded, then cleared by r, x becomes a
            // parameter, and the procedure is valid. With Out a, Out b, the second Out fails
            // naming a. With Out a alone, the check after the loop fails.
            for (int i = 0; i < children.Count; i++)
            {
                if (children[i].ElementType == DataSourceItemType.DataSourceProcedureColumn)
                {
                    DataSourceProcedureColumn procedureColumn = (DataSourceProcedureColumn)children[i];
                    Parameter procedureParameter = new Parameter();
                    procedureParameter.ParameterId = procedureColumn.Name;

                    // Out columns are tracked here but are never added to procedureParameters.
                    if (procedureColumn.ProcedureColumnType == ProcedureColumnType.Out)
                    {
                        if (outParameter != null)
                        {
                            errorMessage = Localization.Format(Resources.IsProceduresWithOutParamsAreInvalid, outParameter, System.Environment.NewLine);
                            isValidProcedure = false;
                            return false;
                        }
                        outParameter = procedureParameter.ParameterId;
                    }
                    if (procedureColumn.ProcedureColumnType == ProcedureColumnType.In ||
                        procedureColumn.ProcedureColumnType == ProcedureColumnType.InOut)
                    {
                        // An input parameter with an Undefined data type makes the whole procedure
                        // invalid, with a message naming that parameter.
                        if (procedureColumn.DataType == ExternalDataType.Undefined)
                        {
                            errorMessage = Localization.Format(Resources.IsProcedureParamsWithUnsupportedDataTypeAreInvalid, procedureParameter.ParameterId, System.Environment.NewLine);
                            isValidProcedure = false;
                            return false;
                        }
                        procedureParameter.DataType = procedureColumn.DataType;
                        // A null IsNullable, meaning unknown nullability, counts as not nullable.
                        procedureParameter.Nullable = procedureColumn.IsNullable.HasValue && procedureColumn.IsNullable.Value;
                        procedureParameters.Add(procedureParameter);
                    }
                    if (procedureColumn.ProcedureColumnType == ProcedureColumnType.Result)
                    {
                        outParameter = null;
                    }
                }
                else if (children[i].ElementType == DataSourceItemType.DataSourceProcedure)
                {
                    // If several procedure children appear, the last one's ReturnsTable value
                    // wins; with none, returnsData stays false.
                    returnsData = ((DataSourceProcedure)children[i]).ReturnsTable;
                }
            }
            // An Out column that no later Result column matched makes the procedure invalid.
            if (outParameter != null)
            {
                errorMessage = Localization.Format(Resources.IsProceduresWithOutParamsAreInvalid, outParameter, System.Environment.NewLine);
                isValidProcedure = false;
                return false;
            }
            return true;
        }
    }
}
