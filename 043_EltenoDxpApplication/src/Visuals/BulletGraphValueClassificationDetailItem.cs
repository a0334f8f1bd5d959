/*
 * Supplies a detail line naming the color range of the enclosing bullet graph that the current
 * row's value falls into. Setup yields nothing unless the graph, its shown color ranges and a
 * continuous value axis are all present. Otherwise it builds the value cursor and the range-limit
 * cursors once and yields a single retriever that reads their current values on each call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    [Serializable]
    [PersistenceVersion(10, 10)]
    [DoNotUseOutsideAssembly]
    internal class BulletGraphValueClassificationDetailItem : NamedDetailItem
    {
        public BulletGraphValueClassificationDetailItem() : base("ValueClassification") { }

        public BulletGraphValueClassificationDetailItem(SerializationInfo info, StreamingContext context) : base(info, context) { }
    
        public override string DisplayName => Resources.BulletGraphValueClassificationDetailItemDisplayName;

        internal override IEnumerable<DetailsRetriever> GetDetailGeneratorsCore(DataRowCursorBuilder cursorBuilder)
        {
            var bulletGraph = this.Context.GetAncestor<BulletGraphMiniatureVisualization>();
            // A missing bullet graph, hidden color ranges or an empty range list each end the
            // sequence with no generator.
            if (bulletGraph == null || !bulletGraph.ShowColorRanges || bulletGraph.ColorRanges.Count==0)
            {
                yield break;
            }

            var continuousRowMapper = bulletGraph.ValueAxis.RowMapper as ContinuousRowMapper;
            if (continuousRowMapper == null)
            {
                yield break;
            }

            ExpressionCursorBuilder<Double> transformedNumericCursorBuilder;
            if (!continuousRowMapper.TryCreateTransformedNumericCursor(out transformedNumericCursorBuilder))
            {
                yield break;
            }


            var numericValueCursor = cursorBuilder.Create(transformedNumericCursorBuilder);


            var rangeCursors = bulletGraph.ColorRanges.GetCursors(cursorBuilder);

            yield return new DetailsRetriever(() =>
            {
                if (!numericValueCursor.IsCurrentValueValid)
                {
                    return null;
                }
                var value = numericValueCursor.CurrentValue;
                // The last range is the fallback and its limit cursor is never read. Walking down
                // from the second-to-last index keeps the lowest-indexed range whose limit exceeds
                // the value. For example, with three ranges and limits 10 and 20 on ranges 0 and
                // 1, a value of 15 gives range 1, 5 gives range 0 and 25 keeps range 2.
                int i = bulletGraph.ColorRanges.Count - 1;
                var rangeName = bulletGraph.ColorRanges[i].DisplayName;
                i--;
                for (; i >= 0; i--)
                {
                    var rangeCursor = rangeCursors[i];
                    // Any null or invalid limit cursor makes the whole detail null rather than
                    // giving a partial classification.
                    if (rangeCursor == null || !rangeCursor.IsCurrentValueValid)
                    {
                        return null;
                    }
                    var rangeLimit = rangeCursor.CurrentValue;
                    if (value < rangeLimit)
                    {
                        rangeName = bulletGraph.ColorRanges[i].DisplayName;
                    }
                }
                if (!string.IsNullOrEmpty(rangeName))
                {
                    return new TextPlotDetail(Localization.Format(Resources.BulletGraphValueClassificationDetailItemFormat, rangeName), 100);
                }
                return null;
            });
        }


    }
}
