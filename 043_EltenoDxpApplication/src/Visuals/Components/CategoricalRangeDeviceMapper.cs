using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Represents the combined mapping from the category mapping that maps row nodes to the device.
    /// This class provide single method for mapping from node index to device range.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CategoricalRangeDeviceMapper
    {
        private readonly CategoryMapper rowMapper;
        private readonly DeviceMapper deviceMapper;

        /// <summary>
        /// Creates an instance of the <b>CategoricalRangeDeviceMapper</b>
        /// </summary>
        /// <param name="rowMapper">The row node mapping.</param>
        /// <param name="deviceMapper">The device mapper.</param>
        public CategoricalRangeDeviceMapper(CategoryMapper rowMapper, DeviceMapper deviceMapper)
        {
            Robustness.ValidateArgumentNotNull("rowMapper", rowMapper);
            Robustness.ValidateArgumentNotNull("deviceMapper", deviceMapper);
            this.rowMapper = rowMapper;
            this.deviceMapper = deviceMapper;
        }

        /// <summary>
        /// Gets the row mapper.
        /// </summary>
        public ICategoricalRowMapper RowMapper
        {
            get { return rowMapper; }
        }

        /// <summary>
        /// Gets the row mapper.
        /// </summary>
        public CategoryMapper CategoricalRowMapper
        {
            get { return rowMapper; }
        }

        /// <summary>
        /// Gets the device mapper.
        /// </summary>
        public DeviceMapper DeviceMapper
        {
            get { return deviceMapper; }
        }

        /// <summary>
        /// Maps the node to the corresponding device range.
        /// </summary>
        /// <param name="nodeIndex">Node Index. May be any node, either a leaf or internal.</param>
        /// <returns>The device range corresponding to the given node, or RangeF.InvalidRange if nothing</returns>
        public RangeF MapNodeToDeviceRange(int nodeIndex)
        {
            // Internal nodes span from their first child's range to their last child's, found by
            // recursing, so a deep tree costs one recursion per level on each side.
            if (!rowMapper.IsLeafNode(nodeIndex))
            {
                IndexSet children = rowMapper.GetCategoryNodeChildren(nodeIndex);
                if (!children.IsEmpty)
                {
                    RangeF firstRange = MapNodeToDeviceRange(children.First);
                    RangeF lastRange = MapNodeToDeviceRange(children.Last);
                    // If either end child has no range, the parent has none either, rather than a
                    // range built from only one side.
                    if (!firstRange.IsValidRange || !lastRange.IsValidRange)
                    {
                        return RangeF.InvalidRange;
                    }

                    // Only the first and last children are mapped; this assumes the children are
                    // contiguous in category order, so the union of the two ends covers every
                    // child between them.
                    return RangeF.Union(firstRange, lastRange);
                }
            }
            else
            {
                int categoryIndex = rowMapper.MapLeafToCategory(nodeIndex);
                // A negative category index means the leaf has no category, and the method falls
                // through to InvalidRange.
                if (categoryIndex >= 0)
                {
                    return MapCategoryToDeviceRange(categoryIndex);
                }
            }

            return RangeF.InvalidRange;
        }

        /// <summary>
        /// Maps the category index to the corresponding device range.
        /// </summary>
        /// <param name="categoryIndex">Category Index</param>
        /// <returns>The device range corresponding to the given node</returns>
        public RangeF MapCategoryToDeviceRange(int categoryIndex)
        {
            // A category owns the half-unit band around its index, e.g. category 3 maps the values
            // 2.5 to 3.5 to the device.
            float startPos = deviceMapper.MapToDevice(categoryIndex - 0.5);
            float endPos = deviceMapper.MapToDevice(categoryIndex + 0.5);
            // The device mapping may be reversed, as on a flipped axis, so the ends are swapped to
            // keep Low not above High.
            return (startPos <= endPos) ? new RangeF(startPos, endPos) : new RangeF(endPos, startPos);
        }
    }
}
