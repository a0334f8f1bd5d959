/*
 * A derived column whose values come from an owned CalculatedColumnProducer; its expression is
 * read from and written to that producer. Setting the expression runs one transaction action that
 * assigns the new text, rejects cyclic hard dependencies and then rejects an invalid result by
 * throwing. The producer computes validity, and a composite trigger recomputes it when the
 * producer's expression, its column references or the table's column producer change. A static
 * overrides table maps the ColumnType, Expression and DerivedExpression properties onto this
 * class. The producer is kept as a read-only property that is written in GetObjectData and read
 * back in the serialization constructor under the same private name.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Represents a calculated column.
    /// </summary>
    [PersistenceVersion(10, 0)]
    [DoNotUseOutsideAssembly]
    [Serializable]
    internal sealed class CalculatedColumnImpl : DerivedColumnImpl
    {
        #region Private Static Fields

        /// <summary>
        /// Built once for the type and shared by all instances through GetOverrides.
        /// </summary>
        private static readonly DataPropertyContainerOverrides PropertyOverrides = CreateOverridesStatic();

        #endregion Private Static Fields

        #region Fields

        /// <summary>
        /// Assigned only in the two constructors, through the read-only property helpers. Producer,
        /// Expression, validity, history and the triggers all read it.
        /// </summary>
        private readonly CalculatedColumnProducer/*!*/ ownedColumnProducer;

        #endregion Fields

        #region Constructors and Destructor

        /// <summary>
        /// Registers the producer as the read-only OwnedColumnProducer property and assigns the
        /// field through the out parameter.
        /// </summary>
        internal CalculatedColumnImpl(string/*!*/ name, CalculatedColumnProducer/*!*/ columnProducer) : base(name)
        {
            CreateReadOnlyProperty(CalculatedColumnImpl.PrivatePropertyNames.OwnedColumnProducer, columnProducer, out this.ownedColumnProducer);
        }

        /// <summary>
        /// Counterpart of GetObjectData; it must read the same property name that GetObjectData
        /// writes.
        /// </summary>
        private CalculatedColumnImpl(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, CalculatedColumnImpl.PrivatePropertyNames.OwnedColumnProducer, out this.ownedColumnProducer);
        }

        #endregion Constructors and Destructor

        #region IDataColumnImpl Members

        /// <summary>
        ///  Accept a data column visitor
        /// </summary>
        /// <param name="visitor">the visitor that should visit this object</param>
        public override TOutput Accept<TOutput>(IDataColumnImplVisitor<TOutput> visitor)
        {
            // Dispatches to the visitor's overload for CalculatedColumnImpl.
            return visitor.Visit(this);
        }

        /// <summary>
        /// Gets or sets the expression which computes the data in this column.
        /// </summary>
        /// <value>The expression.</value>
        public string/*!*/ Expression
        {
            get
            {
                return this.ownedColumnProducer.Expression;
            }
            set
            {
                // The assignment and both checks run as a single transaction action. The cycle
                // check comes before the validity check, so a cyclic expression is reported as
                // cyclic and not merely as invalid.
                base.InternalTransaction(() =>
                {
                    // We need to do this to ensure that the expression is correct at this point.
                    var values = RowValues;
                    this.ownedColumnProducer.Expression = value;
                    this.VerifyNonCircularExpression();
                    if (!InternalIsValid)
                    {
                        throw new ExpressionException(Localization.FormatInvariant("The expression '{0}' is not valid.", value));
                    }
                });
            }
        }

        /// <summary>
        /// The expression which initially computed the data in this column.
        /// </summary>
        /// <value>The expression.</value>
        internal string/*!*/ InitialExpression
        {
            get
            {
                return this.ownedColumnProducer.GetEditExpression();
            }
            // Routes through Expression, so setting the initial expression gets the same
            // transaction and checks. The getter returns the producer's edit form, which may
            // differ from Expression.
            set
            {
                this.Expression = value;
            }
        }


        /// <summary>
        /// Returns the owned producer typed as the base class; IsValidCompute casts it back to
        /// CalculatedColumnProducer.
        /// </summary>
        internal override DataColumnProducer Producer
        {
            get
            {
                return this.ownedColumnProducer;
            }
        }

        internal override bool IsDerivedColumn
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The column's data type is recomputed when the producer's return type trigger fires.
        /// </summary>
        internal override Trigger DataTypeTrigger
        {
            get
            {
                return this.ownedColumnProducer.ReturnTypeTrigger;
            }
        }

        public override DataHistoryBuilder GenerateDataHistory(bool includeChildProducers)
        {
            return Producer.GenerateDataHistory(includeChildProducers);
        }

        [DoNotUseOutsideAssembly]
        internal override bool KeepWhenReplacingWithExternalTable(DataAdapterCapabilities capabilities)
        {
            // The column survives a switch to an external table only when the adapter reports
            // support for calculated columns.
            return capabilities.SupportsCalculatedColumns;
        }
        #endregion

        #region Internal Methods

        internal bool IsDependentOn(IEnumerable<DataColumn> dataColumns)
        {
            return this.ownedColumnProducer.IsDependentOn(dataColumns);
        }

        #endregion Internal Methods

        #region Internal Override Methods

        internal override ValidationResult IsValidCompute()
        {
            //we can do this because a calculated column always has a calculated column
            //producer otherwise it could not be of the type Calculated.
            return ((CalculatedColumnProducer)Producer).IsValid;
        }

        internal override Trigger IsValidTrigger()
        {
			// Fires when the producer's expression text changes.
			Trigger producerTrigger = Trigger.CreatePropertyTrigger(Producer, new PropertyName[] { CalculatedColumnProducer.PropertyNames.Expression });
			// Fires when a MapperReference anywhere under the producer changes its reference or
			// name, such as when a referenced column is renamed or repointed.
			Trigger colRefProducerTrigger = Trigger.CreateSubTreeTrigger(Producer, typeof(MapperReference), new PropertyName[] { MapperReference.PropertyNames.Reference, MapperReference.PropertyNames.Name });
			// Requires the column to sit under a DataTable, since GetAncestor must find one. The
			// trigger fires when that table's column producer changes.
			Trigger tableTrigger = Trigger.CreatePropertyTrigger(this.Context.GetAncestor<DataTable>(), new PropertyName[] { DataTable.PropertyNames.ColumnProducer });

			return Trigger.CreateCompositeTrigger(producerTrigger, colRefProducerTrigger, tableTrigger);
        }

        #endregion Internal Override Methods

        #region Protected Override Methods

        protected override DataColumnType? GetColumnType()
        {
            // Reads the property container value, which the ColumnType override below supplies as
            // DataColumnType.Calculated by default.
            return (DataColumnType?)DataPropertyContainer.GetProperty("ColumnType");
        }
        protected override CachedHierarchyColumn CloneAndUpdateProperties(CachedHierarchyColumn coreColumn)
        {
            // A calculated column has no hierarchy to clone, so this path always throws.
            throw ExceptionHelper.InvalidOperation("Calculated column impl should not contain hierarchies.");
        }

        protected override DataPropertyContainerOverrides GetOverrides()
        {
            return PropertyOverrides;
        }
        #endregion

        #region Internal Virtual Methods
        internal override Trigger ComparerTrigger()
        {
            // For external tables the comparer and formatter triggers never fire, so these
            // properties are not recomputed from changes.
            if (Context.GetAncestor<DataTable>().IsExternal)
            {
                return Trigger.NeverTrigger;
            }

            return base.ComparerTrigger();
        }

        internal override Trigger FormatterTrigger()
        {
            if (Context.GetAncestor<DataTable>().IsExternal)
            {
                return Trigger.NeverTrigger;
            }

            return base.FormatterTrigger();
        }
        #endregion

        #region Serialization

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, matching the base constructor call in the
            // deserialization constructor.
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, CalculatedColumnImpl.PrivatePropertyNames.OwnedColumnProducer, this.ownedColumnProducer);
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Backs the public Expression property with the edit form (InitialExpression), while
        /// DerivedExpression_ returns Expression.
        /// </summary>
        private static string Expression_(DocumentNode node)
        {
            return ((CalculatedColumnImpl)node).InitialExpression;
        }

        private static DataPropertyContainerOverrides CreateOverridesStatic()
        {
            // Starts from the shared column and value overrides, then replaces entries for this
            // class before combining them with the container overrides.
            var columnOverrides = DataColumnImpl.GetDefaultPropertyOverridesStatic();
            // ColumnType always defaults to Calculated; the stateless never-trigger means this
            // default is never recomputed.
            columnOverrides["ColumnType"] = new DataPropertyOverride<DataColumnType>(DefaultColumnType_, Trigger.StatelessNeverTrigger);

            var valueOverrides = DataColumnImpl.GetValuePropertyOverridesStatic();
            // Expression reads the edit form and writes through InitialExpression, so property
            // writes pass the cycle and validity checks. DerivedExpression is read-only.
            valueOverrides["Expression"] = new DataPropertyOverride<string>(Expression_, ExpressionSetter_, ExpressionTrigger_);
            valueOverrides["DerivedExpression"] = new DataPropertyOverride<string>(DerivedExpression_, DerivedExpressionTrigger_);

            return new DataPropertyContainerOverrides(valueOverrides, columnOverrides, DataColumnImpl.containerOverrides);
        }

        private static void ExpressionSetter_(string value, DocumentNode node)
        {
            ((CalculatedColumnImpl)node).InitialExpression = value;
        }

        private static Trigger ExpressionTrigger_(DocumentNode node)
        {
            // Expression and DerivedExpression both watch the same producer Expression property,
            // so a change updates both.
            return Trigger.CreatePropertyTrigger(((CalculatedColumnImpl)node).Producer, new PropertyName[] { CalculatedColumnProducer.PropertyNames.Expression });
        }

        private static string DerivedExpression_(DocumentNode node)
        {
            return ((CalculatedColumnImpl)node).Expression;
        }

        private static Trigger DerivedExpressionTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((CalculatedColumnImpl)node).Producer, new PropertyName[] { CalculatedColumnProducer.PropertyNames.Expression });
        }

        private static DataColumnType DefaultColumnType_(DocumentNode node)
        {
            return DataColumnType.Calculated;
        }
        #endregion

        #region Private Instance Methods

        private void VerifyNonCircularExpression()
        {
            string exceptionExpression;
            // When a cycle exists, exceptionExpression carries the offending expression into the
            // thrown exception.
            if (DataManager.IsCyclicThroughHardDependencies(Producer, out exceptionExpression))
            {
                throw ExpressionTypeException.CyclicExpression(exceptionExpression);
            }
        }

        #endregion Private Instance Methods

        #region PropertyNames

        /// <summary>
        /// Defines the <see cref="CalculatedColumnImpl"/> property names as constants.
        /// </summary>
        public abstract new class PropertyNames : DerivedColumnImpl.PropertyNames
        {
            /// <summary>
            /// Hide implicit public construction.
            /// </summary>
            protected PropertyNames()
            {
            }
        }

        #endregion PropertyNames

        #region PrivatePropertyNames

        /// <summary>
        /// Defines additional <see cref="CalculatedColumnImpl"/> property names as constants.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Hide implicit public construction.
            /// </summary>
            protected PrivatePropertyNames()
            {
            }

            /// <summary>
            /// The <see cref="CalculatedColumnProducer"/> property name.
            /// </summary>
            public static readonly PropertyName OwnedColumnProducer = CreatePropertyName("OwnedColumnProducer");
        }

        #endregion PrivatePropertyNames
    }
}
