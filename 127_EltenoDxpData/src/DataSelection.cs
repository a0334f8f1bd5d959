using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Selections;

namespace Elteno.Dxp.Data
{
    #region Helpers

    /// <summary>
    /// Kept for API compatibility only; the value is now derived from the selection category, as
    /// ResetBehavior shows.
    /// </summary>
    [Obsolete("Changing ResetBehavior is not supported")]
    [SuppressMessage("Microsoft.Design", "CA1027:MarkEnumsWithFlags", Justification = "Values are not mutually exclusive.")]
    public enum DataSelectionResetBehavior
    {
        /// <summary>
        /// The data selection is filled when it is reset.
        /// </summary>
        Fill,

        /// <summary>
        /// The data selection is cleared when it is reset.
        /// </summary>
        Clear,

        /// <summary>
        /// The data selection is restored to its default expression when it is reset.
        /// </summary>
        Restore
    }

    /// <summary>
    /// Describes the scope of a data selection.
    /// </summary>
    [Obsolete("The DataSelectionScope enum is deprecated.", true)]
    public enum DataSelectionScope
    {
        /// <summary>
        /// The table scope means that the selections are not converted when they are transferred
        /// to another table via relations.
        /// </summary>
        Table,

        /// <summary>
        /// The table group scope means that the selections are converted via relations when they
        /// are transferred to a related table.
        /// </summary>
        [Obsolete("TableGroup is the only possible scope and is always used", false)]
        TableGroup
    }
    #endregion

    /// <summary>
    /// This is a base class for all the class which describe the state of a selection for a data table.
    /// It is itself a document node and thus a part of an analysis.
    /// </summary>
    [PersistenceVersion(33, 0)]
    [ApiVersion("2.0")]
    [Serializable]
    [PersistenceCompatibilityFieldRemoved(33, 0, "ResetBehavior", typeof(DataSelectionResetBehavior))]
    public abstract class DataSelection : DocumentNode
    {
        /// <summary>
        /// These are the names of the fixed all-rows and no-rows special selections.
        /// </summary>
        internal const string AllRows = "AllRows";
        internal const string NoRows = "NoRows";
        private readonly UndoableProperty<string> name;

        /// <summary>
        /// Property names for the <see cref="DataSelection"/> class.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames()
            {
            }

            /// <summary>
            /// The name of the <see cref="Name"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Name = CreatePropertyName("Name");
            /// <summary>
            /// The name of the <see cref="Scope"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Scope = CreatePropertyName("Scope");
            /// <summary>
            /// The name of the <see cref="ResetBehavior"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            [Obsolete("Changing ResetBehavior is not supported")]
            public static readonly PropertyName ResetBehavior = CreatePropertyName("ResetBehavior");
            /// <summary>
            /// The name of the <see cref="Selection"/> property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Selection = CreatePropertyName("Selection");
            [DoNotUseOutsideAssembly]
            internal static readonly PropertyName TableToTranslatedSelection = CreatePropertyName("TableToTranslatedSelection");
        }

        #region Constructors

        [DoNotUseOutsideAssembly]
        [Protected]
        internal DataSelection(string name)
        {
            // The name must be neither null nor empty, here and in the Name setter.
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            CreateProperty(PropertyNames.Name, out this.name, name);
        }

