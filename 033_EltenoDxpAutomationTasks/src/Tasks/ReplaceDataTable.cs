using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.Library;
using log4net;
using ImportInformationLinkParameter = Elteno.Dxp.Data.Import.InformationLinkParameter;

namespace Elteno.Dxp.Automation.Tasks.Tasks
{
    /// <summary>
    /// Represents a task for replacing a data table.
    /// </summary>
    [XmlRoot(Namespace = "urn:tibco:elteno.dxp.automation.tasks"), EltenoInternal]
    public sealed class ReplaceDataTable : TaskBase
    {
        /// <summary>
        /// One logger for the class, shared by the static TryGetInformationLinkDescriptor and by
        /// ExecuteCore.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ReplaceDataTable));

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplaceDataTable"/> class.
        /// </summary>
        /// <param name="tableId">The table id of the table to replace.</param>
        /// <param name="informationLinkId">The id of the information link to replace with.</param>
        /// <param name="parameters">A list of parameters to use for re-querying.</param>
        public ReplaceDataTable(Guid tableId, Guid informationLinkId, List<InformationLinkParameter> parameters)
            : this()
        {
            // SbdfLibraryId stays Guid.Empty here, and LibraryDataType keeps the InformationLink
            // value set by the parameterless constructor.
            this.TableId = tableId;
            this.InformationLinkId = informationLinkId;
            // The list is stored as given, so a null argument replaces the empty list and
            // ExecuteCore would then throw when it enumerates Parameters.
            this.Parameters = parameters;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplaceDataTable"/> class
        /// </summary>
        public ReplaceDataTable()
            : base(Resources.ReplaceDataTableTitle, Resources.ReplaceDataTableDescription, false)
        {
            // Starts non-null so a task built without parameters, or deserialized with no
            // parameter elements, runs its loop zero times.
            this.Parameters = new List<InformationLinkParameter>();
            // InformationLink is the default source; only a value of Sbdf selects the SBDF branch
            // in ExecuteCore.
            LibraryDataType = LibraryType.InformationLink;
        }

        /// <summary>
        /// Gets or sets the table id of the table to replace.
        /// </summary>
        public Guid TableId { get; set; }

        /// <summary>
        /// Gets or sets the name of the table id of the table to replace.
        /// This is just for auxiliary information and is not used in the execution.
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Gets or sets InformationLink id of the information link to use.
        /// </summary>
        public Guid InformationLinkId { get; set; }

        /// <summary>
        /// Gets or sets Sbdf library id of the information link to use.
        /// </summary>
        public Guid SbdfLibraryId { get; set; }

        /// <summary>
        /// Gets or sets the LibraryType to use when replacing.
        /// </summary>
        public LibraryType LibraryDataType { get; set; }

        /// <summary>
        /// Gets or sets parameters to use for re-querying.
        /// </summary>
        public List<InformationLinkParameter> Parameters { get; set; }

        /// <summary>
        /// Clones this task.
        /// </summary>
        /// <param name="memberWiseClone">The clone to copy fields to.</param>
        protected override void CloneFieldsToCore(Task memberWiseClone)
        {
            base.CloneFieldsToCore(memberWiseClone);
            ReplaceDataTable clone = memberWiseClone.As<ReplaceDataTable>();
            // A memberwise clone shares the Parameters list and its items, so both are copied to
            // keep edits to the clone from reaching the original.
            clone.Parameters = clone.Parameters.ConvertAll(p => p.Clone());
        }

        /// <summary>
        /// Provides alternative names XmlSerializer can use for this task type. Tries types named like
        /// "Elteno.Dxp.Automation.Tasks.Tasks." + returned names.
        /// </summary>
        /// <returns>List of alternative types to try.</returns>
        internal override string[] AlternativeSerializationNames()
        {
            // Lets task XML written under the element name ReplaceDataTableWithInformationLink
            // still load into this type.
            return new[] { "ReplaceDataTableWithInformationLink" };
        }

        /// <summary>
        /// Executes the task and returns the task execution status.
        /// </summary>
        /// <param name="context">The task execution context.</param>
        /// <returns>Task execution status.</returns>
        protected override TaskExecutionStatus ExecuteCore(TaskExecutionContext context)
        {
            // Both branches below need an open document's tables, so the task fails early when
            // there is none.
            if (context.Application.Document == null)
            {
                Log.Error("No document loaded in the application.");
                return new TaskExecutionStatus(false, Resources.NoAnalysisLoaded);
            }

            DataTable table;
            if (!context.Application.Document.Data.Tables.TryGetValue(this.TableId, out table))
            {
                Log.ErrorFormat(CultureInfo.InvariantCulture, "The data table '{0}' to replace was not found in the library.", this.TableId);
                return new TaskExecutionStatus(false, Resources.DataTableNotFoundError.Format(this.TableId));
            }

            // Any LibraryDataType other than InformationLink, including Sbdf, takes the SBDF
            // branch.
            if (this.LibraryDataType == LibraryType.InformationLink)
            {
                Log.DebugFormat(CultureInfo.InvariantCulture, "Replace data table '{0}' with information link '{1}'.", this.TableId, this.InformationLinkId);

                // Get the Information Link
                InformationLinkDescriptor informationLink = TryGetInformationLinkDescriptor(this.InformationLinkId);
                // A null here covers both an empty id and a failed lookup, since
                // TryGetInformationLinkDescriptor logs and swallows the exception.
                if (informationLink == null)
                {
                    Log.ErrorFormat(CultureInfo.InvariantCulture, "The information link '{0}' to replace with was not found in the library.", this.InformationLinkId);
                    return new TaskExecutionStatus(false, Resources.InformationLinkNotInLibrary.Format(this.InformationLinkId));
                }

                // Create a List of InformationLinkParameters from the list of input parameters
                List<ImportInformationLinkParameter> inputParameters = new List<ImportInformationLinkParameter>();
                // Each stored parameter becomes an import parameter; an empty ParameterId makes a
                // column filter, otherwise a named parameter.
                foreach (InformationLinkParameter p in this.Parameters)
                {
                    // Values must be non-null; ToArray is called on it in every case.
                    List<object> values = p.Values;

                    ImportInformationLinkParameter newParameter;
                    Guid columnId = p.ColumnId;
                    string expression = p.Expression;
                    // With an Undefined data type the overloads without a data type are used, so the
                    // type is left unspecified.
                    if (p.DataType == ExternalDataType.Undefined)
                    {
                        // Set the column id as a filter if we don't know the data type
                        newParameter = string.IsNullOrEmpty(p.ParameterId) ?
                            ImportInformationLinkParameter.CreateFilterParameter(columnId, expression, values.ToArray()) :
                            ImportInformationLinkParameter.CreateNamedParameter(p.ParameterId, values.ToArray());
                    }
                    else
                    {
                        newParameter = string.IsNullOrEmpty(p.ParameterId) ?
                            ImportInformationLinkParameter.CreateFilterParameter(columnId, expression, values.ToArray(), p.DataType) :
                            ImportInformationLinkParameter.CreateNamedParameter(p.ParameterId, values.ToArray(), p.DataType);
                    }

                    // Order follows the stored Parameters list.
                    inputParameters.Add(newParameter);
                }

                try
                {
                    // The table is only touched here, after every parameter was built, so a
                    // missing link leaves the data unchanged.
                    DataSource dataSource = new InformationLinkDataSource(this.InformationLinkId, inputParameters);
                    table.ReplaceData(dataSource);
                }
                catch (Exception e)
                {
                    // The message names the document by its origin path when it has one, else by
                    // its current file name.
                    var message = Localization.FormatInvariant(
                        "The data table '{0}' ({1}) in '{2}' could not be replaced with information link '{3}' ({4}).",
                        table.Name,
                        TableId,
                        context.Application.DocumentManager.DocumentOrigin != null
                            ? context.Application.DocumentManager.DocumentOrigin.Path
                            : context.Application.DocumentManager.CurrentFileName,
                        informationLink.Path,
                        InformationLinkId);
                    // The message is used as the format string, so any braces in table names or
                    // paths become part of the format.
                    Log.ErrorFormat(message, e);
                    // The exception text is added to the status so the failure cause reaches the
                    // job result as well as the log.
                    return new TaskExecutionStatus(false, message + Environment.NewLine + e);
                }
            }
            else
            {
                Log.DebugFormat(CultureInfo.InvariantCulture, "Replace data table '{0}' with SBDF file '{1}'.", this.TableId, this.SbdfLibraryId);

                // Get the sbdf from the library
                LibraryItem itemFromLibrary = Common.GetLibraryItemFromId(context.Application, this.SbdfLibraryId, LibraryItemType.SbdfDataFile);
                // A missing item is reported as a failed status rather than an exception.
                if (itemFromLibrary == null)
                {
                    Log.ErrorFormat("The SBDF libray item with id '{0}' could not be found in library.", SbdfLibraryId);
                    return new TaskExecutionStatus(false, Resources.ReplaceDataTableSbdfFileNotFound.Format(this.SbdfLibraryId));
                }

                // Create a sbdfLibraryDataSource and replace data
                try
                {
                    // The false argument is passed straight to SbdfLibraryDataSource; its meaning
                    // lies in that type.
                    DataSource dataSource =
                        new SbdfLibraryDataSource(new LibraryEntry(itemFromLibrary), false);
                    table.ReplaceData(dataSource);
                }
                catch (Exception e)
                {
                    var message = Localization.FormatInvariant(
                        "The data table '{0}' ({1}) in '{2}' could not be replaced with SBDF file '{3}' ({4}).",
                        table.Name,
                        TableId,
                        context.Application.DocumentManager.DocumentOrigin != null
                            ? context.Application.DocumentManager.DocumentOrigin.Path
                            : context.Application.DocumentManager.CurrentFileName,
                        itemFromLibrary.Path,
                        SbdfLibraryId);
                    Log.ErrorFormat(message, e);
                    return new TaskExecutionStatus(false, message + Environment.NewLine + e);
                }
            }

            // Reached only when the selected branch has replaced the data without throwing.
            return new TaskExecutionStatus(true);
        }

        /// <summary>
        /// Tries to get the information link descriptor for the given information link id.
        /// </summary>
        /// <param name="informationLinkId">The information link id.</param>
        /// <returns>An information descriptor, or null if it can not be found.</returns>
        internal static InformationLinkDescriptor TryGetInformationLinkDescriptor(Guid informationLinkId)
        {
            InformationLinkDescriptor informationLink = null;

            // Get the Information_Link
            if (Guid.Empty != informationLinkId)
            {
                try
                {
                    informationLink = InformationLinkDataSource.GetInformationLinkDescriptor(informationLinkId);
                }
                catch (Exception e)
                {
                    // Lookup errors are logged and turned into a null result so callers handle a
                    // single not-found case.
                    Log.Error("Could not get information link '" + informationLinkId + "' from library.", e);
                }
            }

            return informationLink;
        }

        /// <summary>
        /// A simple type similar to the one defined in Elteno. This class is needed because
        /// it is much simpler to serialize when the values are specified as separate element.
        /// </summary>
        [EltenoInternal, XmlType(TypeName = "ReplaceDataTableWithInformationLinkParameter")]
        public sealed class InformationLinkParameter : ICloneable
        {
            /// <summary>
            /// Full constructor used inside the assembly; the values list is stored without
            /// copying.
            /// </summary>
            [DoNotUseOutsideAssembly]
            internal InformationLinkParameter(Guid columnId, string parameterId, ExternalDataType dataType, string expression,
                                              List<object> values)
            {
                this.ColumnId = columnId;
                this.ParameterId = parameterId;
                this.DataType = dataType;
                this.Expression = expression;
                this.Values = values;
            }

            /// <summary>
            /// Builds a column filter parameter, with no parameter id.
            /// </summary>
            internal InformationLinkParameter(Guid columnId, ExternalDataType dataType, string expression, List<object> values)
                : this(columnId, null, dataType, expression, values)
            {
            }

            // XmlSerializer requires default constructors to work
            public InformationLinkParameter()
                : this(Guid.Empty, null, ExternalDataType.Undefined, null, new List<object>())
            {
            }

            /// <summary>
            /// Gets or sets column id.
            /// </summary>
            public Guid ColumnId { get; set; }

            /// <summary>
            /// Gets or sets expression.
            /// </summary>
            public string Expression { get; set; }

            /// <summary>
            /// Gets or sets parameter id.
            /// </summary>
            public string ParameterId { get; set; }

            /// <summary>
            /// Gets or sets the data type.
            /// </summary>
            public ExternalDataType DataType { get; set; }

            /// <summary>
            /// Gets or sets the values.
            /// </summary>
            [XmlArrayItem(Type = typeof(bool), ElementName = "BoolValue")]
            [XmlArrayItem(Type = typeof(long), ElementName = "LongValue")]
            [XmlArrayItem(Type = typeof(float), ElementName = "FloatValue")]
            [XmlArrayItem(Type = typeof(decimal), ElementName = "DecimalValue")]
            [XmlArrayItem(Type = typeof(string), ElementName = "StringValue")]
            [XmlArrayItem(Type = typeof(int), ElementName = "IntValue")]
            [XmlArrayItem(Type = typeof(double), ElementName = "RealValue")]
            [XmlArrayItem(Type = typeof(DateTime), ElementName = "DateTimeValue")]
            [XmlArrayItem(Type = typeof(byte[]), ElementName = "BlobValue", DataType = "base64Binary")]
            public List<object> Values { get; set; }

            /// <summary>
            /// Returns a deep clone of this task.
            /// </summary>
            /// <returns>Clone of this item.</returns>
            internal InformationLinkParameter Clone()
            {
                // The memberwise copy shares Values, so the list and each value are replaced
                // below.
                InformationLinkParameter clone = (InformationLinkParameter)this.MemberwiseClone();
                // Throws InvalidOperationException if a value is neither ICloneable nor a value
                // type.
                clone.Values = clone.Values.ConvertAll(CloneObject);
                return clone;
            }

            object ICloneable.Clone()
            {
                return this.Clone();
            }

            internal static object CloneObject(object o)
            {
                // Arrays such as byte[] blob values are ICloneable, so they get a shallow copy
                // here.
                ICloneable clone = o as ICloneable;
                if (clone != null)
                {
                    return clone.Clone();
                }

                // A null value throws NullReferenceException at GetType.
                Type t = o.GetType();
                // Boxed value types are returned as they are, since the box is not changed in
                // place.
                if (t.IsValueType)
                {
                    return o;
                }

                throw new InvalidOperationException("Cannot clone instances of this type: {0}".Format(t));
            }
        }

        /// <summary>
        /// The two types of data sources that can be used to replace a DataTable.
        /// </summary>
        [EltenoInternal]
        public enum LibraryType
        {
            /// <summary>
            /// Saved information link.
            /// </summary>
            InformationLink,

            /// <summary>
            /// SBDF file.
            /// </summary>
            Sbdf
        }
    }
}
