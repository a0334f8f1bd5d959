/*
 * Converts stored-procedure elements of an information model between the service-layer objects and
 * immutable in-assembly wrappers, in both directions. The wrapping constructor copies nested
 * objects, turns the parameter and result-column arrays into immutable lists and maps the
 * procedure type text to an enum. ToInternalElement reverses that, using the same nested helper
 * for the type names. The same helpers handle result columns, including their data type. The
 * parameter list is also scanned for prompt parameters, named-parameter references and user
 * dependence.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel
{
    /// <summary>
    /// Represents a stored procedure.
    /// </summary>
    internal sealed class ProcedureElement : InformationModelElement
    {
        /// <summary>
        /// Stays null when the service object carried no source procedure; ToInternalElement then
        /// leaves the service field unset.
        /// </summary>
        private readonly DataSourceProcedure sourceProcedure;
        /// <summary>
        /// Null when there is no join condition, handled the same way as the source procedure on
        /// conversion back.
        /// </summary>
        private readonly JoinCondition joinCondition;
        /// <summary>
        /// Built from an empty starting array, so the wrapping constructor always leaves at least
        /// an empty list here, even when the service array is null.
        /// </summary>
        private readonly ImmutableList<Parameter> parameters;
        private readonly ImmutableList<ProcedureResultColumn> resultColumns;
        private readonly ProcedureType procedureType;
        /// <summary>
        /// Copied unchanged in both directions; this element does not interpret it.
        /// </summary>
        private readonly bool includeAllResultColumns;

        /// <summary>
        /// Internal constructor for wrapping an internal object.
        /// </summary>
        /// <param name="procedure">The internal datasource object.</param>
        [DoNotUseOutsideAssembly]
        internal ProcedureElement(Elteno.Dxp.Services.ZalviniaSoapServices.Procedure procedure)
            : base(procedure)
        {
            // Nested service objects are wrapped only when present, so a missing one stays null
            // instead of producing an empty wrapper.
            if (procedure.sourceProcedure != null)
            {
                this.sourceProcedure = new DataSourceProcedure(procedure.sourceProcedure);
            }

            if (procedure.joinCondition != null)
            {
                this.joinCondition = new JoinCondition(procedure.joinCondition);
            }

            // Starting from an empty array means a null service array yields a zero-length list,
            // which ToInternalElement relies on when it reads Count.
            ImmutableListBuilder<Parameter> parameterBuilder = new ImmutableListBuilder<Parameter>(Array.Empty<Parameter>());
            if (procedure.parameters != null)
            {
                foreach (var parameter in procedure.parameters)
                {
                    parameterBuilder.Add(new Parameter(parameter));
                }
            }

            this.parameters = parameterBuilder.Build();

            ImmutableListBuilder<ProcedureResultColumn> columnBuilder = new ImmutableListBuilder<ProcedureResultColumn>(Array.Empty<ProcedureResultColumn>());
            if (procedure.resultColumns != null)
            {
                foreach (var column in procedure.resultColumns)
                {
                    columnBuilder.Add(new ProcedureResultColumn(column));
                }
            }

            this.resultColumns = columnBuilder.Build();
            this.includeAllResultColumns = procedure.includeAllResultColumns;
            // ValueOf throws ArgumentException for any text other than the three known names,
            // including null, so a service object without a procedure type cannot be wrapped.
            this.procedureType = ProcedureTypes.ValueOf(procedure.procedureType);
        }

        /// <summary>
        /// Constructor for the ProcedureElement.
        /// </summary>
        internal ProcedureElement(DataSourceProcedure sourceProcedure, JoinCondition joinCondition, IEnumerable<Parameter> parameters, IEnumerable<ProcedureResultColumn> resultColumns,
            ProcedureType procedureType, bool includeAllResultColumns, Guid id, string name, string description,
            IDictionary<string, string> properties, Guid parentId) :
            base(id, name, description, properties, parentId)
        {
            this.sourceProcedure = sourceProcedure;
            this.joinCondition = joinCondition;

            // Both sequences are enumerated into builders and frozen as immutable lists; the
            // element exposes them as IList through the properties below.
            var paramBuilder = new ImmutableListBuilder<Parameter>(Array.Empty<Parameter>());
            paramBuilder.AddRange(parameters);
            this.parameters = paramBuilder.Build();

            ImmutableListBuilder<ProcedureResultColumn> columnBuilder = new ImmutableListBuilder<ProcedureResultColumn>(Array.Empty<ProcedureResultColumn>());
            columnBuilder.AddRange(resultColumns);
            this.resultColumns = columnBuilder.Build();
            this.procedureType = procedureType;
            this.includeAllResultColumns = includeAllResultColumns;
        }

        /// <summary>
        /// Gets the element type.
        /// </summary>
        public override ElementType ElementType
        {
            get { return ElementType.Procedure; }
        }

        /// <summary>
        /// Gets the procedure type.
        /// </summary>
        public ProcedureType ProcedureType
        {
            get { return this.procedureType; }
        }

        /// <summary>
        /// Gets the DataSourceElementPath to the DataSourceProcedure.
        /// </summary>
        public DataSourceProcedure SourceProcedure
        {
            get { return this.sourceProcedure; }
        }

        /// <summary>
        /// Gets the join condition for the procedure.
        /// </summary>
        public JoinCondition JoinCondition
        {
            get { return this.joinCondition; }
        }

        /// <summary>
        /// Gets the collection of parameters to the stored procedure.
        /// </summary>
        public IList<Parameter> Parameters
        {
            get { return this.parameters; }
        }

        /// <summary>
        /// Gets the collection of result columns from the procedure.
        /// </summary>
        public IList<ProcedureResultColumn> ResultColumns
        {
            get { return this.resultColumns; }
        }

        /// <summary>
        /// Determines if the IL should include or exclude result columns.
        /// </summary>
        public bool IncludeAllResultColumns
        {
            get { return this.includeAllResultColumns; }
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override IList<Parameter> GetPromptParameters()
        {
            // Only parameters with a prompt type become prompt parameters. Each copy is stamped
            // with this element's Id, so callers can tell which procedure a prompt belongs to.
            List<Parameter> promptParams = new List<Parameter>();
            foreach (var param in this.Parameters)
            {
                // Create copies to avoid changing the original, as changing its 'ElementId' field messes up things in the UI
                if (param.PromptType != null)
                {
                    Parameter copy = new Parameter(param);
                    copy.ElementId = this.Id;
                    promptParams.Add(copy);
                }
            }

            return promptParams;
        }

        /// <summary>
        /// Function adding all parameter references found in its properties to the <paramref name="parameters"/> set.
        /// </summary>
        /// <param name="parameters">The set of found parameter references.</param>
        [DoNotUseOutsideAssembly]
        internal override void FindNamedParameters(HashSet<string> parameters)
        {
            // The base implementation collects references from the element's own properties first;
            // each parameter then adds its own, and the HashSet removes duplicate names across
            // both.
            base.FindNamedParameters(parameters);

            // Both constructors assign this list, so the check only guards against an unassigned
            // field.
            if (this.parameters != null)
            {
                foreach (Parameter parameterElement in this.parameters)
                {
                    parameterElement.FindNamedParameters(parameters);
                }
            }
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override bool IsUserDependent()
        {
            // Returns at the first user-dependent parameter; a procedure with no parameters is
            // never user dependent.
            if (this.parameters != null)
            {
                foreach (Parameter parameterElement in this.parameters)
                {
                    if (parameterElement.IsUserDependent())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override Elteno.Dxp.Services.ZalviniaSoapServices.IMElement ToInternalElement()
        {
            Elteno.Dxp.Services.ZalviniaSoapServices.Procedure internalProcedure = new Elteno.Dxp.Services.ZalviniaSoapServices.Procedure();
            // The base overload fills the fields shared by all elements before the
            // procedure-specific fields are set below.
            this.ToInternalElement(internalProcedure);

            if (this.joinCondition != null)
            {
                internalProcedure.joinCondition = this.joinCondition.ToInternalJoinCondition();
            }

            // The parameters array is always allocated, with length zero when there are no
            // parameters, unlike the join condition and source procedure, which stay null when
            // absent.
            internalProcedure.parameters = new Elteno.Dxp.Services.ZalviniaSoapServices.Parameter[this.parameters.Count];
            for (int i = 0; i < this.parameters.Count; i++)
            {
                internalProcedure.parameters[i] = this.parameters[i].ToInternalParameterDefinition();
            }

            internalProcedure.procedureType = ProcedureTypes.ToString(this.procedureType);

            // Result columns are sent only for Query procedures. For Pre and Post the service
            // field stays unset even if the list holds columns.
            if (this.procedureType == ProcedureType.Query)
            {
                internalProcedure.resultColumns = new Elteno.Dxp.Services.ZalviniaSoapServices.ProcedureResultColumn[this.resultColumns.Count];
                for (int i = 0; i < this.resultColumns.Count; i++)
                {
                    internalProcedure.resultColumns[i] = this.resultColumns[i].ToInternalProcedureResultColumn();
                }
            }

            internalProcedure.includeAllResultColumns = this.includeAllResultColumns;

            // The source procedure is converted to its element-path form; when it is absent, the
            // service object carries no source path.
            if (this.sourceProcedure != null)
            {
                internalProcedure.sourceProcedure = this.sourceProcedure.ToDataSourceElementPath();
            }

            return internalProcedure;
        }

        /// <summary>
        /// Maps between the ProcedureType enum and the text names used by the service objects.
        /// </summary>
        private static class ProcedureTypes
        {
            private static string Pre = "Pre";
            private static string Post = "Post";
            private static string Query = "Query";

            internal static ProcedureType ValueOf(string s)
            {
                // The comparison ignores case, so "pre", "PRE" and "Pre" all give
                // ProcedureType.Pre.
                if (Pre.Equals(s, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ProcedureType.Pre;
                }
                else if (Post.Equals(s, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ProcedureType.Post;
                }
                else if (Query.Equals(s, StringComparison.InvariantCultureIgnoreCase))
                {
                    return ProcedureType.Query;
                }
                else
                {
                    throw new ArgumentException("Unsupported procedure type.");
                }
            }

            /// <summary>
            /// Always writes the names in the casing of the constants above, so
            /// ValueOf(ToString(t)) gives back t for each of the three enum values.
            /// </summary>
            internal static string ToString(ProcedureType type)
            {
                switch (type)
                {
                    case ProcedureType.Pre:
                        return Pre;

                    case ProcedureType.Post:
                        return Post;

                    case ProcedureType.Query:
                        return Query;
                }

                // Any enum value other than the three handled cases gives null. ToInternalElement
                // stores that null as the procedure type, and ValueOf would throw if it were read
                // back.
                return null;
            }
        }
    }

    /// <summary>
    /// Represents a procedure result column.
    /// </summary>
    internal sealed class ProcedureResultColumn
    {
        /// <summary>
        /// The name, description and source name are kept exactly as given; neither constructor
        /// checks them.
        /// </summary>
        private readonly string name;
        private readonly string description;
        /// <summary>
        /// Held as the in-assembly ColumnElementDataType; the service form of the data type is
        /// produced only when converting back.
        /// </summary>
        private readonly ColumnElementDataType dataType;
        private readonly string sourceName;

        /// <summary>
        /// Internal constructure, for wrapping an internal object.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ProcedureResultColumn(Elteno.Dxp.Services.ZalviniaSoapServices.ProcedureResultColumn resultColumn)
        {
            this.name = resultColumn.name;
            this.description = resultColumn.description;
            // DataTypes converts the service data type here, and DataTypes.Convert in
            // ToInternalProcedureResultColumn converts it back.
            this.dataType = DataTypes.ConvertToColumnElementDataType(resultColumn.dataType);
            this.sourceName = resultColumn.sourceName;
        }

        /// <summary>
        /// Constructor for the ProcedureResultColumn.
        /// </summary>
        internal ProcedureResultColumn(string name, string description, ColumnElementDataType dataType, string sourceName)
        {
            // This constructor stores its arguments as given, without the data type conversion
            // that the wrapping constructor applies.
            this.name = name;
            this.description = description;
            this.dataType = dataType;
            this.sourceName = sourceName;
        }


        /// <summary>
        /// Gets the name of the result column.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Gets the description of the result column.
        /// </summary>
        public string Description
        {
            get { return this.description; }
        }

        /// <summary>
        /// Gets the data type of the result column.
        /// </summary>
        public ColumnElementDataType DataType
        {
            get { return this.dataType; }
        }

        /// <summary>
        /// Gets the source name of the result column.
        /// </summary>
        public string SourceName
        {
            get { return this.sourceName; }
        }

        /// <summary>
        /// For internal use only.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal Elteno.Dxp.Services.ZalviniaSoapServices.ProcedureResultColumn ToInternalProcedureResultColumn()
        {
            // Builds a new service column from the four fields, converting only the data type;
            // ProcedureElement calls this for each column of a Query procedure.
            return new Elteno.Dxp.Services.ZalviniaSoapServices.ProcedureResultColumn()
                    { sourceName = this.sourceName, name = this.name, description = this.description,
                    dataType = DataTypes.Convert(this.dataType)};
        }
    }
}
