using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations
{
    /// <summary>
    /// Represents the signature of arguments used by the calculation and what data type of result the calculation produces.
    /// </summary>
    [Serializable]
    [NotPersisted]
    internal sealed class CalculationType
    {
        // Pseudo calculation type for unpivot marker function.
        public static readonly CalculationType UnpivotMarker = new CalculationType(CalculationObjectType.UnpivotMarker, DataType.String);

        /// <summary>
        /// Shared empty argument list for calculations that take no arguments.
        /// </summary>
        public static readonly ImmutableList<CalculationType> NoArgs = ImmutableList<CalculationType>.Empty;

        private readonly CalculationObjectType objectType;
        private readonly DataType dataType;
        private readonly bool variableNumberOfArguments;
        private readonly ImmutableList<CalculationType> nestedTypes;

        #region Constructors

        /// <summary>
        /// Only dataType is checked for null; the composite constructor sets DataType.Undefined
        /// itself.
        /// </summary>
        private CalculationType(CalculationObjectType objectType, DataType dataType, bool variableNumberOfArguments)
        {
            Robustness.ValidateArgumentNotNull("dataType", dataType);

            this.objectType = objectType;
            this.dataType = dataType;
            this.variableNumberOfArguments = variableNumberOfArguments;
        }

        /// <summary>
        /// Construct a composite argument containing all of the specified types.
        /// </summary>
        private CalculationType(IEnumerable<CalculationType> nestedTypes)
        {
            // Composite arguments always report Nested, Undefined and a variable count; only here
            // is nestedTypes set, so it is null for every other instance.
            this.nestedTypes = new ImmutableList<CalculationType>(nestedTypes);
            this.objectType = CalculationObjectType.Nested;
            this.dataType = DataType.Undefined;
            this.variableNumberOfArguments = true;
        }

        /// <summary>
        /// Construct a simple value argument.
        /// </summary>
        private CalculationType(CalculationObjectType objectType, DataType dataType)
            : this(objectType, dataType, false)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the object type of the value or column expression that the expression will try to use.
        /// </summary>
        public CalculationObjectType ObjectType
        {
            get { return this.objectType; }
        }

        /// <summary>
        /// Get the data type of the value or column expression that the expression will try to use.
        /// </summary>
        public DataType DataType
        {
            get { return this.dataType; }
        }

        /// <summary>
        /// Get if argument is a variable number argument.
        /// </summary>
        public bool VariableNumberOfArguments
        {
            get { return this.variableNumberOfArguments; }
        }

        /// <summary>
        /// Get the argument signatures of a composite argument.
        /// </summary>
        public ImmutableList<CalculationType> NestedTypes
        {
            get { return this.nestedTypes; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds one column signature per data type, in the order given; an empty array gives an
        /// empty list.
        /// </summary>
        public static ImmutableList<CalculationType> Columns(params DataType[] dataTypes)
        {
            return Columns((IEnumerable<DataType>)dataTypes);
        }

        /// <summary>
        /// Repeats one data type count times, so Columns(DataType.String, 3) gives three identical
        /// column signatures; a count of zero or less gives an empty list.
        /// </summary>
        public static ImmutableList<CalculationType> Columns(DataType dataType, int count)
        {
            List<DataType> dataTypesList = new List<DataType>();
            for (int i = 0; i < count; i++)
            {
                dataTypesList.Add(dataType);
            }
            return Columns(dataTypesList);
        }

        public static ImmutableList<CalculationType> Columns(IEnumerable<DataType> dataTypes)
        {
            ImmutableListBuilder<CalculationType> builder = new ImmutableListBuilder<CalculationType>(new CalculationType[0]);
            foreach (var dataType in dataTypes)
            {
                // Uses the data type's own CalculationType rather than building a new one with
                // CreateColumnTypeInternal.
                builder.Add(dataType.CalculationType);
            }
            return builder.Build();
        }

        public static CalculationType CreateColumnTypeInternal(DataType dataType)
        {
            return new CalculationType(CalculationObjectType.Column, dataType, false);
        }

        public static CalculationType CreateMultipleArguments(IEnumerable<CalculationType> nestedTypes)
        {
            return new CalculationType(nestedTypes);
        }

        /// <summary>
        /// Wraps a single variable-count column of the given type in a composite argument, so the
        /// outer type is Nested with an Undefined data type.
        /// </summary>
        public static CalculationType CreateMultipleArgumentsColumnTypeInternal(DataType dataType)
        {
            return new CalculationType(new List<CalculationType> { new CalculationType(CalculationObjectType.Column, dataType, true) });
        }

        /// <summary>
        /// Returns a shared instance, so repeated calls yield the same reference.
        /// </summary>
        public static CalculationType CreateNodeTupleType()
        {
            return NodeTupleType;
        }

        public static CalculationType CreateIntersectionType()
        {
            return IntersectionType;
        }

        public static CalculationType CreateHierarchyType()
        {
            return HierarchyType;
        }

        #endregion

        #region Object Members

        /// <summary>
        /// Check if other object is equal to this object.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns>True if objects are the same argument type object and have the same data type, otherwise false.</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            CalculationType argument = obj as CalculationType;

            if (argument == null)
            {
                return false;
            }

            if (this.ObjectType != argument.ObjectType)
            {
                return false;
            }

            // Data types are compared by reference, so two distinct DataType objects never match
            // even if they describe the same type.
            if (!object.ReferenceEquals(this.DataType, argument.DataType))
            {
                return false;
            }

            // NestedTypes and VariableNumberOfArguments are ignored, so a composite argument
            // equals any other composite argument, and a variable-count column equals a plain
            // column of the same data type.
            return true;
        }

        #endregion

        #region // GetHashCode

        /// <summary>
        /// Get the hash code for this object.
        /// </summary>
        /// <returns>This object's hash code.</returns>
        public override int GetHashCode()
        {
            // Hashes only the fields Equals compares, so equal instances always get equal hash
            // codes.
            int hashCode = unchecked((23 * 37) + this.ObjectType.GetHashCode());
            // Only the first step is unchecked; whether this multiplication can overflow-throw
            // depends on the project's checked-arithmetic setting.
            hashCode = (hashCode * 37) + this.DataType.GetHashCode();
            return hashCode;
        }

        #endregion

        internal static bool AreAllColumnsAndNotUndefined(IList<CalculationType> calculationTypes)
        {
            // True for an empty list, because All holds vacuously; null entries and Undefined data
            // types make it false.
            return calculationTypes.All((calculationType) => calculationType != null && calculationType.ObjectType == CalculationObjectType.Column && !object.ReferenceEquals(calculationType.DataType, DataType.Undefined));
        }

        /// <summary>
        /// Declared after UnpivotMarker and NoArgs; static initializers run in textual order, and
        /// none of the earlier ones reads these fields.
        /// </summary>
        private static readonly CalculationType NodeTupleType = new CalculationType(CalculationObjectType.NodeTuple, DataType.Undefined);

        private static readonly CalculationType IntersectionType = new CalculationType(CalculationObjectType.Intersection, DataType.Undefined);

        private static readonly CalculationType HierarchyType = new CalculationType(CalculationObjectType.Hierarchy, DataType.String, false);
    }
}
