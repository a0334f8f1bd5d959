/*
 * Adds a tooltip detail that names which icon rule matched the current row. It keeps a
 * cross-reference to an IconRuleCollection, restored and saved under the same property name. It
 * finds the owning Axis through the collection's context ancestors, both for the title and for the
 * rule index column in that axis's view. An empty collection yields nothing; otherwise one
 * retriever reads a rule index for each row.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents an icon rule detail.
    /// </summary>
    [Serializable]
    [PersistenceVersion(9, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class IconRuleDetailItem : NamedDetailItem
    {
        /// <summary>
        /// Cross-reference to the rule list whose entries are looked up by the per-row rule index.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<IconRuleCollection> rules;

        [DoNotUseOutsideAssembly]
        internal IconRuleDetailItem(string name, IconRuleCollection rules)
            : base(name)
        {
            CreateProperty(PrivatePropertyNames.Rules, out this.rules, rules);
        }

        /// <summary>
        /// Gets the display name of the detail.
        /// </summary>
        public override string DisplayName
        {
            // The title is the owning axis's display name, so the collection must sit under an
            // Axis in the document tree.
            get { return ((IDataAxis)this.Rules.Context.GetAncestor<Axis>()).DisplayName; }
        }

        private IconRuleCollection Rules
        {
            get { return this.rules.Value; }
        }

        private IconRuleDetailItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the reference under the same name GetObjectData writes it with.
            DeserializeProperty(info, context, PrivatePropertyNames.Rules, out this.rules);
        }

        /// <summary>
        /// Used to populate serialization data for the class.
        /// </summary>
        /// <param name="info">Serialization info</param>
        /// <param name="context">Serialization context</param>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, this.rules);
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName Rules = DocumentNode.PropertyNames.CreatePropertyName("Rules");
        }
        internal override IEnumerable<DetailsRetriever> GetDetailGeneratorsCore(DataRowCursorBuilder cursorBuilder)
        {
            // Checked once at enumeration; with no rules, no cursor is created and no detail is
            // produced.
            if (this.Rules.Count > 0)
            {
                var axis = this.Rules.Context.GetAncestor<Axis>();

                // The rule index column is named after the axis and read as int from that axis's
                // View.
                var ruleHitCursor = cursorBuilder.Create<int>(axis.View.GetColumn(PlotDataModelNames.GetRuleIndexColumnName(axis.Name)));

                yield return new DetailsRetriever(() =>
                    {
                        int hit = ruleHitCursor.CurrentValue;
                        // Zero means no rule matched and gives no detail. Other values are
                        // 1-based, so a hit of 2 picks Rules[1].
                        if (hit == 0)
                        {
                            return null;
                        }
                        var rule = this.Rules[hit - 1];
                        return new TextPlotDetail(
                            this.DisplayName,
                            rule.DisplayName,
                            100);
                    });
            }
        }
    }
}
