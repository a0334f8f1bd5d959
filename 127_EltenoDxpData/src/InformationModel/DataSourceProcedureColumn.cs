/*
 * Models one column of a stored procedure, together with the catalog, schema and procedure name it
 * belongs under. It can be built from a procedure result column, from an element path, or from a
 * source element. For a source element, the "type" and "nullable" properties are parsed into a
 * ProcedureColumnType and a three-valued nullability. DataSourceProcedure.GetAttributes reads
 * those two values to collect input parameters and check Out columns. The class also produces its
 * element path and search expression, but refuses to create a default information model.
 */
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.ZalviniaSoapServices;
using GuidConverter = Elteno.Dxp.Services.GuidConverter;

namespace Elteno.Dxp.Data.InformationModel
{
    internal sealed class DataSourceProcedureColumn : DataSourceIColumn
    {
        private const string keyProcedureColumnType = "type";
        private const string keyProcedureColumnNullable = "nullable";

        private readonly string catalog;
        private readonly string schema;
        private readonly string procedure;
        private readonly ProcedureColumnType procedureColumnType;
        private readonly bool? isNullable;

        /// <summary>
        /// Columns from a procedure result are always marked Return with unknown (null)
        /// nullability. The data type is converted from the result column's type.
        /// </summary>
        public DataSourceProcedureColumn(DataSourceProcedure procedure, ProcedureResultColumn resultColumn)
            : base(procedure.DataSourceId, procedure.DataSourceName, resultColumn.SourceName, DataSourceItemType.DataSourceProcedureColumn, BuildPath(procedure, resultColumn.SourceName), true, DataTypes.ConvertToDataSourceDataType(resultColumn.DataType))
        {
            this.catalog = procedure.Catalog;
            this.schema = procedure.Schema;
            this.procedure = procedure.Name;
            this.procedureColumnType = ProcedureColumnType.Return;
            this.isNullable = default(bool?);
        }

        /// <summary>
        /// Built from an element path. procedureColumnType and isNullable keep their field defaults
        /// because no element properties are available.
        /// </summary>
        public DataSourceProcedureColumn(DataSourceElementPath path)
             : base(GuidConverter.Convert(path.dataSourceId), path.dataSourceName, path.procedureColumn, DataSourceItemType.DataSourceProcedureColumn, BuildPath(path))
        {
            this.catalog = path.catalog;
            this.schema = path.schema;
            this.procedure = path.procedure;
        }

        /// <summary>
        /// Both properties must be present: the dictionary indexer throws when the "type" or
        /// "nullable" key is missing. Unrecognized values throw NotSupported from the converters.
        /// </summary>
        public DataSourceProcedureColumn(DataSourceProcedure procedure, DataSourceElement element)
            : base(procedure.DataSourceId, procedure.DataSourceName, element, DataSourceItemType.DataSourceProcedureColumn, BuildPath(procedure, element.label.name))
        {
            this.catalog = procedure.Catalog;
            this.schema = procedure.Schema;
            this.procedure = procedure.Name;

            System.Collections.Generic.Dictionary<string, string> properties = DataSourceItem.GetProperties(element);
            this.procedureColumnType = Convert(properties[keyProcedureColumnType]);
            this.isNullable = ConvertIsNullable(properties[keyProcedureColumnNullable]);
        }

        /// <summary>
        /// Exact, case-sensitive match: NoNulls gives false, Nullable gives true and
        /// NullableUnknown gives null; anything else throws.
        /// </summary>
        private static bool? ConvertIsNullable(string isNullable)
        {
            if (isNullable.Equals("NoNulls"))
            {
                return false;
            }
            else if (isNullable.Equals("Nullable"))
            {
                return true;
            }
            else if (isNullable.Equals("NullableUnknown"))
            {
                return default(bool?);
            }

            throw ExceptionHelper.NotSupported("{0} is not a supported isnullable value", isNullable);
        }

