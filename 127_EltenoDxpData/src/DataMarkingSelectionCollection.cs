using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Contains all the data markings that are used within a particular Elteno analysis.
    /// </summary>
    [PersistenceVersion(3, 10)]
    [ApiVersion("2.0")]
    [Serializable]
    public sealed class DataMarkingSelectionCollection : DocumentNode, IEnumerable<DataMarkingSelection>
    {
        /// <summary>
        /// Markings are keyed by their Name property; a removed marking is kept as a
        /// RemovedDataSelection so undo can bring it back.
        /// </summary>
        private readonly UndoableKeyedZombieCollection<string, DataMarkingSelection, RemovedDataSelection> selections;
        /// <summary>
        /// Held as a cross reference, so it points at a marking owned by the selections collection
        /// rather than owning one itself.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataMarkingSelection> defaultMarking;

        /// <summary>
        /// Property names for the <see cref="DataMarkingSelectionCollection"/> class.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            [DoNotUseOutsideAssembly]
            internal PropertyNames()
            {
            }

            /// <summary>
            /// The name of the <see cref="Items"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Items = CreatePropertyName("Items");
            /// <summary>
            /// The name of the <see cref="DefaultMarkingReference"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName DefaultMarkingReference = CreatePropertyName("DefaultMarking");
        }

        #region Constructors

        [DoNotUseOutsideAssembly]
        internal DataMarkingSelectionCollection()
        {
            // The Name property is the key, so two markings in this collection can never share a
            // name.
            base.CreateProperty(PropertyNames.Items, DataSelection.PropertyNames.Name, RemovedDataSelection.Create, out selections);
            base.CreateProperty(PropertyNames.DefaultMarkingReference, out defaultMarking, null);
            // Every new collection starts with exactly one marking, which is also the default, so
            // Count is never zero after construction.
            DataMarkingSelection newSelection = new DataMarkingSelection(Resources.MarkingName);
            selections.Add(newSelection);
            // The marking must be added before it is made the default, because the setter rules
            // require the default to be a member of this collection.
            defaultMarking.Value = newSelection;
        }

        #endregion

        #region Public API

        /// <summary>
        /// Gets the number of markings in this collection.
        /// </summary>
        [ApiVersion("2.0")]
        public int Count
        {
            get { return this.selections.Count; }
        }

        /// <summary>
        /// Gets a marking in this collection by name. If the marking can not be found
        /// an exception will be thrown.
        /// </summary>
        [ApiVersion("2.0")]
        public DataMarkingSelection this[string name]
        {
            get { return this.selections[name]; }
        }

        /// <summary>
        /// Gets or sets the default marking. When no default marking is set,
        /// the first marking in this collection is returned.
        /// The marking has to be a member of this collection.
        /// </summary>
        [ApiVersion("2.0")]
        public DataMarkingSelection DefaultMarkingReference
        {
            get
            {
                // The stored default can be null, for instance when the property was restored
                // empty; the first marking then stands in, and null is returned only when the
                // collection is empty.
                if (defaultMarking.Value == null)
                {
                    foreach (DataMarkingSelection marking in this)
                    {
                        return marking;
                    }
                    return null;
                }
                else
                {
                    return defaultMarking.Value;
                }
            }
            [ApiVersion("2.0")]
            set
            {
                Robustness.ValidateArgumentNotNull("value", value);
                // The marking must sit in this collection's subtree; a marking from another
                // collection is rejected even if it has the same name.
                if (this != value.Context.GetAncestor<DataMarkingSelectionCollection>())
                    throw new InvalidOperationException("The marking is not part of this collection.");
                defaultMarking.Value = value;
            }
        }

        /// <summary>
        /// Determines whether a marking with the specified name is part of this collection.
        /// </summary>
        [ApiVersion("2.0")]
        public bool Contains(string name)
        {
            return this.selections.ContainsKey(name);
        }

        /// <summary>
        /// Gets the marking with the specified name, if it exists.
        /// </summary>
        [ApiVersion("2.0")]
        public bool TryGetValue(string name, out DataMarkingSelection dataSelection)
        {
            return this.selections.TryGetValue(name, out dataSelection);
        }

        /// <summary>
        /// Adds a new marking to this collection.
        /// </summary>
        [ApiVersion("2.0")]
        public DataMarkingSelection Add(string name)
        {
            DataMarkingSelection dataSelection = new DataMarkingSelection(name);
            selections.Add(dataSelection);
            return dataSelection;
        }

        /// <summary>
        /// Removes a marking from this collection. All markings
        /// can not be removed.
        /// </summary>
        [ApiVersion("2.0")]
        public void Remove(DataMarkingSelection dataSelection)
        {
            Robustness.ValidateArgumentNotNull("dataSelection", dataSelection);

            DataMarkingSelection dataMarkingSelection;
            // A marking whose name is not present is silently ignored rather than rejected.
            if (TryGetValue(dataSelection.Name, out dataMarkingSelection))
            {
                // The name matches, but the instance must be the same object too; an unrelated
                // marking with an equal name is refused.
                if (dataSelection != dataMarkingSelection)
                    throw new ArgumentException("Foreign data selection.");

                // At least one marking must always remain, so the last one can never be removed.
                if (Count == 1)
                    throw new ArgumentException("Cannot remove all markings.");

                // Removal goes by name, which is the key of the collection.
                selections.Remove(dataSelection.Name);
            }
        }

        /// <summary>
        /// Asks each marking in turn to check its own consistency.
        /// </summary>
        internal void EnsureConsistency()
        {
            foreach (DataMarkingSelection marking in this)
            {
                marking.EnsureConsistency();
            }
        }

        #endregion

        #region Compatibility

        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);
            var notificationService = Context.GetService<NotificationService>();
            // One warning is enough however many markings are broken, so the loop stops at the
            // first hit.
            foreach (DataMarkingSelection marking in selections)
            {
                if (compatibilityItems.Get(marking, "HasBrokenSelections") != null)
                {
                    notificationService.AddWarningNotification(Resources.Inconsistent_Markings_Title, Resources.Inconsistent_Markings_Message, null);
                    break;
                }
            }
        }

        #endregion

        #region IEnumerable<DataMarkingSelection> Members
        
        [ApiVersion("2.0")]
        public IEnumerator<DataMarkingSelection> GetEnumerator()
        {
            return selections.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members
        [ApiVersion("2.0")]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Serialization
        private DataMarkingSelectionCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The field order must match the constructor above, and the same name key and
            // removed-item factory must be used so the keyed collection is rebuilt the same way.
            base.DeserializeProperty(info, context, PropertyNames.Items, DataSelection.PropertyNames.Name, RemovedDataSelection.Create, out selections);
            base.DeserializeProperty(info, context, PropertyNames.DefaultMarkingReference, out defaultMarking);
        }

        [SecurityCritical]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The write order must match the read order in the serialization constructor.
            base.SerializeProperty(info, context, this.selections);
            base.SerializeProperty(info, context, this.defaultMarking);
        }
        #endregion
    }
}
