using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Internal.Diagnostics;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Represents a combined partial selection. This can for instance be two partial selections
    /// selected in different contexts, when a partial selection is selected in filtering scheme "Use 
    /// All markings".
    /// </summary>
    [Serializable]
    [NotPersisted]
    internal sealed class CombinedPartialSelection : PartialSelection
    {
        /// <summary>
        /// A class containing the property names of this document node object.
        /// </summary>
        public new abstract class PropertyNames : PartialSelection.PropertyNames
        {
            /// <summary>
            /// Contains the original selection.
            /// </summary>
            public static readonly PropertyName OriginalSelection = CreatePropertyName("OriginalSelection");

            /// <summary>
            /// Contains the added selection.
            /// </summary>
            public static readonly PropertyName AddedSelection = CreatePropertyName("AddedSelection");
        }

        private readonly UndoableCrossReferenceProperty<PartialSelection> originalSelection;
        private readonly UndoableCrossReferenceProperty<PartialSelection> addedSelection;

        #region Creation
        /// <summary>
        /// Creates a combined partial selection.
        /// </summary>
        /// <param name="original">The original partial selection.</param>
        /// <param name="added">The added partial selection.</param>
        public CombinedPartialSelection(PartialSelection original, PartialSelection added) : base(added.Table, added.SelectionOperation)
        {
            // Table and selection operation are taken from the added part, so both parts must
            // share one table for the combination to make sense.
            if (original.Table != added.Table)
            {
                throw ExceptionHelper.Argument("Both selections must be for the same table");
            }

            // The original part is created before the added part; serialization writes and reads
            // them in the same order.
            CreateProperty(PropertyNames.OriginalSelection, out this.originalSelection, original);
            CreateProperty(PropertyNames.AddedSelection, out this.addedSelection, added);
            InitRuntimeNodes();
        }
        #endregion

        #region Serialization
        private CombinedPartialSelection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Must match the order used in GetObjectData, original first, then added.
            DeserializeProperty(info, context, PropertyNames.OriginalSelection, out this.originalSelection);
            DeserializeProperty(info, context, PropertyNames.AddedSelection, out this.addedSelection);
            InitRuntimeNodes();
        }

        private static Trigger SelectionTrigger_(DocumentNode node)
        {
            // Each trigger follows the Selection property of the node held in one cross-reference,
            // so a change inside either part, or replacing the part itself, raises Selection on
            // this node.
            Trigger originalTrigger = Trigger.CreateMutablePropertyTrigger<PartialSelection>(node, PropertyNames.OriginalSelection, PropertyNames.Selection);
            Trigger addedTrigger = Trigger.CreateMutablePropertyTrigger<PartialSelection>(node, PropertyNames.AddedSelection, PropertyNames.Selection);
            return Trigger.CreateCompositeTrigger(originalTrigger, addedTrigger);
        }

        private void InitRuntimeNodes()
        {
            // The relay is set up in both constructors, after the properties exist, because the
            // triggers resolve through OriginalSelection and AddedSelection.
            CreateEventRelay(PropertyNames.Selection, SelectionTrigger_);
        }

        /// <summary>
        /// Gets the object data from the specified SerializationInfo instance.
        /// </summary>
        /// <param name="info">The SerializationInfo instance that holds the serialized object data.</param>
        /// <param name="context">The StreamingContext structure that contains the source and destination of the serialized stream.</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty<PartialSelection>(info, context, this.originalSelection);
            SerializeProperty<PartialSelection>(info, context, this.addedSelection);
        }
        #endregion

        /// <summary>
        /// The selection represented by the combination of the original partial selection and the added partial selection.
        /// </summary>
        public override Selection Selection
        {
            get
            {
                Selection original = this.OriginalSelection.Selection;
                Selection added = this.AddedSelection.Selection;
                if (original == null || added == null)
                {
                    return null;
                }

                // The parts are joined with the added part's selection operation, taken over in
                // the base constructor.
                return DataSelection.CombineSelections(original, added, this.SelectionOperation);
            }
        }
        /// <summary>
        /// Tries to get a valid selection in the live table
        /// </summary>
        /// <param name="selection">The valid selection if the method return true.</param>
        /// <returns>True if there could be a valid selection in the live table, otherwise false.</returns>
        public override bool TryGetSelectionValidInLive(out Selection selection)
        {
            Selection originalLive;
            Selection addedLive;

            // Live validity holds only when both parts are valid in live; a short-circuit skips
            // the added part once the original fails. The result is combined from the parts' own
            // live selections.
            if (this.OriginalSelection.TryGetSelectionValidInLive(out originalLive) && 
                this.AddedSelection.TryGetSelectionValidInLive(out addedLive))
            {
                // This can still be null if either part's selection is null, even though the
                // method returns true.
                selection = (originalLive == null || addedLive == null) ? null : DataSelection.CombineSelections(originalLive, addedLive, this.SelectionOperation);
                return true;
            }

            selection = null;
            return false;
        }

        /// <summary>
        /// Either value can be null when a cross-reference is broken; IsBroken reports that case.
        /// </summary>
        internal new PartialSelection OriginalSelection { get { return this.originalSelection.Value; } }
        internal PartialSelection AddedSelection { get { return this.addedSelection.Value; } }

        
        /// <summary>
        /// Determines whether this selection or any of its referenced selections is broken.
        /// </summary>
        internal override bool IsBroken()
        {
            // A missing part makes the combination broken even when the base node itself is
            // intact.
            return base.IsBroken() || OriginalSelection == null || AddedSelection == null;
        }

        /// <summary>
        /// Override this method to mark any static state that your document node needs to function as streaming. 
        /// </summary>
        public override void SubscribeToStreamingData(System.Collections.Generic.IList<StreamingSubscriptionHandle> handles)
        {
            // Subscriptions from both parts are appended to the same list, so a handle shared by
            // both may appear twice.
            base.SubscribeToStreamingData(handles);
            this.OriginalSelection.SubscribeToStreamingData(handles);
            this.AddedSelection.SubscribeToStreamingData(handles);
        }

        #region Graph
        /// <summary>
        /// Traverses the document and returns all dependent selection objects
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal override void GetDependencies(ICollection<PartialSelection> dependencies)
        {
            // Dependencies from both parts go into the caller's collection; whether duplicates are
            // kept depends on the collection passed in.
            base.GetDependencies(dependencies);
            this.OriginalSelection.GetDependencies(dependencies);
            this.AddedSelection.GetDependencies(dependencies);
        }
        #endregion
    }
}
