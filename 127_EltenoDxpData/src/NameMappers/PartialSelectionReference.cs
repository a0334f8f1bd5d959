/*
 * Wraps a partial selection, held through an undoable cross reference, as a mapper reference whose
 * hash and change events follow the selection's contents. Persistence depends on version: data
 * older than 33.0 stored the reference as a PartialExternalSelection. Both the deserialization
 * constructor and GetObjectData switch format on that version. Instances come from Create or from
 * deserialization, and either path ends with InitRuntimeNodes to hook the Values relay to the
 * selection. Identifier is not supported and throws.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.NameMappers
{
    [Serializable]
    [PersistenceVersion(33, 0)]
    [PersistenceCompatibilityFieldRemoved(33, 0, "Reference", typeof(PartialExternalSelection))]
    [PersistenceCompatibilityFieldAdded(33, 0, "Reference", typeof(PartialSelection))]
    internal sealed class PartialSelectionReference : MapperReference
    {
        public new abstract class PropertyNames : MapperReference.PropertyNames
        {
            protected PropertyNames() { }
        }

        private readonly UndoableCrossReferenceProperty<PartialSelection> selection;

        private PartialSelectionReference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            //Reading old serialization format of PartialExternalSelection
            if (context.GetPersistedVersion(info, typeof(PartialSelectionReference)).IsLessThan(33, 0))
            {
                // Before 33.0 the stored value is read as a PartialExternalSelection and placed
                // into a newly created property under the Reference name.
                var partial = GetSerializationInfoValue<PartialExternalSelection>(info, context, PropertyNames.Reference);
                CreateProperty(PropertyNames.Reference, out selection, partial);
            }
            else
            {
                // From 33.0 on, the property is deserialized directly as a PartialSelection.
                DeserializeProperty(info, context, PropertyNames.Reference, out selection);
            }
            // Runtime nodes are not persisted, so they are created after the reference is
            // restored.
            InitRuntimeNodes();
        }

        private PartialSelectionReference(PartialSelection selection)
        {
            CreateProperty(PropertyNames.Reference, out this.selection, selection);
            InitRuntimeNodes();
        }

        public PartialSelection Selection
        {
            get { return selection.Value; }
            // Assigning goes through the undoable property named Reference, which is the property
            // that ValuesTrigger_ watches.
            set { selection.Value = value; }
        }

        public override bool HasReference
        {
            get { return Selection != null; }
        }

        public override string Identifier
        {
            get { throw ExceptionHelper.InvalidOperation("Identifier is not supported for the PartialSelectionReference."); }
        }

        public static PartialSelectionReference Create(PartialSelection selection)
        {
            return new PartialSelectionReference(selection);
        }

        /// <summary>
        /// With no selection, a fresh random GUID is added, so each call gives a different hash.
        /// Otherwise the selection contents are hashed together with the selection's table.
        /// </summary>
        public override HashValue ComputeHashValue()
        {
            HashValueBuilder builder = HashValueBuilder.CreateHashValueBuilder();

            if (Selection == null)
            {
                builder.Add(Guid.NewGuid().ToString());
            }
            else
            {
                Selection.Selection.AddToHashValue(builder, Selection.Table);
            }

            return builder.Build();
        }

        /// <summary>
        /// Only a PartialExternalSelection contributes columns, namely its current modified filter
        /// columns. Any other selection, or null, yields an empty set.
        /// </summary>
        public ICollection<DataColumn> GetColumnDependencies()
        {
            var columns = new HashSet<DataColumn>();

            var partial = Selection as PartialExternalSelection;
            if (partial != null)
            {
                columns.AddRange(partial.CurrentModifiedFilterColumns);
            }

            return columns;
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            //Serialize as PartialExternalSelection before version 33 because PartialSelection was introduced in 7.11
            //and PartialExternalSelection may still be relevant for old documents
            if (context.GetPersistingVersion().IsLessThan(33, 0))
            {
                // When writing for a version below 33.0, only null or a PartialExternalSelection
                // can be stored, and any other selection throws. The value is then rewrapped in a
                // temporary property of the older type under the same Reference name.
                var selection = Selection;

                if (selection != null && !(selection is PartialExternalSelection))
                {
                    throw ExceptionHelper.InvalidOperation("Can't use PartialSelectionReference here");
                }

                var serializeReference = new UndoableCrossReferenceProperty<PartialExternalSelection>((PartialExternalSelection) selection, PropertyNames.Reference);

                SerializeProperty(info, context, serializeReference);
            }
            else
            {
                // For 33.0 and later, the existing property is written as it is.
                SerializeProperty(info, context, selection);
            }
        }

        /// <summary>
        /// The delegates are cached once in static fields and reused for every instance.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ValuesTrigger = ValuesTrigger_;
        private static readonly ReferenceTriggerDeclarer<PartialSelection> ValuesReferenceTrigger = ValuesReferenceTrigger_;

        /// <summary>
        /// Fires when Reference changes, or when the selection currently referenced changes its
        /// Selection property.
        /// </summary>
        private static Trigger ValuesTrigger_(DocumentNode node)
        {
            return Trigger.CreateMutablePropertyTrigger(node, PropertyNames.Reference, ValuesReferenceTrigger);
        }

        private static Trigger ValuesReferenceTrigger_(PartialSelection externalSelection)
        {
            return Trigger.CreatePropertyTrigger(externalSelection, PartialSelection.PropertyNames.Selection);
        }

        private void InitRuntimeNodes()
        {
            CreateEventRelay(PropertyNames.Values, ValuesTrigger);
        }
    }
}
