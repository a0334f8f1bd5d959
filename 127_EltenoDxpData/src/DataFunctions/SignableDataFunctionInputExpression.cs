/*
 * Holds the signable form of a data function input defined by an expression: the value and
 * grouping expressions, filter selections, the active-filtering flag, a row limit and a distinct
 * flag. Both classes serialize through SerializationInfo. The derived class calls the base in both
 * directions, so the name mapper is written and read along with its own fields.
 * AddManagedExpressions lets a caller gather the two expressions into a shared list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.DataFunctions
{

    /// <summary>
    /// Implementation class for data function input defined by an expression.
    /// </summary>
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    sealed internal class SignableDataFunctionInputExpressionImpl : SignableDataFunctionInputImpl
    {
        /// <summary>
        /// All fields are readonly and set only in a constructor, so an instance is a fixed
        /// snapshot of the input settings.
        /// </summary>
        readonly SignableManagedExpression expression;
        readonly SignableManagedExpression groupingExpression;
        /// <summary>
        /// Support for filters.
        /// </summary>
        readonly SignableCrossReferenceList selections;
        readonly bool includeActiveFiltering;
        readonly int rowCountLimit;
        readonly bool distinct;

        public SignableDataFunctionInputExpressionImpl(SignableGenericNameMapper genericNameMapper, SignableManagedExpression expression, SignableManagedExpression groupingExpression, SignableCrossReferenceList selections,
            bool includeActiveFiltering, int rowCountLimit, bool distinct) : base(genericNameMapper)
        {
            this.expression = expression;
            this.groupingExpression = groupingExpression;
            this.selections = selections;
            this.includeActiveFiltering = includeActiveFiltering;
            this.rowCountLimit = rowCountLimit;
            this.distinct = distinct;
        }

        /// <summary>
        /// Reads the six values back under the same keys that GetObjectData writes. Renaming a key
        /// in one place but not the other would break loading of saved data.
        /// </summary>
        public SignableDataFunctionInputExpressionImpl(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.expression = info.GetValue<SignableManagedExpression>("Expression");
            this.groupingExpression = info.GetValue<SignableManagedExpression>("GroupingExpression");
            this.selections = info.GetValue<SignableCrossReferenceList>("Selections");
            this.includeActiveFiltering = info.GetBoolean("IncludeActiveFiltering");
            this.rowCountLimit = info.GetInt32("RowCountLimit");
            this.distinct = info.GetBoolean("Distinct");
        }

        /// <summary>
        /// Calls the base first so the name mapper is stored, then adds this class's six values.
        /// The keys must match the deserialization constructor above.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Expression", this.expression);
            info.AddValue("GroupingExpression", this.groupingExpression);
            info.AddValue("Selections", this.selections);
            info.AddValue("IncludeActiveFiltering", this.includeActiveFiltering);
            info.AddValue("RowCountLimit", this.rowCountLimit);
            info.AddValue("Distinct", this.distinct);
        }

        /// <summary>
        /// Appends exactly two items, the value expression and then the grouping expression, to the
        /// caller's list. It adds no selections and does not clear the list first.
        /// </summary>
        public void AddManagedExpressions(List<SignableManagedExpression> mangedExpressions)
        {
            mangedExpressions.Add(this.expression);
            mangedExpressions.Add(this.groupingExpression);
        }
    }

    /// <summary>
    /// Base class for data function input implementations.
    /// </summary>
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    internal abstract class SignableDataFunctionInputImpl : SignableNode
    {
        /// <summary>
        /// Mapping that will map on an output source to an external data source if the data function output is put back into Elteno.
        /// </summary>
        readonly SignableGenericNameMapper genericNameMapper;

        protected SignableDataFunctionInputImpl(SignableGenericNameMapper genericNameMapper)
        {
            this.genericNameMapper = genericNameMapper;
        }

        /// <summary>
        /// Restores the name mapper under the key written by GetObjectData below; the derived
        /// deserialization constructor chains to this one.
        /// </summary>
        public SignableDataFunctionInputImpl(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            this.genericNameMapper = info.GetValue<SignableGenericNameMapper>("GenericNameMapper");
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("GenericNameMapper", this.genericNameMapper);
        }
    }
}