        [DoNotUseOutsideAssembly]
        [Protected]
        internal DataSelection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Name, out name);
        }

        #endregion

        #region API methods/properties

        /// <summary>
        /// Gets or sets the name of the data selection. This name is used to
        /// identify the data selection. Data selections used within the same
        /// data table must have unique names.
        /// </summary>
        [ApiVersion("2.0")]
        public string Name
        {
            get
            {
                return name.Value;
            }
            [ApiVersion("2.0")]
            set
            {
                Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
                name.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets how the data selection value is reset when a data reload occurs.
        /// </summary>
        /// <remarks>
        /// This value can not be changed. The default value is that of the selection type.
        /// </remarks>
        [ApiVersion("2.0")]
        [Obsolete("Changing ResetBehavior is not supported")]
        public DataSelectionResetBehavior ResetBehavior
        {
            get
            {
                // The value follows the category alone: a filter is filled and the other
                // categories are cleared. This must agree with GetDefaultSelection and
                // GetDefaultResetBehavior.
                switch (Category)
                {
                    case DataSelectionCategory.Filter:
                        return DataSelectionResetBehavior.Fill;
                    case DataSelectionCategory.Mark:
                        return DataSelectionResetBehavior.Clear;
                    case DataSelectionCategory.NoFilter:
                    case DataSelectionCategory.Other:
                        return DataSelectionResetBehavior.Clear;
                    default:
                        throw new InvalidOperationException("Invalid data selection category.");
                }
            }
            // Setting a value is accepted for compatibility but is ignored.
            [ApiVersion("2.0")] set
            {
                // Has no effect
            }
        }

        /// <summary>
        /// Gets the scope of a selection.
        /// </summary>
        [ApiVersion("2.0")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This scope is always TableGroup.")]
        public DataSelectionScope Scope
        {
            get
            {
                return DataSelectionScope.TableGroup;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the selection of this data selection is read only. Ie, rows cannot be added or subtracted from the selection as it is, it will
        /// have to be replaced.
        /// </summary>
        public abstract bool IsReadOnly
        {
            [ApiVersion("2.0")]
            get;
        }

        internal abstract DataSelectionCategory Category
        {
            [DoNotUseOutsideAssembly]
            get;
        }

        /// <summary>
        /// Gets the selection within the context of the a particular data table.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract RowSelection GetSelection(DataTable dataTable);
        internal abstract Selection GetSelection2(DataTable dataTable);

        /// <summary>
        /// A null table gives null, while a null selection gives an empty selection. The highlight
        /// overload below differs because it returns empty for a null table.
        /// </summary>
        internal static Selection GetRows(DataTable table, DataSelection selection)
        {
            if (table == null)
                return null;

            if (selection == null)
                return Selection.CreateEmpty();

            return selection.GetSelection2(table);
        }

        internal static Selection GetRows(DataTable table, HighlightSelection selection)
        {
            if (table == null)
                return Selection.CreateEmpty();
            if (selection != null)
                return selection.GetSelection2(table);
            return Selection.CreateEmpty();
        }
        
        [DoNotUseOutsideAssembly]
        internal static Selection CombineSelections(Selection currentValue, Selection transformedSelection, DataSelectionOperation dataSelectionOperation)
        {
            // If the new selection is valid, the result keeps the validity of the current value;
            // otherwise it takes the validity of the new selection.
            SelectionValidity combinedValidity = transformedSelection.IsValid ? currentValue.Validity : transformedSelection.Validity;
            Selection combinedSelection;
            switch (dataSelectionOperation)
            {
                // Replace returns the new selection as it is, so its own validity stands and the
                // combined validity is not applied.
                case DataSelectionOperation.Replace:
                    return transformedSelection;
                case DataSelectionOperation.Add:
                    // Add is a union of the two selections. For example, {1,2} with {2,3} gives
                    // {1,2,3}; Subtract gives {1}, Toggle gives {1,3} and Intersect gives {2}.
                    combinedSelection = currentValue.Or(transformedSelection);
                    break;
                case DataSelectionOperation.Subtract:
                    combinedSelection = currentValue.Subtract(transformedSelection);
                    break;
                case DataSelectionOperation.Toggle:
                    combinedSelection = currentValue.Xor(transformedSelection);
                    break;
                case DataSelectionOperation.Intersect:
                    combinedSelection = currentValue.And(transformedSelection);
                    break;
                default:
                    throw new InvalidOperationException("Invalid data selection operation.");
            }

            // A result that is not valid is wrapped so the rows are kept while it is still marked
            // with that validity.
            if (combinedValidity != SelectionValidity.Valid)
                combinedSelection = Selection.CreateInvalid(combinedValidity, combinedSelection);
            return combinedSelection;
        }

        #endregion

        /// <summary>
        /// Gets the default value of the selection only according to its category/behavior during data reset.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        [Protected]
        internal Selection GetDefaultSelection()
        {
            // Filters default to all rows, and markings and other selections default to no rows.
            switch (Category)
            {
                case DataSelectionCategory.Filter:
                    return Selection.CreateFull();
                case DataSelectionCategory.Mark:
                    return Selection.CreateEmpty();
                case DataSelectionCategory.NoFilter:
                case DataSelectionCategory.Other:
                    return Selection.CreateEmpty();
                default:
                    throw new InvalidOperationException("Invalid reset behavior.");
            }
        }

        /// <summary>
        /// The base returns null, meaning there is no relation setting for this selection;
        /// subclasses may override it.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal virtual FilterRelationConfiguration FindRelationConfiguration(DataRelation relation)
        {
            return null;
        }

        internal virtual StreamingSubscriptionHandle SubscribeToStreamingData(DataTable targetTable)
        {
            return new DummyStreamingSubscriptionHandle();
        }

        #region Serialization

        [SecurityCritical]
        [ApiVersion("2.0")]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, name);

            // Files written for versions before 33.0 still expect a ResetBehavior field, so one is
            // derived from the category and written for them.
            if (context.GetPersistingVersion().IsLessThan(33, 0))
            {
                info.AddValue("ResetBehavior", GetDefaultResetBehavior(Category), typeof(DataSelectionResetBehavior));
            }
        }

        /// <summary>
        /// This repeats the mapping used by the ResetBehavior getter; the two must stay in step.
        /// </summary>
        [Obsolete("Only used for old-version serialization")]
        private static DataSelectionResetBehavior GetDefaultResetBehavior(DataSelectionCategory category)
        {
            switch (category)
            {
                case DataSelectionCategory.Filter:
                    return DataSelectionResetBehavior.Fill;
                case DataSelectionCategory.Mark:
                    return DataSelectionResetBehavior.Clear;
                case DataSelectionCategory.NoFilter:
                case DataSelectionCategory.Other:
                    return DataSelectionResetBehavior.Clear;
                default:
                    throw new InvalidOperationException("Invalid data selection category.");
            }
        }

        #endregion

        /// <summary>
        /// The base returns null, meaning no translated selection exists for the target table.
        /// </summary>
        internal virtual PartialSelectionReference GetTranslatedSelectionReference(DataTable targetTable)
        {
            return null;
        }

        internal virtual bool DependsOnStreamingData(DataTable targetTable)
        {
            return false;
        }
    }
}