        /// <summary>
        /// Maps the six exact procedureColumn strings to enum members. Any other spelling,
        /// including a different letter case, throws NotSupported.
        /// </summary>
        private static ProcedureColumnType Convert(string procedureColumnType)
        {
            if (procedureColumnType.Equals("procedureColumnUnknown"))
            {
                return ProcedureColumnType.Unknown;
            }
            if (procedureColumnType.Equals("procedureColumnIn"))
            {
                return ProcedureColumnType.In;
            }
            if (procedureColumnType.Equals("procedureColumnInOut"))
            {
                return ProcedureColumnType.InOut;
            }
            if (procedureColumnType.Equals("procedureColumnOut"))
            {
                return ProcedureColumnType.Out;
            }
            if (procedureColumnType.Equals("procedureColumnReturn"))
            {
                return ProcedureColumnType.Return;
            }
            if (procedureColumnType.Equals("procedureColumnResult"))
            {
                return ProcedureColumnType.Result;
            }
            throw ExceptionHelper.NotSupported("{0} is not a supported procedureColumnType", procedureColumnType);
        }

        /// <summary>
        /// Catalog and schema are optional; the procedure and column names are always appended,
        /// each after a separator. For a null catalog, schema S, procedure P and column C, the path
        /// is separator S separator P separator C.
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
            fullPath.Append(DataSourceItem.PathSeparator + path.procedureColumn);

            return fullPath.ToString();
        }

        /// <summary>
        /// The column path is the owning procedure's relative path plus a separator and the column
        /// name.
        /// </summary>
        private static string BuildPath(DataSourceProcedure procedure, string name)
        {
            return procedure.RelativePath + DataSourceItem.PathSeparator + name;
        }

        /// <summary>
        /// Read by GetAttributes in DataSourceProcedure to sort columns into In, InOut, Out and
        /// Result.
        /// </summary>
        public ProcedureColumnType ProcedureColumnType
        {
            get
            {
                VerifyLoaded();
                return this.procedureColumnType;
            }
        }

        public bool? IsNullable
        {
            get
            {
                VerifyLoaded();
                return this.isNullable;
            }
        }

        /// <summary>
        /// The parent path already carries the procedure name, so only the column slot is added
        /// here.
        /// </summary>
        public override DataSourceElementPath ToDataSourceElementPath()
        {
            DataSourceElementPath dataSourceElementPath = this.ToParentDataSourceElementPath();
            dataSourceElementPath.procedureColumn = Name;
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
                procedure = procedure,
            };
        }

        /// <summary>
        /// After the data source dependency, the terms go catalog, schema, procedure, column.
        /// </summary>
        protected override string BuildSearchExpression()
        {
            StringBuilder expression = new StringBuilder();
            AddDataSourceDependency(expression);
            AddToSearchExpression(expression, DataSourceItem.SearchTermCatalog, this.catalog);
            AddToSearchExpression(expression, DataSourceItem.SearchTermSchema, this.schema);
            AddToSearchExpression(expression, DataSourceItem.SearchTermProcedure, this.procedure);
            AddToSearchExpression(expression, DataSourceItem.SearchTermProcedureColumn, Name);
            return expression.ToString();
        }

        /// <summary>
        /// Procedure columns cannot be the root of a default model, so calling this always throws
        /// InvalidOperation.
        /// </summary>
        protected override void CreateDefaultModelCore(Elteno.Dxp.Framework.Library.LibraryItem saveFolder, Set<string> extraItemPaths, Elteno.Dxp.Framework.Library.InternalLibraryManager libraryManager, InternalInformationModelManager internalInformationModelManager, Elteno.Dxp.Framework.Library.LibraryItemMetadataSettings settings, System.Collections.Generic.Dictionary<string, string> properties, NameConflictStrategy conflictStrategy)
        {
            var ex = ExceptionHelper.InvalidOperation("DataSourceProcedure columns can not be used to create default information models.");
            throw ex;
        }
    }
}
