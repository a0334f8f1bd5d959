/*
 * Holds, for one DataRelation, whether filtering propagates across it toward each side and whether
 * each side includes rows with no match, stored as four undoable bool properties split into left
 * and right. Each table-based method asks the relation which side the given table is on and uses
 * that side's flag. It throws when the relation is null or the table is on neither side. Both
 * constructors set up or restore the properties first and then call InitEventRelays, so the
 * RelationValidity relay exists for new and loaded nodes alike.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data
{
    [PersistenceVersion(2, 0)]
    [Serializable]
    internal sealed class FilterRelationConfiguration : DocumentNode
    {
        /// <summary>
        /// Cross-reference to the configured relation. It may hold null, which each of the four
        /// table-based methods rejects with InvalidOperationException.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataRelation> relation;
        private readonly UndoableProperty<bool> leftPropagation;
        private readonly UndoableProperty<bool> rightPropagation;
        private readonly UndoableProperty<bool> leftIncludeNonMatching;
        private readonly UndoableProperty<bool> rightIncludeNonMatching;

        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            public static readonly PropertyName Relation = CreatePropertyName("Relation");
            public static readonly PropertyName RelationValidity = CreatePropertyName("RelationValidity");
            public static readonly PropertyName LeftPropagation = CreatePropertyName("LeftPropagation");
            public static readonly PropertyName RightPropagation = CreatePropertyName("RightPropagation");
            public static readonly PropertyName LeftIncludeNonMatching = CreatePropertyName("LeftIncludeNonMatching");
            public static readonly PropertyName RightIncludeNonMatching = CreatePropertyName("RightIncludeNonMatching");
        }

        #region Constructors

        public FilterRelationConfiguration(DataRelation relation)
        {
            CreateProperty(PropertyNames.Relation, out this.relation, relation);
            // Propagation starts off in both directions and non-matching rows start included on
            // both sides; a loaded node takes its saved values instead.
            CreateProperty(PropertyNames.LeftPropagation, out leftPropagation, false);
            CreateProperty(PropertyNames.RightPropagation, out rightPropagation, false);
            CreateProperty(PropertyNames.LeftIncludeNonMatching, out leftIncludeNonMatching, true);
            CreateProperty(PropertyNames.RightIncludeNonMatching, out rightIncludeNonMatching, true);
            InitEventRelays();
        }

        /// <summary>
        /// Restores the same five properties that GetObjectData writes, then rebuilds the event
        /// relay, which GetObjectData does not write.
        /// </summary>
        FilterRelationConfiguration(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Relation, out relation);
            DeserializeProperty(info, context, PropertyNames.LeftPropagation, out leftPropagation);
            DeserializeProperty(info, context, PropertyNames.RightPropagation, out rightPropagation);
            DeserializeProperty(info, context, PropertyNames.LeftIncludeNonMatching, out leftIncludeNonMatching);
            DeserializeProperty(info, context, PropertyNames.RightIncludeNonMatching, out rightIncludeNonMatching);
            InitEventRelays();
        }

        #endregion


        public DataRelation Relation
        {
            get { return relation.Value; }
        }

        /// <summary>
        /// The four flags are private; outside code reaches them only through the table-based
        /// methods, which pick the left or right flag.
        /// </summary>
        private bool LeftPropagation
        {
            get { return leftPropagation.Value; }
            set { leftPropagation.Value = value; }
        }

        private bool RightPropagation
        {
            get { return rightPropagation.Value; }
            set { rightPropagation.Value = value; }
        }

        private bool LeftIncludeNonMatching
        {
            get { return leftIncludeNonMatching.Value; }
            set { leftIncludeNonMatching.Value = value; }
        }

        private bool RightIncludeNonMatching
        {
            get { return rightIncludeNonMatching.Value; }
            set { rightIncludeNonMatching.Value = value; }
        }

        #region Public Methods

        /// <summary>
        /// Returns the flag for the table's own side, but returns false whenever the table on the
        /// other side is continuous streaming. For example, with table A on the left and table B on
        /// the right, ShouldPropagateToTable(A) returns LeftPropagation, unless B is streaming, in
        /// which case it returns false whatever the flag holds.
        /// </summary>
        public bool ShouldPropagateToTable(DataTable table)
        {
            Robustness.ValidateArgumentNotNull("table", table);

            if (Relation == null)
                throw new InvalidOperationException("The relation is null.");
            // The left side is tested first, so for a relation that joins a table to itself, all
            // four methods read and write only the left flags.
            if (Relation.IsLeftTable(table))
            {
                return !Relation.RightTable.IsContinuousStreaming && LeftPropagation;
            }
            if (Relation.IsRightTable(table))
            {
                return !Relation.LeftTable.IsContinuousStreaming && RightPropagation;
            }
            throw new InvalidOperationException("The table is not part of the relation.");
        }

        /// <summary>
        /// Setter counterpart of ShouldPropagateToTable. It throws instead of storing either value
        /// while the opposite table is continuous streaming. A flag stored earlier stays as it is
        /// if that table becomes streaming later; ShouldPropagateToTable then reports false anyway.
        /// </summary>
        public void SetPropagationBehaviour(DataTable table, bool shouldPropagate)
        {
            Robustness.ValidateArgumentNotNull("table", table);

            if (Relation == null)
                throw new InvalidOperationException("The relation is null.");
            if (Relation.IsLeftTable(table))
            {
                if (Relation.RightTable.IsContinuousStreaming)
                    throw ExceptionHelper.InvalidOperation("Filtering cannot be propagated from streaming tables.");
                LeftPropagation = shouldPropagate;
            }
            else if (Relation.IsRightTable(table))
            {
                if (Relation.LeftTable.IsContinuousStreaming)
                    throw ExceptionHelper.InvalidOperation("Filtering cannot be propagated from streaming tables.");
                RightPropagation = shouldPropagate;
            }
            else
            {
                throw new InvalidOperationException("The table is not part of the relation.");
            }
        }

        /// <summary>
        /// Returns the include-non-matching flag for the table's side. Unlike propagation, this
        /// ignores streaming, and both sides start as true.
        /// </summary>
        public bool ShouldIncludeNonMatching(DataTable table)
        {
            Robustness.ValidateArgumentNotNull("table", table);

            if (Relation == null)
                throw new InvalidOperationException("The relation is null.");
            if (Relation.IsLeftTable(table))
            {
                return LeftIncludeNonMatching;
            }
            if (Relation.IsRightTable(table))
            {
                return RightIncludeNonMatching;
            }
            throw new InvalidOperationException("The table is not part of the relation.");
        }

        /// <summary>
        /// Stores the flag for the table's side. When the relation is null or the table is on
        /// neither side, it throws and leaves both flags unchanged.
        /// </summary>
        public void SetIncludeNonMatching(DataTable table, bool includeNonMatching)
        {
            Robustness.ValidateArgumentNotNull("table", table);

            if (Relation == null)
                throw new InvalidOperationException("The relation is null.");
            if (Relation.IsLeftTable(table))
            {
                LeftIncludeNonMatching = includeNonMatching;
            }
            else if (Relation.IsRightTable(table))
            {
                RightIncludeNonMatching = includeNonMatching;
            }
            else
            {
                throw new InvalidOperationException("The table is not part of the relation.");
            }
        }

        /// <summary>
        /// A method for duplicating the object.
        /// </summary>
        internal FilterRelationConfiguration Duplicate()
        {
            // Produces the copy through DocumentNode's subtree duplication, typed as this class.
            return DuplicateSubtree<FilterRelationConfiguration>();
        }

        #endregion

        #region Serialization

        [System.Security.SecurityCritical]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base state goes first, then the five properties in the same order the
            // deserializing constructor reads them.
            base.GetObjectData(info, context);
            SerializeProperty(info, context, relation);
            SerializeProperty(info, context, leftPropagation);
            SerializeProperty(info, context, rightPropagation);
            SerializeProperty(info, context, leftIncludeNonMatching);
            SerializeProperty(info, context, rightIncludeNonMatching);
        }
        #endregion

        #region Event Relay

        private void InitEventRelays()
        {
            // Registers a relay under RelationValidity whose dependencies come from
            // RelationValidityTrigger. Listeners on that property are notified through the
            // Relation property and the referenced relation's IsValid.
            CreateEventRelay(PropertyNames.RelationValidity, RelationValidityTrigger, default(EventRelayMode));
        }

        #endregion

        #region Triggers
        /// <summary>
        /// Kept as static delegates because they use no instance state, only the node or relation
        /// passed in, so a single instance serves every configuration.
        /// </summary>
        private static readonly StatelessDependencyDeclarer RelationValidityTrigger = RelationValidityTrigger_;
        private static readonly ReferenceTriggerDeclarer<DataRelation> DataRelationValidityReferenceTrigger = DataRelationValidityReferenceTrigger_;

        private static Trigger RelationValidityTrigger_(DocumentNode node)
        {
            // Builds the trigger from this node's Relation property, with
            // DataRelationValidityReferenceTrigger applied to the DataRelation it references.
            return Trigger.CreateMutablePropertyTrigger<DataRelation>(node, PropertyNames.Relation, DataRelationValidityReferenceTrigger);
        }

        private static Trigger DataRelationValidityReferenceTrigger_(DataRelation relation)
        {
            // Watches the IsValid property of the given relation.
            return Trigger.CreatePropertyTrigger(relation, DataRelation.PropertyNames.IsValid);
        }

        #endregion
    }
}
