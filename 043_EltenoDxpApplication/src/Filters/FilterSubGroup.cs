/*
 * A named subgroup inside a table group of the filter panel. Its name is held in an undoable
 * document property that is serialized after the base group's state. SetName checks the new name
 * before storing it. Visible and Expanded re-expose the base members under this type's API
 * attributes.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// Represents a filter subgroup within the filter panel.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    public sealed class FilterSubGroup : FilterGroup
    {
        public override string Name
        {
            [ApiVersion("2.0")]
            get { return name.Value; }
        }

        [ApiVersion("2.0")]
        public void SetName(string value)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("Name", value);

            // Compares the name against every subgroup of the same table group with string
            // equality. That comparison is ordinal and case-sensitive, so "Group" and "group" may
            // coexist.
            foreach (FilterSubGroup sibling in TableGroup.SubGroups)
            {
                if (sibling.Name == value)
                {
                    throw new ArgumentException(Localization.FormatInvariant("The group name '{0}' is not unique.",value));
                }
            }

            // The name is stored only after the uniqueness loop finishes, so a rejected name
            // leaves the current one unchanged.
            name.Value = value;
        }

        private readonly Framework.DocumentModel.UndoableProperty<string> name;

        /// <summary>
        /// Gets or sets whether the filter subgroup is visible.
        /// </summary>
        public bool Visible
        {
            [ApiVersion("2.0")]
            get { return base.Visible; }

            [ApiVersion("2.0")]
            set { base.Visible = value; }
        }

        /// <summary>
        /// Gets or sets whether the filter subgroup is expanded or not.
        /// </summary>
        public bool Expanded
        {
            [ApiVersion("2.0")]
            get { return base.Expanded; }

            [ApiVersion("2.0")]
            set { base.Expanded = value; }
        }

        [DoNotUseOutsideAssembly]
        internal FilterSubGroup(string name)
        {
            // Registers the name under PropertyNames.Name. Deserialization reads the value back
            // under the same key.
            CreateProperty(PropertyNames.Name, out this.name, name);
        }

        /// <summary>
        /// Rebuilds the base group state first and then the name, mirroring the order that
        /// GetObjectData writes them.
        /// </summary>
        private FilterSubGroup(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Name, out name);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, name);
        }
    }
}
